using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DXP;
using Melnotro.Designer.PcbDrawing.Contracts;
using Teigha.DatabaseServices;
using Xunit;

namespace Melnotro.Designer.PcbDrawing.Importers.Tests
{
	public class DxfReaderTests : IDisposable
	{
		/// <summary>
		/// GetTempFileName creates an empty ".tmp" file. xUnit makes a new instance for each test
		/// and disposes it, so every test writes its own file and deletes it.
		/// </summary>
		private readonly string file = Path.GetTempFileName();

		public void Dispose()
		{
			File.Delete(file);
		}

		[Fact]
		public void ReadsADxfFileWithItsUnits()
		{
			// These are DXF group-code/value pairs. $INSUNITS 9 is mils in the DXF units table,
			// which is the value the Units assertion expects.
			File.WriteAllLines(file, new[]
			{
				"0", "SECTION", "2", "HEADER", "9", "$INSUNITS", "70", "9", "0", "ENDSEC",
				"0", "SECTION", "2", "ENTITIES",
				"0", "LINE", "8", "0", "62", "1", "10", "0.0", "20", "0.0", "30", "0.0", "11", "10.0", "21", "5.0", "31", "0.0",
				"0", "ENDSEC", "0", "EOF"
			});
			var reader = new Teigha4.DxfReader();
			// Only this test composes the reader. The refusal test uses an uncomposed DxfReader,
			// so refusing must not depend on imports.
			new ComponentCompositionService().SatisfyImportsOnce(reader);

			Assert.True(reader.ReadDocument(file));
			Assert.Equal(UnitsValue.Mils, reader.GetDatabaseSettings().Units);
		}

		[Fact]
		public void RefusesAFileThatIsNotDxf()
		{
			// Both tests use a ".tmp" file, so the refusal rests on the content and not on the
			// extension.
			File.WriteAllText(file, "<svg xmlns=\"http://www.w3.org/2000/svg\"/>");

			Assert.False(new DxfReader().ReadDocument(file));
		}
	}

	public class AskDxfImportSettingsUITests
	{
		private readonly ComponentCompositionService composition = new ComponentCompositionService();

		private Teigha4.AskDxfImportSettingsUI CreateDialog(UnitsValue fileUnits)
		{
			var databaseSettings = new Contracts.Teigha4.DxfDatabaseSettings { Units = fileUnits };
			return new Teigha4.AskDxfImportSettingsUI(databaseSettings, composition, new DialogMeasurementUnitConversionsProvider(composition));
		}

		/// <summary>
		/// Find with true also searches nested containers. Single throws if a control is renamed or
		/// duplicated, so such a change fails the test instead of passing silently.
		/// </summary>
		private static T Find<T>(Form dialog, string name) where T : Control
		{
			return (T)dialog.Controls.Find(name, true).Single();
		}

		[Fact]
		public void MilsAndAWidthGiveTheImportSettings()
		{
			using var dialog = CreateDialog(UnitsValue.Mils);
			object preselectedUnits = null;
			// ShowDialog blocks until the dialog closes, so the controls are driven from Shown.
			// Clicking OK is what ends the call.
			dialog.Shown += (sender, e) =>
			{
				preselectedUnits = Find<ComboBox>(dialog, "unitsComboBox").SelectedItem;
				// The width carries its own unit, independent of the file's mils.
				Find<TextBox>(dialog, "lineWidthTextBox").Text = "0.2mm";
				Find<TextBox>(dialog, "fontFamilyTextBox").Text = "Arial";
				Find<Button>(dialog, "okButton").PerformClick();
			};

			Assert.Equal(DialogResult.OK, dialog.ShowDialog());
			Assert.Equal(DxfImportUnits.Mils, preselectedUnits);
			// 1 mil is 1/1000 inch at 72 points per inch, giving 0.072 points per unit.
			Assert.Equal(72.0 / 1000, dialog.DxfImportSettings.PointsPerUnit, 9);
			// The width is stored in points whatever units are chosen: 0.2 mm × 72 / 25.4 ≈ 0.567.
			Assert.Equal(0.2 * 72 / 25.4, dialog.DxfImportSettings.DefaultLineWidth, 9);
			Assert.Equal("Arial", dialog.DxfImportSettings.FontFamily);
		}

		[Fact]
		public void AFileWithoutMilsStartsWithMillimetresAndTheSilentDefaults()
		{
			using var dialog = CreateDialog(UnitsValue.Undefined);
			dialog.Shown += (sender, e) => Find<Button>(dialog, "okButton").PerformClick();

			Assert.Equal(DialogResult.OK, dialog.ShowDialog());
			// Undefined units fall back to millimetres: 72 / 25.4 ≈ 2.835 points per unit.
			Assert.Equal(72 / 25.4, dialog.DxfImportSettings.PointsPerUnit, 9);
			// The default width is 0.1 mm ≈ 0.283 points, and the default font is "Txt".
			Assert.Equal(0.1 * 72 / 25.4, dialog.DxfImportSettings.DefaultLineWidth, 9);
			Assert.Equal("Txt", dialog.DxfImportSettings.FontFamily);
		}

		[Fact]
		public void AWidthThatIsNotALengthKeepsTheDialogOpenAndSaysWhy()
		{
			using var dialog = CreateDialog(UnitsValue.Millimeters);
			bool stayedOpen = false;
			string reason = null;
			dialog.Shown += (sender, e) =>
			{
				Find<TextBox>(dialog, "lineWidthTextBox").Text = "wide";
				Find<Button>(dialog, "okButton").PerformClick();
				// The state is read inside the handler because it is gone once the dialog closes.
				// A DialogResult of None after OK means validation blocked closing.
				stayedOpen = dialog.Visible && dialog.DialogResult == DialogResult.None;
				reason = Find<Label>(dialog, "errorLabel").Text;
				// Without Cancel, ShowDialog would never return and the test would hang.
				Find<Button>(dialog, "cancelButton").PerformClick();
			};

			Assert.Equal(DialogResult.Cancel, dialog.ShowDialog());
			Assert.True(stayedOpen);
			Assert.Contains("'wide' is not a length", reason);
		}
	}

	public class ImportersEntryTests
	{
		[Fact]
		public void RefusesToStartWhenTheTeighaNetEngineIsAskedForWithoutALicence()
		{
			// The options are global, so the flag is removed in finally to keep it out of other
			// tests.
			InternalOptions options = GlobalVars.Client.Internal_GetInternalOptions();
			options["PCB.UseTeighaNet"] = true;
			try
			{
				// The expected exception type is the one the runtime stub's odActivate throws.
				Assert.Throws<UnauthorizedAccessException>(() => new ImportersEntry(new ComponentCompositionService()));
			}
			finally
			{
				options.Remove("PCB.UseTeighaNet");
			}
		}
	}
}
