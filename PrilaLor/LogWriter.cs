using System.Windows.Controls;
using PrilaLor.Properties;

#pragma warning disable 1591

namespace PrilaLor
{
	/// <summary>
	/// デバッグ出力の派生基本クラス
	/// </summary>
	public abstract class LogWriter
	{

		#region 定義:ログの出力レベル

		/// <summary>
		/// The values are ordered; a message is written when its level is at or below the writer's
		/// Level.
		/// </summary>
		public enum LogLevel {
			levelNoLog=0x00,
			levelError=0x01,
			levelNormal=0x02,
			levelMore =0x03,
			levelMax  =0x04
		}

		#endregion

		/// <summary>
		/// 自分のレベルかどうかを調べる
		/// </summary>
		/// <param name="level"></param>
		/// <returns></returns>
        protected bool IsOut(LogLevel level)
        {
            // For example, with Level levelNormal, levelError and levelNormal messages pass and
            // levelMore does not.
            return this.Level >= level;
        }
		#region プロパティ

		/// <summary>
		/// ログのレベル
		/// </summary>
		public LogLevel Level {
			set;
            get;
		}
		/// <summary>
		/// インスタンス
		/// </summary>
		public static LogWriter Instance {
			// Shared writer, set by the application. MIDIOut.Open calls it without a null check,
			// so it must be set first.
			set;
            get;
		}
		#endregion

		#region インターフェース

		/// <summary>
		/// 出力
		/// </summary>
		/// <param name="message">出力文字列</param>
		/// <param name="level">ログレベル</param>
		public abstract void Out(string message, LogLevel level = LogLevel.levelNormal);

		#endregion

	}
}
