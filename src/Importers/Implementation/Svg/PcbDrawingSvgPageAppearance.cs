/*
 * Draws page backgrounds: a black 0.5-thick frame around each sheet, an optional white fill, and
 * then the page grid from DocumentPageGrid. Single pages are drawn at (0, 0). A whole document
 * stacks its pages vertically, so each page starts where the previous sheet ends.
 */
using Melnotro.Designer.PcbDrawing.Contracts;
using System.Windows;
using System.Windows.Media;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
    public class PcbDrawingSvgPageAppearance
    {
        private static readonly LineStyle PageFrameLine = new LineStyle() {Color = Colors.Black, Thickness = 0.5};
        private static readonly FillStyle PageBackground = new FillStyle() {Color = Colors.White};

        public static void Draw(DrawingContextWrapper context, DrawingDocumentPage page, bool transparentBackground = false)
        {
            Draw(context, page, new System.Windows.Point(0, 0), transparentBackground);
        }

        public static void Draw(DrawingContextWrapper context, DrawingDocument document, bool transparentBackground = false)
        {
            System.Windows.Point pageOrigin = new System.Windows.Point(0, 0);
            foreach (var page in document.Pages)
            {
                Draw(context, page, pageOrigin, transparentBackground);
                // The origin moves down by each sheet's height. Pages of heights 100 and 150 are
                // placed at Y = 0 and Y = 100.
                pageOrigin.Y += page.SheetProperties.Size.Height;
            }
        }

        private static void Draw(DrawingContextWrapper context, DrawingDocumentPage page, System.Windows.Point origin, bool transparentBackground)
        {
            var pageBounds = new Rect(origin, page.SheetProperties.Size);
            // A null fill leaves the inside of the frame unpainted, so whatever lies beneath shows
            // through.
            var pageBackground = transparentBackground ? null : PageBackground;
            context.DrawRectangle(pageBounds, PageFrameLine, pageBackground);

            // The grid is drawn after the rectangle so its lines sit on top of the background
            // fill.
            DocumentPageGrid.Draw(context, page, pageBounds.TopLeft);
        }
    }
}
