using System.IO;

namespace PrilaLor
{
	/// <summary>
	/// 楽譜ファイル入力インタフェース
	/// </summary>
	public interface IMusicReader {
		/// <summary>
		/// 読み込む
		/// </summary>
		/// <param name="music">楽譜</param>
		/// <param name="reader">入力ストリーム</param>
		void Read(Music music, Stream reader);
	}
}
