/*
 * Image element that passes its rectangle and bitmap to the writer in WriteStart and has no child
 * content. It derives from SvgElement rather than SvgPrimitive, so it carries no line or fill
 * style.
 */
using System.Drawing;
using System.Windows;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public class SvgImage : SvgElement
    {
        private readonly Rect rect;
        private readonly Bitmap bitmap;

        public SvgImage(SvgDocument document, Rect rect, Bitmap bitmap, string id = null)
            : base(document, id)
        {
            this.rect = rect;
            this.bitmap = bitmap;
        }

        protected override void WriteStart(SvgWriter writer)
        {
            writer.WriteStartImage(rect, bitmap);
        }

        protected override void WriteContent(SvgWriter writer)
        {
            // Do nothing...
        }

        protected override void WriteEnd(SvgWriter writer)
        {
            writer.CloseElement();
        }
    }
}
