using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public class SvgGroup : SvgContainer
    {
        public SvgGroup(SvgDocument document, string id = null)
            : base(document, id)
        {
        }

        protected override void WriteStart(SvgWriter writer)
        {
            writer.WriteStartGroup();
        }

        protected override void WriteEnd(SvgWriter writer)
        {
            writer.CloseElement();
        }

        public static bool HaveSameAttributes(SvgGroup n1, SvgGroup n2)
        {
            return n1.Id == n2.Id &&
                   n1.Mask == n2.Mask &&
                   n1.ClipPath == n2.ClipPath &&
                   n1.LayerIndex == n2.LayerIndex &&
                   n1.TransformsFormatted == n2.TransformsFormatted;
        }
    }
}
