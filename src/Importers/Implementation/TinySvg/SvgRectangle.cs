/*
 * Rectangle primitive, with optional rounded corners.
 */
using System.Windows;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public class SvgRectangle : SvgPrimitive
    {
        public SvgRectangle(SvgDocument document, Rect rect, Size radius, string id = null)
            : base(document, id)
        {
            Rect = rect;
            Radius = radius;
        }

        public Rect Rect { get; }

        public Size Radius { get; }

        protected override void WriteStart(SvgWriter writer)
        {
            writer.WriteStartRectangle(Rect);
            // Corner radii are written only when at least one of them is non-zero, so a (0,0)
            // radius gives a plain rectangle.
            if (Radius.Width != 0 || Radius.Height != 0)
            {
                writer.WriteAttributeRadius(Radius);
            }
        }

        protected override void WriteEnd(SvgWriter writer)
        {
            writer.CloseElement();
        }
    }
}
