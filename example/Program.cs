/*
 * Runs the importers from the command line. It needs exactly two arguments, then builds a
 * millimetre document with one A4 page and a renderer over it, fills the page from the DXF, and
 * writes a DXF copy plus SVG and PNG output for both page export modes, printing each file name it
 * gets back.
 */
using System;
using System.IO;
using System.Windows;
using Melnotro.Designer.PcbDrawing.Contracts;
using Melnotro.Designer.PcbDrawing.Interfaces.UI;

namespace Melnotro.Designer.PcbDrawing.Importers.Example
{
	/// <summary>
	/// Does the host's part: imports a DXF file into a document of one A4 page in mm, then exports that document with each job.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// Sheet sizes and margins are in points of 1/72 inch, so 210 mm becomes 210 × 72 / 25.4 ≈
		/// 595.3 and the 10 mm margin about 28.3.
		/// </summary>
		private const double PointsPerMm = 72 / 25.4;

		[STAThread]
		private static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("Usage: Melnotro.Designer.PcbDrawing.Importers.Example <file.dxf> <output folder>");
				return 1;
			}
			// CreateDirectory does nothing when the folder already exists, so the same output
			// folder can be reused.
			Directory.CreateDirectory(args[1]);

			var composition = new ComponentCompositionService();
			var importers = new ImportersEntry(composition);

			var document = new DrawingDocument { MeasurementSystem = MeasurementSystem.MilliMeters };
			var page = new DrawingDocumentPage(document, 1);
			page.SheetProperties.Size = new Size(210 * PointsPerMm, 297 * PointsPerMm);
			page.SheetProperties.Margin = new Thickness(10 * PointsPerMm);
			document.Pages.Add(page);
			var renderer = new DrawingDocumentRenderer(document);

			importers.ImportFromDxf(args[0], document, silent: true);
			Console.WriteLine($"{page.Items.Count} items imported from {args[0]}");

			string output = Path.Combine(args[1], "drawing");
			importers.ExportToDxf(output + ".dxf", renderer);
			Console.WriteLine(output + ".dxf");
			foreach (PageExportMode mode in new[] { PageExportMode.AllPagesInSingleFile, PageExportMode.SinglePagePerFile })
			{
				// The mode in the name keeps the two passes from writing to the same file.
				importers.ExportToSvg($"{output}-{mode}.svg", renderer, mode, out PageExportResult[] svgFiles);
				Array.ForEach(svgFiles, result => Console.WriteLine(result.FileName));
				importers.ExportToBitmap($"{output}-{mode}.png", renderer, mode, new System.Drawing.Size(-1, -1), false, out string[] pngFiles);
				Array.ForEach(pngFiles, Console.WriteLine);
			}
			return 0;
		}
	}
}
