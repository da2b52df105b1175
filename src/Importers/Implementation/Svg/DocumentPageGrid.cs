/*
 * Draws a page's background grid into a drawing context as straight vertical and horizontal lines.
 * The grid covers the sheet area inside its margins, offset by the page origin. Draw goes through
 * RenderMacro, which builds a 1-unit pen in the document's GridColor and the grid rectangle from
 * GetGridArea. DrawGrid then lays lines at GridSize times GridMultiplier, starting one step in
 * from the left and top edges.
 */
using System.Windows;
using System.Windows.Media;
using Contracts = Melnotro.Designer.PcbDrawing.Contracts;
using Melnotro.Designer.PcbDrawing.Contracts;


namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
    internal static class DocumentPageGrid
    {
        /// <summary>
        /// Stroke width shared by every grid pen built here, in drawing units.
        /// </summary>
        private const double Thickness = 1d;

        private const double MicroDashLength = 4;

        public static void Draw(
            DrawingContextWrapper drawingContext,
            Contracts.DrawingDocumentPage page,
            System.Windows.Point pageOrigin)
        {
            RenderMacro(drawingContext, page, pageOrigin);
        }

        private static void RenderMacro(
            DrawingContextWrapper context,
            Contracts.DrawingDocumentPage page,
            System.Windows.Point pageOrigin)
        {
            var macroPen = new Contracts.LineStyle()
            {
                Color = page.Document.DocumentOptions.GridColor,
                Thickness = Thickness
            };
            // The pen carries no dash pattern, so macro lines are solid.
            var rect = GetGridArea(page, pageOrigin);
            DrawGrid(context, page, rect, macroPen, true);
        }

        private static void RenderMicro(
            DrawingContextWrapper context,
            Contracts.DrawingDocumentPage page,
            System.Windows.Point pageOrigin,
            double dash)
        {
            var options = page.Document.DocumentOptions;

            if (options.GridSize / dash < 5)
            {
                dash /= 2;
            }

            var microPen = new Contracts.LineStyle()
            {
                DashPattern = new double[] { dash, dash },
                Color = options.GridColor,
                Thickness = Thickness
            };
            var rect = GetGridArea(page, pageOrigin);
            DrawGrid(context, page, rect, microPen, false);
        }

        /// <summary>
        /// Turns sheet size and margins into an absolute rectangle. For example, a 200 x 100 sheet
        /// with 10 margins on all sides at origin (0, 100) gives (10, 110, 180, 80).
        /// </summary>
        private static Rect GetGridArea(Contracts.DrawingDocumentPage page, System.Windows.Point origin)
        {
            var margin = page.SheetProperties.Margin;
            // If the margins add up to more than the sheet, width or height goes negative and the
            // Rect constructor throws an ArgumentException.
            Rect rect = new Rect(
                margin.Left + origin.X,
                margin.Top + origin.Y,
                page.SheetProperties.Size.Width - margin.Right - margin.Left,
                page.SheetProperties.Size.Height - margin.Bottom - margin.Top);
            return rect;
        }

        private static void DrawGrid(
            DrawingContextWrapper context,
            Contracts.DrawingDocumentPage page,
            Rect rect,
            Contracts.LineStyle pen,
            bool macro)
        {
            var options = page.Document.DocumentOptions;
            // GridSize must be positive, or the loops below never advance past the rectangle edge.
            double gridSize = options.GridSize;

            if (macro)
            {
                // Macro lines are spaced by the multiplier. A GridSize of 10 with a multiplier of
                // 5 puts a line every 50 units.
                gridSize *= options.GridMultiplier;
            }

            // Starting one step in puts no line on the left or top border of the grid area. For
            // example, Left 10, Right 190 and step 50 give lines at x = 60, 110 and 160; 210 fails
            // the loop test.
            double x = rect.Left + gridSize;
            double y = rect.Top + gridSize;

            // Line ends are pulled 0.3 inside the rectangle, so the round-capped lines stop short
            // of its edges.
            double top = rect.Top + 0.3;
            double bottom = rect.Bottom - 0.3;
            double left = rect.Left + 0.3;
            double right = rect.Right - 0.3;

            // The strict comparison also keeps a line off the right border when the width is an
            // exact multiple of the step.
            while (x < rect.Right)
            {
                context.DrawLine(new Point(x, top), new Point(x, bottom), pen, PenLineCap.Round, PenLineCap.Round);
                x += gridSize;
            }

            while (y < rect.Bottom)
            {
                context.DrawLine(new Point(left, y), new Point(right, y), pen, PenLineCap.Round, PenLineCap.Round);
                y += gridSize;
            }
        }
    }
}
