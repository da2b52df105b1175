/*
 * Mask container whose children are written inside the mask element; other elements point to it
 * through their Mask property, by its Id.
 */
using System;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public class SvgMask : SvgContainer
    {
        /// <summary>
        /// The id must be non-blank, because the mask reference is written from it.
        /// </summary>
        public SvgMask(SvgDocument document, string id)
            : base(document, id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Svg Mask element Id cannot be empty.", nameof(id));
            }
        }

        protected override void WriteStart(SvgWriter writer)
        {
            writer.WriteStartMask();
        }

        protected override void WriteEnd(SvgWriter writer)
        {
            // End of the svg Mask element
            writer.CloseElement();
        }
    }
}
