// Stand-in for the host's drawing items that the DXF import makes; each keeps its geometry and style in points and draws itself.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Melnotro.Designer.PcbDrawing.Contracts
{
	public class LineItem : DrawingDocumentItem
	{
		public LineItem(DrawingDocument document, Point start, Point end, LineStyle lineStyle)
			: base(document)
		{
			Start = start;
			End = end;
			LineStyle = lineStyle;
		}

		public Point Start { get; }

		public Point End { get; }

		public LineStyle LineStyle { get; }

		public override void Draw(DrawingContextWrapper context)
		{
			context.DrawLine(Start, End, LineStyle);
		}
	}

	// Drawn counterclockwise from Start to End.
	public class ArcItem : DrawingDocumentItem
	{
		public ArcItem(DrawingDocument document, Point start, Point end, double radius, bool isLargeArc, LineStyle lineStyle)
			: base(document)
		{
			Start = start;
			End = end;
			Radius = radius;
			IsLargeArc = isLargeArc;
			LineStyle = lineStyle;
		}

		public Point Start { get; }

		public Point End { get; }

		public double Radius { get; }

		public bool IsLargeArc { get; }

		public LineStyle LineStyle { get; }

		public override void Draw(DrawingContextWrapper context)
		{
			StreamGeometryWrapper geometry = context.CreateStreamGeometry();
			geometry.BeginFigure(Start, false, false);
			geometry.ArcTo(End, Radius, IsLargeArc, SweepDirection.Counterclockwise, false);
			geometry.Draw(LineStyle, null);
		}
	}

	public class PolygonItem : DrawingDocumentItem
	{
		public PolygonItem(DrawingDocument document, IReadOnlyList<Point> points, FillStyle fillStyle)
			: base(document)
		{
			Points = points;
			FillStyle = fillStyle;
		}

		public IReadOnlyList<Point> Points { get; }

		public FillStyle FillStyle { get; }

		public override void Draw(DrawingContextWrapper context)
		{
			StreamGeometryWrapper geometry = context.CreateStreamGeometry();
			geometry.BeginFigure(Points[0], true, true);
			for (int i = 1; i < Points.Count; i++)
			{
				geometry.LineTo(Points[i], true, false);
			}
			geometry.Draw(null, FillStyle);
		}
	}

	public class EllipseItem : DrawingDocumentItem
	{
		public EllipseItem(DrawingDocument document, Point center, Size radius, LineStyle lineStyle)
			: base(document)
		{
			Center = center;
			Radius = radius;
			LineStyle = lineStyle;
		}

		public Point Center { get; }

		public Size Radius { get; }

		public LineStyle LineStyle { get; }

		public override void Draw(DrawingContextWrapper context)
		{
			StreamGeometryWrapper geometry = context.CreateStreamGeometry();
			geometry.AddEllipse(Center, Radius, false);
			geometry.Draw(LineStyle, null);
		}
	}

	public class TextItem : DrawingDocumentItem
	{
		// Rotation in degrees, clockwise about the location.
		public TextItem(DrawingDocument document, string text, Point location, FontStyle font, Color color, double rotation)
			: base(document)
		{
			Text = text;
			Location = location;
			Font = font;
			Color = color;
			Rotation = rotation;
		}

		public string Text { get; }

		public Point Location { get; }

		public FontStyle Font { get; }

		public Color Color { get; }

		public double Rotation { get; }

		public override void Draw(DrawingContextWrapper context)
		{
			using (context.PushTransform(new RotateTransform(Rotation, Location.X, Location.Y)))
			{
				context.DrawText(Text, Location, Font, Color);
			}
		}
	}
}
