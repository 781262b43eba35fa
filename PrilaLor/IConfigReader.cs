using System.IO;

namespace PrilaLor
{
	/// <summary>
	/// Config入力インタフェース
	/// </summary>
	public interface IConfigReader {
		/// <summary>
		/// 読み込む
		/// </summary>
		/// <param name="config">設定</param>
		/// <param name="reader">入力ストリーム</param>
		void Read(Config config, TextReader reader);
	}
}
