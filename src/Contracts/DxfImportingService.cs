/*
 * Imports a DXF file into a drawing document as one grouped set of add commands. ImportFromFile
 * checks the file and loads it through a reader. It then takes settings from defaults or from a
 * dialog, translates the entities under a progress dialog, and adds each resulting item to the
 * first page. A failure or cancellation before the add step returns without touching the document;
 * silent only suppresses the message boxes.
 */
using Melnotro.Controls.Wpf;
using Melnotro.Designer.PcbDrawing;
using Melnotro.Designer.PcbDrawing.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using Teigha.Runtime;

namespace Melnotro.Designer.PcbDrawing.Contracts
{
	[Export(typeof(IDxfImportingService))]
	partial class DxfImportingService : IDxfImportingService, IDisposable
	{
		[Import] private ICommandsService commandsService;
		[Import] private IComponentCompositionService componentCompositionService;
		[Import] private IUiService uiService;
		[Import] private IMeasurementUnitsService measurementUnitsService;
		/// <summary>
		/// Created in the constructor and released only in Dispose, so the runtime services stay
		/// available across every import call.
		/// </summary>
		private readonly Services runtimeServices;

		public DxfImportingService()
		{
			runtimeServices = new Services();
		}

		public void Dispose()
		{
			runtimeServices.Dispose();
		}

		public void ImportFromFile(string dxfFileName, DrawingDocument document, bool silent)
		{
			// The reader is disposed when the method exits, including at each early return below.
			using var reader = new DxfReader();
			componentCompositionService.SatisfyImportsOnce(reader);

			if (!File.Exists(dxfFileName))
            {
				ShowError($"File '{dxfFileName}' does not exist.", silent);
				return;
			}

			// This runs after the existence test, since a missing file would also fail to open and
			// would then be reported as locked.
			if (FileIsLocked(dxfFileName))
            {
				ShowError($"File '{dxfFileName}' is locked.", silent);
				return;
			}

			if (!reader.ReadDocument(dxfFileName))
            {
				ShowError($"Unable to load '{dxfFileName}' - data is invalid.", silent);
				return;
			}

			// A cancelled settings dialog ends the import here without any message.
			if (!GetImportSettings(reader.GetDatabaseSettings(), silent, out DxfImportSettings importSettings))
			{
				return;
			}

			var progressData = new UiProgressData();
			IEnumerable<DrawingDocumentItem> nativeObjects = null;
			// The modal dialog runs the translation, and the loop below reads nativeObjects after
			// ShowDialog returns.
			new ProgressForm("Importing DXF Document", progressData, () =>
			{
				uiService.ReportProgress(progressData, "Opening DXF document...", 0, 0);
				nativeObjects = reader.ReadAndTranslateToNativeObjects(document, importSettings, progressData);
			}, componentCompositionService).ShowDialog();

			var page = document.Pages.FirstOrDefault();
			commandsService.BeginMultiCommandTransaction();
			// All adds share one multi-command transaction, and the finally block commits it even
			// if an Execute throws, so items added before the failure stay in the document.
			try
			{
				foreach (var item in nativeObjects)
				{
					var command = new AddOrRemoveDocumentItemCommand()
					{
						Document = item.Document,
						Add = true,
						Item = item,
						Page = page
					};

					commandsService.Execute(command);
				}
			}
			finally
			{
				commandsService.CommitMultiCommandTransaction(false);
			}
		}

		/// <summary>
		/// A silent import skips the dialog and uses the dialog's default millimetre line width.
		/// PointsPerUnit is set to the number of points in one millimetre, so DXF coordinates are
		/// read as millimetres.
		/// </summary>
		private bool GetImportSettings(DxfDatabaseSettings dxfDatabaseSettings, bool silent, out DxfImportSettings importSettings)
		{
			if (silent)
			{
				importSettings = new DxfImportSettings() {
					DefaultLineWidth = measurementUnitsService.MmsToPoints(AskDxfImportSettingsUI.DefaultLineWidthMms),
					FontFamily = AskDxfImportSettingsUI.DefaultFontFamily,
					PointsPerUnit = measurementUnitsService.MmsToPoints(1)
				};
				return true;
			}
			else
			{
				return AskImportSettings(dxfDatabaseSettings, out importSettings);
			}
		}

		private bool AskImportSettings(DxfDatabaseSettings dxfDatabaseSettings, out DxfImportSettings importSettings)
		{
			var settingsUI = new AskDxfImportSettingsUI(dxfDatabaseSettings, componentCompositionService, new DialogMeasurementUnitConversionsProvider(componentCompositionService));
			if (settingsUI.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				importSettings = settingsUI.DxfImportSettings;
				return true;
			}
			else
			{
				importSettings = null;
				return false;
			}
		}

		/// <summary>
		/// Opens the file for reading and closes it at once; any exception, not only a sharing
		/// violation, counts as locked.
		/// </summary>
		private bool FileIsLocked(string fileName)
		{
			try
			{
				using (FileStream stream = new FileStream(fileName, System.IO.FileMode.Open, FileAccess.Read))
				{
				}

				return false;
			}
			catch
			{
				return true;
			}
		}

		private void ShowError(string message, bool silent)
		{
			if (!silent)
			{
				Melnotro.Controls.Wpf.MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}
	}
}
