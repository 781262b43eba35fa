/*
 * Sends log lines to the Trace listeners. Each line is the local time as yyyyMMddHHmmss, then the
 * process id and managed thread id in brackets, then the message, e.g. "[1200][5] text" after the
 * time.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using System;

namespace PrilaLor
{
	/// <summary>
	/// Debugコンソール用のLogクラス。
	/// </summary>
	public class LogWriterDebug : LogWriter
	{
		public LogWriterDebug()
		{
		}
		
		/// <summary>
		/// ログに文字列を出力する
		/// </summary>
		/// <param name="message">文字列</param>
		/// <param name="level">出力するレベル</param>
		public override void Out(string message, LogWriter.LogLevel level)
		{
			// Locking this instance keeps lines from concurrent threads whole. An IOException
			// while writing is dropped.
			lock (this) {
				try {
					if (!IsOut(level)) return;
					DateTime dt = DateTime.Now;
					string str = String.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}[{6}][{7}] {8}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId, message);
					Trace.WriteLine(str);
				} catch (IOException) {
					// 書き込みを無視する
				}
			}
		}
	}
}
