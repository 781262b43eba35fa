/*
 * Builds drawings as WPF element trees. A Surface wraps a Canvas, and each Draw method creates one
 * shape, places it by its coordinates or a top-left Margin, and appends it to the children, so
 * later calls draw on top. The canvas subclass reports a hit at every point, so empty areas still
 * receive mouse events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PrilaLor {
	public class CanvasWithHitAll: Canvas {
		protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters) {
			Point point = hitTestParameters.HitPoint;
			return new PointHitTestResult(this, point);
		}
	}

	/// <summary>
	/// Canvas１枚が１面。サーフェスクラス
	/// </summary>
	public class Surface {
		/// <summary>
		/// サーフェスコンテナ
		/// </summary>
		public Canvas Containts { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="width">サーフェス幅</param>
		/// <param name="height">サーフェス高さ</param>
		public Surface(double width, double height) {
			Containts = new CanvasWithHitAll();
			Containts.Width = width;
			Containts.Height = height;
		}

		/// <summary>
		/// サーフェスを追加する
		/// </summary>
		/// <param name="x">X位置</param>
		/// <param name="y">Y位置</param>
		/// <param name="surface">サーフェス</param>
		public void AddSurface(double x, double y, Surface surface) {
			surface.Containts.Margin = new Thickness(x, y, 0, 0);
			Containts.Children.Add(surface.Containts);
		}

		/// <summary>
		/// オブジェクトを追加する
		/// </summary>
		/// <param name="x">X位置</param>
		/// <param name="y">Y位置</param>
		/// <param name="imageinfo">オブジェクト名</param>
		/// <param name="width">幅</param>
		/// <param name="height">高さ</param>
		/// <param name="alignmentx">X位置アライメント</param>
		/// <param name="alignmenty">Y位置アライメント</param>
		public void DrawImage(double x, double y, ImageInfo imageinfo, double width = 0, double height = 0, AlignmentX alignmentx = AlignmentX.Left, AlignmentY alignmenty = AlignmentY.Top) {
			// Cloning keeps the alignment change off the brush shared through imageinfo.
			DrawingBrush image = imageinfo.Image.Clone();
			image.AlignmentX = alignmentx;
			image.AlignmentY = alignmenty;
			// A width or height of zero falls back to the image's own size.
			if (width == 0) width = imageinfo.Width;
			if (height == 0) height = imageinfo.Height;
			Rectangle rect = new Rectangle();
			rect.Fill = image;
			rect.Width = width;
			rect.Height = height;
			// The image offset shifts the requested position: x 10 with OffsetX -2 puts the left
			// edge at 8.
			rect.Margin = new Thickness(x + imageinfo.OffsetX, y + imageinfo.OffsetY, 0, 0);
			Containts.Children.Add(rect);
		}

		/// <summary>
		/// 線を追加する
		/// </summary>
		/// <param name="x1">X1位置</param>
		/// <param name="y1">Y1位置</param>
		/// <param name="x2">X2位置</param>
		/// <param name="y2">Y2位置</param>
		/// <param name="thickness">線幅</param>
		/// <param name="dash">ダッシュの設定</param>
		public void DrawLine(double x1, double y1, double x2, double y2, double thickness, bool dash = false) {
			Line line = new Line();
			line.X1 = x1;
			line.Y1 = y1;
			line.X2 = x2;
			line.Y2 = y2;
			line.Stroke = Brushes.Black;
			line.StrokeThickness = thickness;
			if (dash) {
				// Dash lengths are multiples of the stroke thickness, so 2,2 at thickness 1 draws
				// two units and skips two, with rounded dash ends.
				DoubleCollection collection = new DoubleCollection();
				collection.Add(2);
				collection.Add(2);
				line.StrokeDashArray = collection;
				line.StrokeDashCap = PenLineCap.Round;
			}
			Containts.Children.Add(line);
		}

		/// <summary>
		/// 弧を追加する
		/// </summary>
		/// <param name="x1">X1位置</param>
		/// <param name="y1">Y1位置</param>
		/// <param name="x2">X2位置</param>
		/// <param name="y2">Y2位置</param>
		/// <param name="dir">描画方向</param>
		public void DrawArc(double x1, double y1, double x2, double y2, Direction dir) {
			Path path = new Path();
			path.Stroke = Brushes.Black;
			PathGeometry geometry = new PathGeometry();
			PathFigure figure = new PathFigure();
			ArcSegment segment = new ArcSegment();
			figure.StartPoint = new Point(x1, y1);
			segment.Point = new Point(x2, y2);
			// The horizontal radius equals the horizontal span, and the vertical radius is 40 when
			// that span exceeds 10, else 20. For example, x1 0 and x2 30 give radii 30 and 40.
			segment.Size = new Size(x2 - x1, (x2 - x1 > 10) ? 40 : 20);
			segment.IsLargeArc = false;
			// dirUp sweeps clockwise; any other value, dirInvalid included, sweeps
			// counterclockwise.
			segment.SweepDirection = (dir == Direction.dirUp) ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
			segment.RotationAngle = 0.0;
			figure.Segments.Add(segment);
			geometry.Figures.Add(figure);
			path.Data = geometry;
			Containts.Children.Add(path);
		}

		/// <summary>
		/// 塗りつぶし多角形を描く
		/// </summary>
		/// <param name="points">点が入った配列</param>
		public void DrawPolygon(PointCollection points) {
			Polygon polygon = new Polygon();
			polygon.Points = points;
			polygon.Stroke = Brushes.Black;
			// The outline and fill are both black, so the shape is drawn solid.
			polygon.StrokeThickness = 1;
			polygon.Fill = Brushes.Black;
			Containts.Children.Add(polygon);
		}
		
		/// <summary>
		/// 描画方向
		/// </summary>
		public enum Direction {
			/// <summary>
			/// As the first member, dirInvalid is the default value of an unset Direction.
			/// </summary>
			dirInvalid,
			dirUp,
			dirDown,
		}
	}
}
