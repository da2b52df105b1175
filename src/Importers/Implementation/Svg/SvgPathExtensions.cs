/*
 * StringBuilder extensions that append SVG path commands (move, elliptical arc, line and close).
 * Coordinates are formatted with ToSvgString, and each command except close ends with a space so
 * calls can be chained.
 */
using System.Text;
using System.Windows;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
    public static class SvgPathExtensions
    {
        public static StringBuilder PathMove(this StringBuilder path, Point point)
        {
            path.Append("M" + point.X.ToSvgString() + " " + point.Y.ToSvgString() + " ");
            return path;
        }

        public static StringBuilder PathArc(this StringBuilder path, double radius, bool largeArc, bool sweep, Point end)
        {
            string radiusString = radius.ToSvgString();

            string endX = end.X.ToSvgString();
            string endY = end.Y.ToSvgString();

            // One radius fills both the x and y radii, and the x-axis rotation is fixed at 0.
            // PathArc(5, false, true, (10, 0)) appends "A5 5 0 0 1 10 0 " when ToSvgString renders
            // those numbers plainly.
            path.Append($"A{radiusString} {radiusString} 0 {(largeArc ? '1' : '0')} {(sweep ? '1' : '0')} {endX} {endY} ");
            return path;
        }

        public static StringBuilder PathLine(this StringBuilder path, Point point)
        {
            path.Append("L" + point.X.ToSvgString() + " " + point.Y.ToSvgString() + " ");
            return path;
        }

        public static StringBuilder PathClose(this StringBuilder path)
        {
            // No trailing space is added, so anything appended afterwards follows the Z directly.
            path.Append('Z');
            return path;
        }
    }
}
