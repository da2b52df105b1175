/*
 * Offers the base DXF reader to callers that use the Teigha4 settings types. It copies their
 * fields into and out of the base types, and the base class still does the reading and
 * translating.
 */
using System.Collections.Generic;
using Melnotro.Designer.PcbDrawing.Contracts.Teigha4;

namespace Melnotro.Designer.PcbDrawing.Teigha4
{
	/// <summary>
	/// The DXF reader with the Teigha4 settings types.
	/// </summary>
	public class DxfReader : PcbDrawing.DxfReader
	{
		public new DxfDatabaseSettings GetDatabaseSettings()
		{
			return new DxfDatabaseSettings { Units = base.GetDatabaseSettings().Units };
		}

		public IEnumerable<Contracts.DrawingDocumentItem> ReadAndTranslateToNativeObjects(Contracts.DrawingDocument document, DxfImportSettings importSettings, Contracts.UiProgressData progressData)
		{
			var settings = new Contracts.DxfImportSettings
			{
				DefaultLineWidth = importSettings.DefaultLineWidth,
				PointsPerUnit = importSettings.PointsPerUnit,
				FontFamily = importSettings.FontFamily
			};
			// Because settings has the base contract type, this call binds to the base class's
			// overload and does not call itself.
			return ReadAndTranslateToNativeObjects(document, settings, progressData);
		}
	}
}
