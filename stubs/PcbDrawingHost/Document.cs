// Stand-in for the document model of the host, Melnotro Designer: pages that hold the items drawn on them.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Melnotro.Designer.PcbDrawing.Contracts
{
	// Each system has two names, which older and newer code use.
	public enum MeasurementSystem
	{
		MilliMeters,
		Mils,
		Inches,
		Metric = MilliMeters,
		Imperial = Mils,
		DesignUnit = Inches
	}

	public class DrawingDocument
	{
		public List<DrawingDocumentPage> Pages { get; } = new List<DrawingDocumentPage>();

		public MeasurementSystem MeasurementSystem { get; set; }

		public DocumentOptions DocumentOptions { get; } = new DocumentOptions();
	}

	public class DocumentOptions
	{
		public Color GridColor { get; set; } = Colors.LightGray;

		// Points: 1 mm, with a line every 10 mm.
		public double GridSize { get; set; } = 72 / 25.4;

		public double GridMultiplier { get; set; } = 10;
	}

	public class DrawingDocumentPage
	{
		public DrawingDocumentPage(DrawingDocument document, int id)
		{
			Document = document;
			Id = id;
		}

		public DrawingDocument Document { get; }

		public int Id { get; }

		public int HumanlyIndex => Document.Pages.IndexOf(this) + 1;

		public SheetProperties SheetProperties { get; } = new SheetProperties();

		public List<DrawingDocumentItem> Items { get; } = new List<DrawingDocumentItem>();
	}

	// In points.
	public class SheetProperties
	{
		public Size Size { get; set; }

		public Thickness Margin { get; set; }
	}

	public abstract class DrawingDocumentItem
	{
		protected DrawingDocumentItem(DrawingDocument document)
		{
			Document = document;
		}

		public DrawingDocument Document { get; }

		public abstract void Draw(DrawingContextWrapper context);
	}
}
