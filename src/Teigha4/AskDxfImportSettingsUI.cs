/*
 * Offers the base settings dialog to callers that use the Teigha4 contract types. The constructor
 * copies the header units into the base settings type. Reading the result copies its three fields
 * back out.
 */
using Melnotro.Designer.PcbDrawing.Contracts.Teigha4;

namespace Melnotro.Designer.PcbDrawing.Teigha4
{
	/// <summary>
	/// The DXF import settings dialog with the Teigha4 settings types.
	/// </summary>
	public class AskDxfImportSettingsUI : PcbDrawing.AskDxfImportSettingsUI
	{
		public AskDxfImportSettingsUI(DxfDatabaseSettings databaseSettings, Contracts.IComponentCompositionService compositionService, Contracts.DialogMeasurementUnitConversionsProvider conversionsProvider)
			: base(new Contracts.DxfDatabaseSettings { Units = databaseSettings.Units }, compositionService, conversionsProvider)
		{
		}

		/// <summary>
		/// Each read builds a new object from the base result, so read it only after the dialog has
		/// closed with OK, when that result is set.
		/// </summary>
		public new DxfImportSettings DxfImportSettings => new DxfImportSettings
		{
			DefaultLineWidth = base.DxfImportSettings.DefaultLineWidth,
			PointsPerUnit = base.DxfImportSettings.PointsPerUnit,
			FontFamily = base.DxfImportSettings.FontFamily
		};
	}
}
