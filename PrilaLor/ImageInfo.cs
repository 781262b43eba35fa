using System.Windows.Media;

namespace PrilaLor
{
	/// <summary>
	/// サーフェスに描くイメージ(XAMLのリソースとして定義する)
	/// </summary>
	public class ImageInfo
	{
		/// <summary>
		/// イメージ(描画ごとに複製される)
		/// </summary>
		public DrawingBrush Image { get; set; }

		/// <summary>
		/// 幅
		/// </summary>
		public double Width { get; set; }

		/// <summary>
		/// 高さ
		/// </summary>
		public double Height { get; set; }

		/// <summary>
		/// X方向の描画オフセット
		/// </summary>
		public double OffsetX { get; set; }

		/// <summary>
		/// Y方向の描画オフセット
		/// </summary>
		public double OffsetY { get; set; }
	}
}
