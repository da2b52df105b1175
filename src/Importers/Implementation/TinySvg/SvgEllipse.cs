/*
 * Ellipse primitive given by a centre and X/Y radii, written as one element with the inherited
 * style attributes and no content.
 */
using System.Windows;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public class SvgEllipse : SvgPrimitive
    {
        public SvgEllipse(SvgDocument document, Point center, Size radius)
            : base(document)
        {
            Center = center;
            Radius = radius;
        }

        public Point Center { get; }

        public Size Radius { get; }

        protected override void WriteStart(SvgWriter writer)
        {
            writer.WriteStartEllipse(Center, Radius);
        }

        protected override void WriteEnd(SvgWriter writer)
        {
            writer.CloseElement();
        }
    }
}
