/*
 * Represents a single text element whose output is split across three SvgPrimitive overrides. The
 * start tag carries the location, horizontal alignment, font and space handling, followed by the
 * text as content and then the closing tag. All values are fixed at construction.
 */
#nullable enable

using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public class SvgText : SvgPrimitive
    {
        public string Text { get; }

        public System.Windows.Point Location { get; }

        public Contracts.HorizontalAlignment HorizontalAlignment { get; }

        public SvgFontStyle Font { get; }

        public SvgText(SvgDocument document, string text,
            System.Windows.Point location,
            Contracts.HorizontalAlignment horizontalAlignment,
            SvgFontStyle font, string? id = null)
            : base(document, id)
        {
            this.Text = text;
            this.Location = location;
            this.HorizontalAlignment = horizontalAlignment;
            this.Font = font;
        }

        protected override void WriteStart(SvgWriter writer)
        {
            // Attribute writers are chained on the element just opened. EnsureSpacesPreserved
            // receives the text itself, so the start tag can reflect the spaces it contains.
            writer.WriteStartText(Location)
                .WriteAttributeTextStyle(HorizontalAlignment)
                .WriteAttributeFont(Font)
                .EnsureSpacesPreserved(Text);
        }

        protected override void WriteContent(SvgWriter writer)
        {
            // The string becomes the element's content rather than an attribute.
            writer.WriteText(Text);
        }

        protected override void WriteEnd(SvgWriter writer)
        {
            // Closes the element opened in WriteStart.
            writer.CloseElement();
        }
    }
}
