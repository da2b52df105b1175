// Stand-in for the services of the host, Melnotro Designer: composition, measurement units, text layout, commands and progress.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Melnotro.Designer.PcbDrawing.Contracts
{
	public interface IComponentCompositionService
	{
		void SatisfyImportsOnce(object part);
	}

	// Fills [Import]s with the host's services and with itself.
	public class ComponentCompositionService : IComponentCompositionService
	{
		private readonly CompositionContainer container;

		public ComponentCompositionService()
		{
			container = new CompositionContainer(new TypeCatalog(typeof(MeasurementUnitsService), typeof(CommandsService), typeof(UiService)));
			var batch = new CompositionBatch();
			batch.AddExportedValue<IComponentCompositionService>(this);
			// Made on first use: its WPF types do not load where WPF is missing (Mono).
			var textCachingServiceMetadata = new Dictionary<string, object>
			{
				[CompositionConstants.ExportTypeIdentityMetadataName] = AttributedModelServices.GetTypeIdentity(typeof(ITextCachingService))
			};
			batch.AddExport(new Export(AttributedModelServices.GetContractName(typeof(ITextCachingService)), textCachingServiceMetadata, () => new TextCachingService()));
			container.Compose(batch);
		}

		public void SatisfyImportsOnce(object part)
		{
			container.SatisfyImportsOnce(part);
		}
	}

	public interface IMeasurementUnitsService
	{
		double PointsToMms(double points);

		double PointsToMils(double points);

		double MmsToPoints(double mms);
	}

	// 72 points to the inch.
	[Export(typeof(IMeasurementUnitsService))]
	public class MeasurementUnitsService : IMeasurementUnitsService
	{
		private const double PointsPerInch = 72;
		private const double MmsPerInch = 25.4;
		private const double MilsPerInch = 1000;

		public static double PointsToInches(double points)
		{
			return points / PointsPerInch;
		}

		public double PointsToMms(double points)
		{
			return PointsToInches(points) * MmsPerInch;
		}

		public double PointsToMils(double points)
		{
			return PointsToInches(points) * MilsPerInch;
		}

		public double MmsToPoints(double mms)
		{
			return mms / MmsPerInch * PointsPerInch;
		}
	}

	public interface ITextCachingService
	{
		IFormattedText GetFormattedText(string text, FontStyle font, Color color, HorizontalAlignment horizontalAlignment, double? maxTextWidth, double? maxTextHeight = null);
	}

	// Lays a text out at its line breaks, measuring each line with WPF.
	public class TextCachingService : ITextCachingService
	{
		private class FormattedTextLayout : IFormattedText
		{
			public double Height { get; set; }

			public double Baseline { get; set; }

			public IReadOnlyList<FormattedTextLineFragment> FormattedLines { get; set; }
		}

		public IFormattedText GetFormattedText(string text, FontStyle font, Color color, HorizontalAlignment horizontalAlignment, double? maxTextWidth, double? maxTextHeight = null)
		{
			var typeface = new Typeface(new FontFamily(font.FamilyName), font.IsItalic() ? FontStyles.Italic : FontStyles.Normal,
				font.IsBold() ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
			var lines = new List<FormattedTextLineFragment>();
			var layout = new FormattedTextLayout { FormattedLines = lines };
			int start = 0;
			foreach (string line in text.Split('\n'))
			{
				// A fragment holds its line break.
				int length = Math.Min(line.Length + 1, text.Length - start);
				var measured = new FormattedText(line.TrimEnd('\r'), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, font.Size, new SolidColorBrush(color), 1.0);
				if (lines.Count == 0)
				{
					layout.Baseline = measured.Baseline;
				}
				lines.Add(new FormattedTextLineFragment(start, length, new Size(measured.WidthIncludingTrailingWhitespace, measured.Height)));
				layout.Height += measured.Height;
				start += length;
			}
			return layout;
		}
	}

	public class AddOrRemoveDocumentItemCommand
	{
		public DrawingDocument Document { get; set; }

		public bool Add { get; set; }

		public DrawingDocumentItem Item { get; set; }

		public DrawingDocumentPage Page { get; set; }

		public void Execute()
		{
			Apply(Add);
		}

		public void Undo()
		{
			Apply(!Add);
		}

		private void Apply(bool add)
		{
			if (add)
			{
				Page.Items.Add(Item);
			}
			else
			{
				Page.Items.Remove(Item);
			}
		}
	}

	public interface ICommandsService
	{
		void BeginMultiCommandTransaction();

		void Execute(AddOrRemoveDocumentItemCommand command);

		void CommitMultiCommandTransaction(bool rollBack);
	}

	// Runs each command at once; a multi-command transaction that is rolled back undoes its commands.
	[Export(typeof(ICommandsService))]
	public class CommandsService : ICommandsService
	{
		private readonly List<AddOrRemoveDocumentItemCommand> transaction = new List<AddOrRemoveDocumentItemCommand>();

		public void BeginMultiCommandTransaction()
		{
			transaction.Clear();
		}

		public void Execute(AddOrRemoveDocumentItemCommand command)
		{
			command.Execute();
			transaction.Add(command);
		}

		public void CommitMultiCommandTransaction(bool rollBack)
		{
			if (rollBack)
			{
				transaction.Reverse();
				transaction.ForEach(command => command.Undo());
			}
			transaction.Clear();
		}
	}

	public class UiProgressData
	{
		public string Message { get; set; }

		public int Current { get; set; }

		public int Total { get; set; }
	}

	public interface IUiService
	{
		void ReportProgress(UiProgressData progressData, string message, int current, int total);
	}

	[Export(typeof(IUiService))]
	public class UiService : IUiService
	{
		public void ReportProgress(UiProgressData progressData, string message, int current, int total)
		{
			progressData.Message = message;
			progressData.Current = current;
			progressData.Total = total;
		}
	}

	// Shows and reads lengths in dialogs: millimetres, or mils where the text ends with "mil".
	public class DialogMeasurementUnitConversionsProvider
	{
		private const string MmSuffix = "mm";
		private const string MilSuffix = "mil";

		[Import]
		private IMeasurementUnitsService measurementUnitsService;

		public DialogMeasurementUnitConversionsProvider(IComponentCompositionService compositionService)
		{
			compositionService.SatisfyImportsOnce(this);
		}

		public string ToDialogString(double points)
		{
			return measurementUnitsService.PointsToMms(points).ToString("0.####", CultureInfo.InvariantCulture) + MmSuffix;
		}

		public bool TryParseLength(string text, out double points)
		{
			text = text.Trim();
			bool mils = text.EndsWith(MilSuffix, StringComparison.OrdinalIgnoreCase);
			string suffix = mils ? MilSuffix : text.EndsWith(MmSuffix, StringComparison.OrdinalIgnoreCase) ? MmSuffix : "";
			bool parsed = double.TryParse(text.Substring(0, text.Length - suffix.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out double length);
			points = mils ? length / measurementUnitsService.PointsToMils(1) : measurementUnitsService.MmsToPoints(length);
			return parsed;
		}
	}
}
