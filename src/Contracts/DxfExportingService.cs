/*
 * Builds a DXF drawing in an in-memory database through a wrapping drawing context, then writes it
 * to a file. GetExportContext must be called first, because SaveToFile and Dispose use the fields
 * it sets.
 */
using Melnotro.Designer.PcbDrawing.Importers.Implementation;
using System;
using System.ComponentModel.Composition;
using Teigha.DatabaseServices;
using Teigha.Runtime;

namespace Melnotro.Designer.PcbDrawing.Contracts
{
    public partial class DxfExportingService : IDisposable
    {
        private DxfDrawingContextWrapper export;
        private Services runtimeServices;
        private Database database;

        public DxfDrawingContextWrapper GetExportContext(IComponentCompositionService componentCompositionService, MeasurementSystem units)
        {
            runtimeServices = new Services();
            database = new Database();
            export = new DxfDrawingContextWrapper(database, componentCompositionService, units);
            return export;
        }

        public void SaveToFile(string filename)
        {
            database.DxfOut(filename, 16, false);
        }

        /// <summary>
        /// Releases objects in reverse order of creation, so the runtime services, which were
        /// created before the database, are released last.
        /// </summary>
        public void Dispose()
        {
            export.Dispose();
            database.Dispose();
            runtimeServices.Dispose();
        }
    }
}
