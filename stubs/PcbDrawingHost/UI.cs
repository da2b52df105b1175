// Stand-in for the host's export interfaces, its document renderer and its WPF controls (Melnotro.Controls.Wpf).
using System;
using System.Windows;
using Melnotro.Designer.PcbDrawing.Contracts;

namespace Melnotro.Designer.PcbDrawing.Interfaces.UI
{
	public interface IDrawingDocumentRenderer
	{
		DrawingDocument Document { get; }

		void RenderToWrapper(DrawingContextWrapper wrapper);

		void RenderToWrapper(DrawingContextWrapper wrapper, DrawingDocumentPage page);
	}

	// Draws the items of one page at its origin, or of every page below the page before it.
	public class DrawingDocumentRenderer : IDrawingDocumentRenderer
	{
		public DrawingDocumentRenderer(DrawingDocument document)
		{
			Document = document;
		}

		public DrawingDocument Document { get; }

		public void RenderToWrapper(DrawingContextWrapper wrapper)
		{
			double top = 0;
			foreach (DrawingDocumentPage page in Document.Pages)
			{
				using (wrapper.PushTranslateTransform(new Point(0, top)))
				{
					RenderToWrapper(wrapper, page);
				}
				top += page.SheetProperties.Size.Height;
			}
		}

		public void RenderToWrapper(DrawingContextWrapper wrapper, DrawingDocumentPage page)
		{
			foreach (DrawingDocumentItem item in page.Items)
			{
				item.Draw(wrapper);
			}
		}
	}

	// Each mode of one file for all pages has two names, which older and newer code use.
	public enum PageExportMode
	{
		AllPagesInSingleFile,
		AllPagesInOneFile = AllPagesInSingleFile,
		SinglePagePerFile
	}

	public class PageExportResult
	{
		public PageExportResult(string fileName, string pageId = null)
		{
			FileName = fileName;
			PageId = pageId;
		}

		public string FileName { get; }

		public string PageId { get; }
	}
}

namespace Melnotro.Controls.Wpf
{
	public static class MessageBox
	{
		public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
		{
			return System.Windows.MessageBox.Show(text, caption, button, image);
		}
	}

	// The host's progress window; this stand-in runs the action at once, without a window.
	public class ProgressForm
	{
		private readonly Action action;

		public ProgressForm(string title, UiProgressData progressData, Action action, IComponentCompositionService compositionService)
		{
			this.action = action;
		}

		public bool? ShowDialog()
		{
			action();
			return true;
		}
	}
}
