/*
 * Appends each log line that passes the configured level to a UTF-16 file, prefixed with a
 * timestamp, the process id and the managed thread id. The file is opened and closed again on
 * every call.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Threading;

namespace PrilaLor
{

	/// <summary>
	/// 標準のログ出力
	/// </summary>
	public class LogWriterFile : LogWriter
	{
		private string _filename;

		#region コンストラクタ
		/// <summary>
		/// 構築
		/// </summary>
		/// <param name="filename">ログファイル名</param>
		public LogWriterFile(string filename)
		{

			_filename = filename;

		}
		#endregion

		/// <summary>
		/// 出力
		/// </summary>
		/// <param name="message">出力文字列</param>
		/// <param name="level">ログレベル</param>
		public override void Out(string message, LogLevel level)
		{
			// 出力のチェック
			if(!this.IsOut(level)) {
				// With Level set to levelNormal, levelError and levelNormal messages pass and
				// levelMore is dropped.
				return;
			}

			#region txt
			if(_filename == "") {
				throw new ApplicationException(PrilaLor.Properties.Resources.LogWriter_OpenError);
			}

			// Open and write failures are swallowed here, unlike the empty-name check above, which
			// throws to the caller.
			try {
				lock(this) {
					// 日時
					DateTime now = DateTime.Now;

					using(StreamWriter sw = new StreamWriter(_filename, true, Encoding.GetEncoding("UTF-16"))) {
						string str = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}[{6}][{7}] {8}",
							now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second,
							Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId,
							message);

						sw.WriteLine(str);
					}

				}
			}catch(Exception) {
			}
			#endregion

		}

	}
}
