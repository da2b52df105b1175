/*
 * Exports the document a renderer draws to SVG, either as one file per page or as all pages
 * stacked on one canvas. Each export creates a fresh SvgDrawingContextWrapper sized to its target
 * and draws the page background into it first. The renderer then draws over that background, and
 * the result is saved. The out array lists each written file.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Melnotro.Designer.PcbDrawing.Contracts;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;
using Melnotro.Designer.PcbDrawing.Interfaces.UI;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation
{
    class SvgExportingService
    {
        readonly IComponentCompositionService  compositionService;

        public SvgExportingService(IComponentCompositionService compositionService)
        {
            this.compositionService = compositionService;
        }

        /// <summary>
        /// Any mode other than SinglePagePerFile, including unknown values, falls to the all-pages
        /// export with a single result for fileName.
        /// </summary>
        public void ExportSvg(IDrawingDocumentRenderer renderer, string fileName, PageExportMode pageMode, out PageExportResult[] outputFiles)
        {
            switch (pageMode)
            {
                case PageExportMode.SinglePagePerFile:
                    this.ExportSinglePagePerFile(renderer, fileName, out outputFiles);
                    break;
                case PageExportMode.AllPagesInSingleFile:
                default:
                    this.ExportAllPages(renderer, fileName);
                    outputFiles = new[] { new PageExportResult(fileName) };
                    break;
            }
        }

        private void ExportAllPages(IDrawingDocumentRenderer renderer, string fileName)
        {
            var pages = renderer.Document.Pages;
            // The canvas is as wide as the widest page and as tall as all pages together. Example:
            // pages of 210×297 and 297×210 give 297×507. With no pages, DefaultIfEmpty makes the
            // size 0×0.
            var maxWidth = pages.Select(page => page.SheetProperties.Size.Width).DefaultIfEmpty(0).Max();
            var totalHeight = pages.Select(page => page.SheetProperties.Size.Height).DefaultIfEmpty(0).Sum();
            var fullSize = new Size(maxWidth, totalHeight);

            var svgDrawingContext = this.CreateSvgContext(fullSize);
            // The background is drawn first so the rendered content sits on top of it.
            PcbDrawingSvgPageAppearance.Draw(svgDrawingContext, renderer.Document); // draw background
            renderer.RenderToWrapper(svgDrawingContext);
            SaveToFile(svgDrawingContext, fileName);
        }

        private void ExportSinglePagePerFile(IDrawingDocumentRenderer renderer, string fileName, out PageExportResult[] outputFiles)
        {
            var list = new List<PageExportResult>();
            foreach (var page in renderer.Document.Pages)
            {
                // Each page gets its own file name derived from fileName, and its result records
                // the page id as an invariant-culture string.
                var outputFile = ExportNaming.GetPageFileName(fileName, page);

                var svgDrawingContext = this.CreateSvgContext(page.SheetProperties.Size);
                PcbDrawingSvgPageAppearance.Draw(svgDrawingContext, page); // draw background
                renderer.RenderToWrapper(svgDrawingContext, page);
                SaveToFile(svgDrawingContext, outputFile);
                var result = new PageExportResult(outputFile, page.Id.ToString(CultureInfo.InvariantCulture));
                list.Add(result);
            }

            outputFiles = list.ToArray();
        }

        private SvgDrawingContextWrapper CreateSvgContext(Size size)
        {
            return new SvgDrawingContextWrapper(this.compositionService, size);
        }

        /// <summary>
        /// Every caller uses the default, so saved SVG is always optimized.
        /// </summary>
        private void SaveToFile(SvgDrawingContextWrapper drawingContext, string filename, bool optimizeSvg = true)
        {
            var svg = drawingContext.GetSvg(optimizeSvg);
            svg.SaveToFile(filename);
        }

    }
}
