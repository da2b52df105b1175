/*
 * Holds the units of a DXF database, which is passed to the import settings dialog.
 */
using Teigha.DatabaseServices;

namespace Melnotro.Designer.PcbDrawing.Contracts
{
	public class DxfDatabaseSettings
	{
		public UnitsValue Units { get; set; }
	}
}
