/*
 * Collects figures from the generic stream-geometry calls into one SVG path geometry, then hands
 * the path and any ellipses to the SVG drawing context in Draw. BeginFigure and Draw both finish
 * the current figure first, adding a closing line when it is marked closed. Fill and close flags
 * come from the latest BeginFigure. Ellipses are kept apart from the path and drawn after it with
 * the same styles.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Contracts = Melnotro.Designer.PcbDrawing.Contracts;
using Melnotro.Designer.PcbDrawing.Contracts;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
    public class SvgStreamGeometryWrapper : StreamGeometryWrapper
    {
        private readonly SvgDrawingContextWrapper drawingContext;
        private readonly SvgPathGeometry pathGeometry;
        private readonly List<EllipseInfo> ellipses = new List<EllipseInfo>();
        /// <summary>
        /// Counts path points to decide in Draw whether the path is worth emitting; each arc adds
        /// two.
        /// </summary>
        private int pointCount = 0;
        private bool isFilled = false;
        private bool isClosed = false;

        private Point lastPoint = new Point(0, 0);
        private Point startPoint = new Point(0, 0);

        public SvgStreamGeometryWrapper(SvgDrawingContextWrapper drawingContext)
        {
            this.drawingContext = drawingContext;
            pathGeometry = new SvgPathGeometry();
        }

        /// <summary>
        /// Ellipses are not written into the path; Draw emits them as separate elements after the
        /// path.
        /// </summary>
        public override void AddEllipse(Point center, Size radius, bool isFilled)
        {
            ellipses.Add(new EllipseInfo(center, radius, isFilled));
        }

        public override void ArcTo(Point point, double radius, bool isLargeArc, SweepDirection sweepDirection, bool isSmoothJoin)
        {
            pathGeometry.ArcTo(point, radius, isLargeArc, sweepDirection);
            lastPoint = point;
            pointCount += 2;
        }

        public override void BeginFigure(Point startPoint, bool isFilled, bool isClosed)
        {
            // The figure started earlier has to be finished before this one's flags overwrite
            // isClosed and the start point.
            Close();
            this.startPoint = startPoint;
            this.lastPoint = startPoint;
            this.isFilled = isFilled;
            this.isClosed = isClosed;

            pathGeometry.MoveTo(startPoint);
            pointCount++;
        }

        public override void Draw(Contracts.LineStyle lineStyle, Contracts.FillStyle fillStyle)
        {
            Close();

            // A path of at most two points is drawn only when its stroke is visible. A single
            // move-plus-line with a null or fully transparent stroke is skipped, since it would
            // show nothing.
            if (pointCount > 2 || IsLineVisible(lineStyle))
            {
                // Fill is decided by the isFilled flag of the last figure begun, and applies to
                // the whole path.
                Contracts.FillStyle styleToFill = isFilled ? fillStyle : null;
                // The context gets a clone, so its copy stays independent of the geometry this
                // wrapper holds.
                drawingContext.DrawPath(pathGeometry.Clone(), lineStyle, styleToFill);
            }

            foreach (EllipseInfo ellipse in ellipses)
            {
                var styleToFill = ellipse.IsFilled ? fillStyle : null;
                drawingContext.DrawEllipse(ellipse.Center, ellipse.Radius, lineStyle, styleToFill);
            }
        }

        public override void LineTo(System.Windows.Point point, bool isStroked, bool isSmoothJoin)
        {
            pathGeometry.LineTo(point);
            lastPoint = point;
            pointCount++;
        }

        private void Close()
        {
            // A closing line is added only when the pen ended more than 0.0001 away from the
            // start, which avoids a zero-length segment.
            if (isClosed && (startPoint - lastPoint).Length > 0.0001f)
            {
                pathGeometry.LineTo(startPoint);
            }
        }

        private bool IsLineVisible(Contracts.LineStyle line)
        {
            return line is not null && line.Color.A != 0;
        }
    }
}
