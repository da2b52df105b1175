/*
 * Collects the path commands of a StreamGeometryWrapper and turns them into Teigha Line, Arc and
 * Ellipse entities, which it adds through the DxfDrawingContextWrapper. BeginFigure, LineTo, ArcTo
 * and AddEllipse only record geometry in three lists, in source coordinates, while tracking the
 * pen position and the figure start. Draw closes the pending figure, picks one colour and one
 * thickness, and converts every recorded item through the wrapper's point, size and angle
 * transforms. Closing a figure is deferred: its closing line is added when the next BeginFigure or
 * Draw runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Melnotro.Designer.PcbDrawing.Contracts;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Color = Teigha.Colors.Color;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Teigha4
{
    public class DxfStreamGeometryWrapper : StreamGeometryWrapper
    {
        /// <summary>
        /// Smallest gap between the pen and the figure start that still needs a closing line; a
        /// smaller gap counts as already closed.
        /// </summary>
        private const double Epsilon = 1e-5;
        private DxfDrawingContextWrapper wrapper;
        /// <summary>
        /// Pen position in source coordinates. Each LineTo and ArcTo starts its segment here and
        /// then moves the pen to the segment end.
        /// </summary>
        private Point current = new Point(0, 0);
        private Point start = new Point(0, 0);
        /// <summary>
        /// Set by BeginFigure from its isClosed argument and read by Close for the figure in
        /// progress.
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
        /// Adds the closing line when the figure was begun as closed and the pen is more than
        /// Epsilon from its start. For example, start (0,0) and pen (5,0) add the line (5,0)-(0,0).
        /// The flag is cleared only after such a line, so a second call adds nothing, because the
        /// pen then sits on the start.
        /// </summary>
        private void Close()
        {
            if (isClosed)
            {
                if ((start-current).Length > Epsilon)
                {
                    LineTo(start, true, true);
                    isClosed = false;
                }
            }
        }
        
        /// <summary>
        /// The previous figure is finished before start and pen move, since Close reads both;
        /// isFilled is not recorded.
        /// </summary>
        public override void BeginFigure(Point startPoint, bool isFilled, bool isClosed)
        {
            Close();
            start = startPoint;
            current = startPoint;
            this.isClosed = isClosed;
        }

        public override void LineTo(
            Point point,
            bool isStroked,
            bool isSmoothJoin)
        {
            lines.Add(new LineInfo(current, point));
            current = point;
        }
        
        /// <summary>
        /// Wraps an angle into 0..2π by whole turns, e.g. -π/2 becomes 3π/2; exactly 2π stays as it
        /// is.
        /// </summary>
        private double NormalizeAngle(double angle)
        {
            var res = angle;
            while (res < 0)
                res += 2.0 * Math.PI;
            while (res > (2.0 * Math.PI))
                res -= 2.0 * Math.PI;
            return res;
        }
        
        /// <summary>
        /// Finds the circle centre from the chord and the radius, then records the arc by its two
        /// end angles. The endpoints are ordered by sweep so that the arc runs from begin to end in
        /// the Clockwise sense either way. The centre is the chord midpoint moved by delta along
        /// the chord normal, and that normal flips side for large arcs. Example: pen (0,0), point
        /// (2,0), radius √2, clockwise, small arc: midpoint delta (1,0), alpha π/2, delta 1, centre
        /// (1,1), angles -3π/4 and -π/4.
        /// </summary>
        public override void ArcTo(
            Point point,
            double radius,
            bool isLargeArc,
            SweepDirection sweepDirection,
            bool isSmoothJoin)
        {
            Point begin, end;
            if (sweepDirection == SweepDirection.Clockwise)
            {
                begin = current;
                end = point;
            }
            else
            {
                begin = point;
                end = current;
            }
            var midPointDelta = (end - begin) / 2;
            double alpha = Math.Atan2(end.Y - begin.Y, end.X - begin.X);
            var sign = isLargeArc ? -1 : 1;
            alpha += 0.5 * Math.PI * sign;
            // A radius too small for the chord grows to half of it, as in SVG and WPF.
            radius = Math.Max(radius, midPointDelta.Length);
            // Max(0, ...) keeps a tiny negative value from rounding out of Sqrt when the radius
            // equals half the chord; delta is then 0 and the centre is the chord midpoint.
            double delta = Math.Sqrt(Math.Max(0, radius * radius - midPointDelta.LengthSquared));
            var center = new Point(
                begin.X + delta * Math.Cos(alpha),
                begin.Y + delta * Math.Sin(alpha)) + midPointDelta;
            double angle1 = Math.Atan2(begin.Y - center.Y, begin.X - center.X);
            double angle2 = Math.Atan2(end.Y - center.Y, end.X - center.X);
            // IsLarge is kept so that DrawArcs can choose which of the two arcs between these
            // angles to build.
            arcs.Add(new ArcInfo(center, angle1, angle2, radius, isLargeArc));
            current = point;
        }

        public override void AddEllipse(Point center, Size radius, bool isFilled)
        {
            ellipses.Add(new EllipseInfo(center, radius, isFilled));
        }

        private void DrawLines(Color color, double thickness)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                var line = new Line(wrapper.TransformPoint(lines[i].P1), wrapper.TransformPoint(lines[i].P2))
                {
                    Thickness = wrapper.TransformSize(thickness), Color = color
                };
                wrapper.AddDBObject(line);
            }
        }
        
        private void DrawArcs(Color color, double thickness)
        {
            for (int i = 0; i < arcs.Count; i++)
            {
                var center = wrapper.TransformPoint(arcs[i].Center);
                var angle1 = wrapper.TransformAngle(arcs[i].Angle1);
                var angle2 = wrapper.TransformAngle(arcs[i].Angle2);
                Arc arc;
                // After the transform, the angles are swapped when the span from angle1 round to
                // angle2 exceeds π but the arc is small, or the reverse; '>' binds tighter than
                // '^'. Example: angles 0.5 and 5.0 give a span of 4.5, which is more than π, so
                // for a small arc they are swapped to 5.0 and 0.5, a span of about 1.78.
                if (NormalizeAngle(angle2 - angle1 ) > Math.PI ^ arcs[i].IsLarge)
                {
                    arc = new Arc(center, wrapper.TransformSize(arcs[i].Radius),
                        angle2, angle1);
                }
                else
                {
                    arc = new Arc(center, wrapper.TransformSize(arcs[i].Radius),
                        angle1, angle2);
                }
                // Fix center coordinates because of some unknown bug with rounding.
                arc.Center = center;
                arc.Thickness = wrapper.TransformSize(thickness);
                arc.Color = color;
                wrapper.AddDBObject(arc);
            }
        }
        
        private void DrawEllipses(Color color, double thickness)
        {
            var normal = new Vector3d(0, 0, 1);
            for (int i = 0; i < ellipses.Count; i++)
            {
                var ellipseInfo = ellipses[i];
                double majorAxisPositionX, majorAxisPositionY;
                double majorToMinorAxisRatio;
                
                // The larger radius becomes the major axis, along X or along Y; equal radii take
                // the Y branch with ratio 1. Example: radius (4,2) gives the axis
                // (TransformSize(4),0) and the ratio 0.5.
                if (ellipseInfo.Radius.Width > ellipseInfo.Radius.Height)
                {
                    majorAxisPositionX = wrapper.TransformSize(ellipseInfo.Radius.Width);
                    majorAxisPositionY = 0;
                    majorToMinorAxisRatio = ellipseInfo.Radius.Height / ellipseInfo.Radius.Width;
                }
                else
                {
                    majorAxisPositionX = 0;
                    majorAxisPositionY = wrapper.TransformSize(ellipseInfo.Radius.Height);
                    majorToMinorAxisRatio = ellipseInfo.Radius.Width / ellipseInfo.Radius.Height;
                }
                var majorAxisPosition = new Vector3d(majorAxisPositionX, majorAxisPositionY, 0);
                // Start and end parameters 0 and 2π make a full ellipse around the transformed
                // centre.
                var ellipse = new Ellipse(
                    wrapper.TransformPoint(ellipseInfo.Center),
                    normal,
                    majorAxisPosition, majorToMinorAxisRatio,
                    0, 2 * Math.PI) { Color = color };
                wrapper.AddDBObject(ellipse);
            }
        }

        public override void Draw(LineStyle lineStyle, FillStyle fillStyle)
        {
            // Close runs before the style check, so a pending closing line is recorded even when
            // nothing is drawn.
            Close();
            if (lineStyle == null && fillStyle == null)
            {
                return;
            }
            // The line colour wins over the fill colour. fillStyle is read only when lineStyle is
            // null, and the check above then guarantees fillStyle is not null.
            var color = Color.FromColor((lineStyle?.Color ?? fillStyle.Color).ToDrawingColor());
            // Without a line style the thickness is 1 source unit before TransformSize.
            var thickness = lineStyle?.Thickness ?? 1;
            DrawLines(color, thickness);
            DrawArcs(color, thickness);
            DrawEllipses(color, thickness);
        }
    }
}
