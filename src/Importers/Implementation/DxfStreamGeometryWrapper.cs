/*
 * Collects one path's lines, arcs and ellipses in drawing coordinates and turns them into DXF
 * entities when Draw is called. BeginFigure and LineTo track a figure start point and a pen
 * position. ArcTo converts each endpoint-radius arc into a center and two angles. Draw closes any
 * open closed figure, then sends every recorded shape through the owning DxfDrawingContextWrapper.
 * Coordinates, sizes and angles are transformed only at that point, so the wrapper's transform
 * when Draw runs decides where the shapes land.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Melnotro.Designer.PcbDrawing.Contracts;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Teigha4;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Color = Teigha.Colors.Color;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation
{
	/// <summary>
	/// Segment recorded by LineTo, in untransformed coordinates from the previous pen position to
	/// the new one.
	/// </summary>
	public struct LineInfo
	{
		public Point P1;
		public Point P2;

		public LineInfo(Point p1, Point p2)
		{
			P1 = p1;
			P2 = p2;
		}
	}

	/// <summary>
	/// Ellipse recorded by AddEllipse; Radius holds the horizontal and vertical half-axes.
	/// </summary>
	public struct EllipseInfo
	{
		public Point Center;
		public Size Radius;
		public bool IsFilled;

		public EllipseInfo(Point center, Size radius, bool isFilled)
		{
			Center = center;
			Radius = radius;
			IsFilled = isFilled;
		}
	}

	public class DxfStreamGeometryWrapper : StreamGeometryWrapper
	{
		/// <summary>
		/// Distance below which the pen counts as already back at the figure start, so no closing
		/// segment is added.
		/// </summary>
		private const double Epsilon = 0.00001;

		private DxfDrawingContextWrapper wrapper;

		/// <summary>
		/// Pen position; each LineTo and ArcTo starts from it and moves it to the new end point.
		/// </summary>
		private Point current = new Point(0, 0);

		private Point start = new Point(0, 0);

		/// <summary>
		/// Set by BeginFigure when the figure should be closed, and read by Close.
		/// </summary>
		private bool isClosed;

		private List<LineInfo> lines = new List<LineInfo>();
		private List<ArcInfo> arcs = new List<ArcInfo>();
		private List<EllipseInfo> ellipses = new List<EllipseInfo>();

		public DxfStreamGeometryWrapper(DxfDrawingContextWrapper wrapper)
		{
			this.wrapper = wrapper;
		}

		/// <summary>
		/// Adds the closing segment back to the figure start. It must run before start and current
		/// are replaced, which is why BeginFigure and Draw call it first.
		/// </summary>
		private void Close()
		{
			if (!isClosed)
			{
				return;
			}

			if ((start - current).Length > Epsilon)
			{
				LineTo(start, true, true);
				isClosed = false;
			}
		}

		public override void BeginFigure(Point startPoint, bool isFilled, bool isClosed)
		{
			// Finishes the previous figure while its start and pen position are still set.
			this.Close();
			start = startPoint;
			current = startPoint;
			this.isClosed = isClosed;
		}

		public override void LineTo(Point point, bool isStroked, bool isSmoothJoin)
		{
			this.lines.Add(new LineInfo(current, point));
			current = point;
		}

		private double NormalizeAngle(double angle)
		{
			var normalized = angle;
			while (normalized < 0)
			{
				normalized += 2 * Math.PI;
			}

			while (normalized > 2 * Math.PI)
			{
				normalized -= 2 * Math.PI;
			}

			return normalized;
		}

		/// <summary>
		/// Finds the arc center from the chord and radius. The arc is stored counterclockwise from
		/// p1 to p2, so a clockwise sweep keeps the order and any other sweep swaps the ends.
		/// Example: clockwise from (0,0) to (2,0) with radius 1 gives a half-chord of (1,0) and a
		/// center offset of 0. The center is (1,0), angle1 is π and angle2 is 0.
		/// </summary>
		public override void ArcTo(Point point, double radius, bool isLargeArc, SweepDirection sweepDirection, bool isSmoothJoin)
		{
			Point p1, p2;
			if (sweepDirection == SweepDirection.Clockwise)
			{
				p1 = current;
				p2 = point;
			}
			else
			{
				p1 = point;
				p2 = current;
			}

			var midPointDelta = (p2 - p1) / 2;

			var angle = Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
			// The large arc puts the center on the other side of the chord, so the perpendicular
			// direction is flipped.
			var direction = isLargeArc ? -1 : 1;
			angle += Math.PI / 2 * direction;
			// A radius too small for the chord grows to half of it, as in SVG and WPF.
			radius = Math.Max(radius, midPointDelta.Length);
			// Distance from the chord midpoint to the center. Max(0, …) keeps rounding from giving
			// a negative value under the root.
			var delta = Math.Sqrt(Math.Max(0, (radius * radius) - midPointDelta.LengthSquared));
			var center = new Point(p1.X + (delta * Math.Cos(angle)), p1.Y + (delta * Math.Sin(angle))) + midPointDelta;

			var angle1 = Math.Atan2(p1.Y - center.Y, p1.X - center.X);
			var angle2 = Math.Atan2(p2.Y - center.Y, p2.X - center.X);

			this.arcs.Add(new ArcInfo(center, angle1, angle2, radius, isLargeArc));
			current = point;
		}

		public override void AddEllipse(Point center, Size radius, bool isFilled)
		{
			this.ellipses.Add(new EllipseInfo(center, radius, isFilled));
		}

		private void DrawLines(Color color, double thickness)
		{
			for (var i = 0; i < lines.Count; i++)
			{
				var line = new Line(wrapper.TransformPoint(lines[i].P1), wrapper.TransformPoint(lines[i].P2));
				line.Thickness = wrapper.TransformSize(thickness);
				line.Color = color;
				wrapper.AddDBObject(line);
			}
		}

		private void DrawArcs(Color color, double thickness)
		{
			for (var i = 0; i < arcs.Count; i++)
			{
				var center = wrapper.TransformPoint(arcs[i].Center);
				var angle1 = wrapper.TransformAngle(arcs[i].Angle1);
				var angle2 = wrapper.TransformAngle(arcs[i].Angle2);
				Arc arc;
				// After transforming, the counterclockwise span from angle1 to angle2 may be
				// larger than π for a small arc, or smaller than π for a large one. In that case
				// the ends are swapped so that the DXF arc, which runs counterclockwise from its
				// start, covers the intended side.
				if ((NormalizeAngle(angle2 - angle1) > Math.PI) ^ arcs[i].IsLarge)
				{
					arc = new Arc(center, wrapper.TransformSize(arcs[i].Radius), angle2, angle1);
				}
				else
				{
					arc = new Arc(center, wrapper.TransformSize(arcs[i].Radius), angle1, angle2);
				}

				arc.Center = center;
				arc.Thickness = wrapper.TransformSize(thickness);
				arc.Color = color;
				wrapper.AddDBObject(arc);
			}
		}

		private void DrawEllipses(Color color, double thickness)
		{
			var zAxis = new Vector3d(0.0, 0.0, 1.0);

			for (var i = 0; i < ellipses.Count; i++)
			{
				var ellipseInfo = ellipses[i];
				double majorAxisX;
				double majorAxisY;
				double ratio;

				// The longer half-axis becomes the major axis vector, and the ratio is minor over
				// major, so it is never above 1. Example: radius (4,2) gives the axis (T(4),0) and
				// ratio 0.5. Equal radii take the vertical branch with ratio 1.
				if (ellipseInfo.Radius.Width > ellipseInfo.Radius.Height)
				{
					majorAxisX = wrapper.TransformSize(ellipseInfo.Radius.Width);
					majorAxisY = 0;
					ratio = ellipseInfo.Radius.Height / ellipseInfo.Radius.Width;
				}
				else
				{
					majorAxisX = 0;
					majorAxisY = wrapper.TransformSize(ellipseInfo.Radius.Height);
					ratio = ellipseInfo.Radius.Width / ellipseInfo.Radius.Height;
				}

				var majorAxisVector = new Vector3d(majorAxisX, majorAxisY, 0);

				var entity = new Ellipse(wrapper.TransformPoint(ellipseInfo.Center), zAxis, majorAxisVector, ratio, 0, 2 * Math.PI);
				entity.Color = color;
				wrapper.AddDBObject(entity);
			}
		}

		public override void Draw(LineStyle lineStyle, FillStyle fillStyle)
		{
			// Closing happens before the style check, so the closing segment is recorded even when
			// nothing is drawn.
			Close();

			if (lineStyle == null
				&& fillStyle == null)
			{
				return;
			}

			// The line style's color wins, and the fill color is used only without a line style.
			// Thickness defaults to 1 before it is transformed.
			var color = Color.FromColor(WpfColorExtension.ToDrawingColor(lineStyle?.Color ?? fillStyle.Color));
			var thickness = lineStyle?.Thickness ?? 1;

			DrawLines(color, thickness);
			DrawArcs(color, thickness);
			DrawEllipses(color, thickness);
		}
	}
}
