/*
 * Holds the units of a DXF database, which is passed to this namespace's import settings dialog.
 */
using Teigha.DatabaseServices;

namespace Melnotro.Designer.PcbDrawing.Contracts.Teigha4
{
	public class DxfDatabaseSettings
	{
		public UnitsValue Units { get; set; }
	}
}
