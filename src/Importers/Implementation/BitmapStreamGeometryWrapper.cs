using System.Windows;
using System.Windows.Media;
using Melnotro.Designer.PcbDrawing.Contracts;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation
{
	/// <summary>
	/// Builds a WPF StreamGeometry and draws it on the DrawingContext of a BitmapDrawingContextWrapper.
	/// </summary>
	public class BitmapStreamGeometryWrapper : StreamGeometryWrapper
	{
		private readonly DrawingContext drawingContext;
		private readonly StreamGeometry geometry = new StreamGeometry();
		private readonly StreamGeometryContext context;

		public BitmapStreamGeometryWrapper(DrawingContext drawingContext)
		{
			this.drawingContext = drawingContext;
			// The geometry stays open for figures until Close. Draw and PushClip both call Close,
			// so nothing can be added after either.
			context = geometry.Open();
		}

		public override void BeginFigure(Point startPoint, bool isFilled, bool isClosed) => context.BeginFigure(startPoint, isFilled, isClosed);

		public override void LineTo(Point point, bool isStroked, bool isSmoothJoin) => context.LineTo(point, isStroked, isSmoothJoin);

		public override void ArcTo(Point point, double radius, bool isLargeArc, SweepDirection sweepDirection, bool isSmoothJoin) =>
			context.ArcTo(point, new Size(radius, radius), 0, isLargeArc, sweepDirection, true, isSmoothJoin);

		public override void AddEllipse(Point center, Size radius, bool isFilled)
		{
			// Two half ellipses, from the left end to the right and back.
			var left = new Point(center.X - radius.Width, center.Y);
			context.BeginFigure(left, isFilled, true);
			context.ArcTo(new Point(center.X + radius.Width, center.Y), radius, 0, false, SweepDirection.Clockwise, true, false);
			context.ArcTo(left, radius, 0, false, SweepDirection.Clockwise, true, false);
		}

		/// <summary>
		/// Ends the figures and gives the geometry that they make.
		/// </summary>
		public Geometry Close()
		{
			context.Close();
			return geometry;
		}

		public override void Draw(LineStyle lineStyle, FillStyle fillStyle)
		{
			drawingContext.DrawGeometry(BitmapDrawingContextWrapper.GetBrush(fillStyle), BitmapDrawingContextWrapper.GetPen(lineStyle), Close());
		}
	}
}
