/*
 * A clip-path container whose children are written between the writer's clip-path start and close
 * calls; other elements reference it by its Id.
 */
using System;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public class SvgClipPath : SvgContainer
    {
        /// <summary>
        /// A non-blank id is required, because elements point to the clip path only through its Id.
        /// </summary>
        public SvgClipPath(SvgDocument document, string id)
            : base(document, id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Svg Clip-path element Id cannot be empty.", nameof(id));
            }
        }

        protected override void WriteStart(SvgWriter writer)
        {
            writer.WriteStartClipPath();
        }

        protected override void WriteEnd(SvgWriter writer)
        {
            // End of the svg Clip-path element
            writer.CloseElement();
        }
    }
}
