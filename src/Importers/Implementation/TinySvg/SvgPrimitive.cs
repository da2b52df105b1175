/*
 * Base for drawable shapes. It adds line, cap and fill styles and writes them after the common
 * attributes; shapes have no child content.
 */
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;
using Melnotro.Designer.PcbDrawing.Contracts;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public abstract class SvgPrimitive : SvgElement
    {
        protected SvgPrimitive(SvgDocument document, string id = null)
            : base(document, id)
        {
            // A document is required, because a patterned fill registers itself with Document
            // while it is written.
            if (document == null)
            {
                throw new System.ArgumentNullException(nameof(document));
            }
        }

        public LineStyle LineStyle { get; set; }

        public SvgLineCapStyle? LineCapStyle { get; set; }

        public FillStyle FillStyle { get; set; }

        protected override void WriteAttributes(SvgWriter writer)
        {
            base.WriteAttributes(writer);
            WriteStyle(writer);
        }

        protected override void WriteContent(SvgWriter writer)
        {
            // Do nothing!
        }

        /// <summary>
        /// Line style and cap are written only when set. A solid fill becomes a fill colour, and
        /// any other pattern becomes a reference to a pattern id that the document collects and
        /// defines at its end. A missing fill writes an explicit none, since SVG fills shapes black
        /// by default.
        /// </summary>
        protected void WriteStyle(SvgWriter writer)
        {
            if (LineStyle != null)
            {
                writer.WriteAttributeLineStyle(LineStyle);
            }
            if (LineCapStyle != null)
            {
                writer.WriteAttributeLineCapStyle(LineCapStyle.Value);
            }
            
            if (FillStyle != null)
            {
                if (FillStyle.Pattern == FillPattern.Solid)
                {
                    writer.WriteAttributeFill(FillStyle.Color);
                }
                else
                {
                    string fillKey = Document.GetFillStyleKey(FillStyle);
                    writer.WriteAttributeFillStyle(fillKey);
                }
            }
            else
            {
                writer.WriteAttributeFillNone();
            }
        }
    }
}
