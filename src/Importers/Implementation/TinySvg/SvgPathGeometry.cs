/*
 * Fluent builder of SVG path data. MoveTo, LineTo and ArcTo append commands to one StringBuilder
 * and return the same instance for chaining, and GetFormatted returns the trimmed text.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public class SvgPathGeometry
    {
        private readonly StringBuilder pathText = new StringBuilder();

        public bool IsEmpty => pathText.Length == 0;

        public SvgPathGeometry MoveTo(Point point)
        {
            pathText.PathMove(point);
            return this;
        }

        public SvgPathGeometry LineTo(Point point)
        {
            pathText.PathLine(point);
            return this;
        }

        public SvgPathGeometry ArcTo(Point end, double radius, bool isLargeArc, SweepDirection direction)
        {
            // Clockwise maps to a true sweep flag and counterclockwise to false.
            pathText.PathArc(radius, isLargeArc, direction == SweepDirection.Clockwise, end);
            return this;
        }

        public string GetFormatted()
        {
            return pathText.ToString().Trim();
        }

        /// <summary>
        /// Appends the other path's text as it is, so its commands follow this path's commands.
        /// </summary>
        public void Append(SvgPathGeometry other)
        {
            pathText.Append(other.pathText);
        }

        /// <summary>
        /// The clone gets its own StringBuilder, so commands added later to either geometry do not
        /// reach the other.
        /// </summary>
        public SvgPathGeometry Clone()
        {
            var geometry = new SvgPathGeometry();
            geometry.pathText.Append(pathText);
            return geometry;
        }
    }
}
