/*
 * Collects the settings for a DXF import in a WinForms dialog: the coordinate units, a default
 * line width and a font family. The units list is preset from the units the DXF header gives, and
 * the width box starts at 0.1 mm written as dialog length text. Pressing OK parses the width. If
 * the text is not a length, an error shows and the dialog stays open. Otherwise the dialog stores
 * a DxfImportSettings in points and closes with OK. Cancel closes without setting it, so the
 * property stays null.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Forms;
using Melnotro.Designer.PcbDrawing.Contracts;
using Teigha.DatabaseServices;

namespace Melnotro.Designer.PcbDrawing
{
	/// <summary>
	/// Asks how to import a DXF file: the units of its coordinates, the default line width and the font.
	/// </summary>
	public class AskDxfImportSettingsUI : Form
	{
		/// <summary>
		/// Millimetres. The constructor turns this into points and then into the dialog's length
		/// text.
		/// </summary>
		internal const double DefaultLineWidthMms = 0.1;
		internal const string DefaultFontFamily = "Txt";

		/// <summary>
		/// This field is null until the constructor calls SatisfyImportsOnce. The constructor and
		/// OnOkClick both need it.
		/// </summary>
		[Import]
		private IMeasurementUnitsService measurementUnitsService;

		private readonly DialogMeasurementUnitConversionsProvider conversionsProvider;
		private readonly ComboBox unitsComboBox = new ComboBox { Name = "unitsComboBox", DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly TextBox lineWidthTextBox = new TextBox { Name = "lineWidthTextBox" };
		private readonly TextBox fontFamilyTextBox = new TextBox { Name = "fontFamilyTextBox", Text = DefaultFontFamily };
		private readonly Label errorLabel = new Label { Name = "errorLabel", AutoSize = true, ForeColor = System.Drawing.Color.Red };

		public AskDxfImportSettingsUI(DxfDatabaseSettings databaseSettings, IComponentCompositionService compositionService, DialogMeasurementUnitConversionsProvider conversionsProvider)
		{
			compositionService.SatisfyImportsOnce(this);
			this.conversionsProvider = conversionsProvider;

			unitsComboBox.Items.AddRange(new object[] { DxfImportUnits.Millimeters, DxfImportUnits.Mils });
			// Only a header set to Mils preselects mils. Every other units value, including an
			// unset one, preselects millimetres.
			unitsComboBox.SelectedItem = databaseSettings.Units == UnitsValue.Mils ? DxfImportUnits.Mils : DxfImportUnits.Millimeters;
			lineWidthTextBox.Text = conversionsProvider.ToDialogString(measurementUnitsService.MmsToPoints(DefaultLineWidthMms));

			var okButton = new Button { Name = "okButton", Text = "OK" };
			okButton.Click += OnOkClick;
			// On a modal form, this DialogResult closes the dialog without running OnOkClick, and
			// CancelButton also binds it to Escape.
			var cancelButton = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel };

			var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
			layout.Controls.Add(new Label { Text = "Coordinate units:", AutoSize = true });
			layout.Controls.Add(unitsComboBox);
			layout.Controls.Add(new Label { Text = "Default line width:", AutoSize = true });
			layout.Controls.Add(lineWidthTextBox);
			layout.Controls.Add(new Label { Text = "Font family:", AutoSize = true });
			layout.Controls.Add(fontFamilyTextBox);
			layout.Controls.Add(okButton);
			layout.Controls.Add(cancelButton);
			layout.Controls.Add(errorLabel);
			// The error label spans both columns of the row below the two buttons.
			layout.SetColumnSpan(errorLabel, 2);
			Controls.Add(layout);

			Text = "DXF Import Settings";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// This stays null after Cancel, and after any OK click whose width text did not parse.
		/// </summary>
		public DxfImportSettings DxfImportSettings { get; private set; }

		private void OnOkClick(object sender, EventArgs e)
		{
			// TryParseLength turns the text back into points. On failure the method returns before
			// DialogResult is set, so the form stays open for another try.
			if (!conversionsProvider.TryParseLength(lineWidthTextBox.Text, out double lineWidth))
			{
				errorLabel.Text = $"The default line width '{lineWidthTextBox.Text}' is not a length.";
				return;
			}

			// PointsPerUnit scales file coordinates to points. At 72 points to the inch, mils give
			// 1 / (1000/72) = 0.072 points per unit, and millimetres give 72/25.4 ≈ 2.835.
			bool mils = (DxfImportUnits)unitsComboBox.SelectedItem == DxfImportUnits.Mils;
			DxfImportSettings = new DxfImportSettings
			{
				PointsPerUnit = mils ? 1 / measurementUnitsService.PointsToMils(1) : measurementUnitsService.MmsToPoints(1),
				DefaultLineWidth = lineWidth,
				FontFamily = fontFamilyTextBox.Text
			};
			// Setting DialogResult on a modal form closes it, and ShowDialog returns OK.
			DialogResult = DialogResult.OK;
		}
	}
}
