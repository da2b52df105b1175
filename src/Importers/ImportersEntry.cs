/*
 * Exposes DXF import and export plus SVG and bitmap export for a drawing document. The DXF calls
 * pick between two Teigha-based implementations according to an internal option, which is read
 * once and cached per instance; the Teigha.NET path is activated in the constructor when chosen.
 * DXF export renders the document into the chosen context wrapper, commits its transaction, then
 * saves. SVG and bitmap export hand off to their own services.
 */
using Melnotro.Designer.PcbDrawing.Contracts;
using Melnotro.Designer.PcbDrawing.Interfaces.UI;
using Melnotro.Designer.PcbDrawing.Importers.Implementation;
using DxfDrawingContextWrapper = Melnotro.Designer.PcbDrawing.Importers.Implementation.DxfDrawingContextWrapper;
using DXP;

namespace Melnotro.Designer.PcbDrawing.Importers
{
    public class ImportersEntry
    {
        private readonly IComponentCompositionService componentCompositionService;
        /// <summary>
        /// Null until the option is first read by GetUseTeighaNet.
        /// </summary>
        private bool? useTeighaNet;

        public ImportersEntry(IComponentCompositionService componentCompositionService)
        {
            this.componentCompositionService = componentCompositionService;
            componentCompositionService.SatisfyImportsOnce(this);

            // Activation runs once, in the constructor, and only when the Teigha.NET path is
            // selected.
            if (GetUseTeighaNet())
            {
                Teigha.Runtime.Services.odActivate("YOUR_TEIGHA_USER_INFO", "YOUR_TEIGHA_ACTIVATION_KEY");
            }
        }

        public void ImportFromDxf(string fileName, DrawingDocument document, bool silent=false)
        {
            if (GetUseTeighaNet())
            {
                // Composition imports are satisfied before ImportFromFile, which needs them.
                using (var importService = new DxfImportingService())
                {
                    componentCompositionService.SatisfyImportsOnce(importService);
                    importService.ImportFromFile(fileName, document, silent);
                }
            }
            else
            {
                using (var importService = new Contracts.Teigha4.DxfImportingService())
                {
                    componentCompositionService.SatisfyImportsOnce(importService);
                    importService.ImportFromFile(fileName, document, silent);
                }
            }
        }

        /// <summary>
        /// The order is render, commit, save: the wrapper's transaction is committed before the
        /// file is written and before the service is disposed.
        /// </summary>
        public void ExportToDxf(string filename, IDrawingDocumentRenderer renderer)
        {
            if (GetUseTeighaNet())
            {
                using (var exportService = new DxfExportingService())
                {
                    DxfDrawingContextWrapper wrapper = exportService.GetExportContext(componentCompositionService, renderer.Document.MeasurementSystem);
                    renderer.RenderToWrapper(wrapper);
                    wrapper.Commit();
                    exportService.SaveToFile(filename);
                }
            }
            else
            {
                using (var exportService = new Contracts.Teigha4.DxfExportingService())
                {
                    // The Teigha4 wrapper type is spelled out in full because the using alias
                    // names the other implementation.
                    Implementation.Teigha4.DxfDrawingContextWrapper wrapper = exportService.GetExportContext(componentCompositionService, renderer.Document.MeasurementSystem);
                    renderer.RenderToWrapper(wrapper);
                    wrapper.Commit();
                    exportService.SaveToFile(filename);
                }
            }
        }

        public void ExportToSvg(string filename, IDrawingDocumentRenderer renderer, PageExportMode pageMode, out PageExportResult[] outputFiles)
        {
            SvgExportingService service = new SvgExportingService(componentCompositionService);
            service.ExportSvg(renderer, filename, pageMode, out outputFiles);
        }

        /// <summary>
        /// A negative width or height in maxSize means that dimension follows the drawing's own
        /// size.
        /// </summary>
        public void ExportToBitmap(string filename, IDrawingDocumentRenderer renderer, PageExportMode pageMode, System.Drawing.Size maxSize, bool transparentBackground, out string[] outputFiles)
        {
            BitmapExportingService exportingService = new BitmapExportingService(componentCompositionService);
            exportingService.ExportBitmap(renderer, filename, pageMode, maxSize, transparentBackground, out outputFiles);
        }

        /// <summary>
        /// When the options object is missing or lacks the key, the result is false. The value is
        /// cached, so later changes to the option are not seen by this instance.
        /// </summary>
        private bool GetUseTeighaNet()
        {
            if (useTeighaNet == null)
            {
                IInternalOptions Options = GlobalVars.Client.Internal_GetInternalOptions() as IInternalOptions;
                if (Options != null && Options.OptionExists("PCB.UseTeighaNet"))
                {
                    useTeighaNet = Options.ReadBoolean("PCB.UseTeighaNet");
                }
                else
                {
                    useTeighaNet = false;
                }
            }
            return useTeighaNet.Value;
        }

    }
}
