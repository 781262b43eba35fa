using System.IO;

namespace PrilaLor {
	/// <summary>
	/// Config出力インタフェース
	/// </summary>
	public interface IConfigWriter {
		/// <summary>
		/// 書き込む
		/// </summary>
		/// <param name="config">設定</param>
		/// <param name="writer">出力ストリーム</param>
		void Write(Config config, TextWriter writer);
	}
}
