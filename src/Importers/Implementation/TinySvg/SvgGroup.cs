/*
 * Group container, written as a group element around its children.
 */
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

        /// <summary>
        /// Compares Id, layer and transform strings, and compares mask and clip path by reference;
        /// children are not compared.
        /// </summary>
        public static bool HaveSameAttributes(SvgGroup group1, SvgGroup group2)
        {
            return group1.Id == group2.Id &&
                   group1.Mask == group2.Mask &&
                   group1.ClipPath == group2.ClipPath &&
                   group1.LayerIndex == group2.LayerIndex &&
                   group1.TransformsFormatted == group2.TransformsFormatted;
        }
    }
}
