/*
 * Renders the pages of a drawing document into WPF visuals and saves them as PNG files, either as
 * one tall image or as one file per page. For each page the page appearance is drawn first and the
 * renderer's content second, through a bitmap drawing-context wrapper built from the composition
 * service. SaveToBitmap then scales the visual to fit the requested pixel size and encodes it.
 * ExportBitmap picks the mode and reports the written file names through its out array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Melnotro.Designer.PcbDrawing.Contracts;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;
using Melnotro.Designer.PcbDrawing.Interfaces.UI;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation
{
	public class BitmapExportingService
	{
		/// <summary>
		/// At 96 DPI one WPF device-independent unit maps to one pixel, so the scaled drawing size
		/// equals the bitmap size in pixels.
		/// </summary>
		private const double BitmapDpi = 96;
		/// <summary>
		/// Premultiplied BGRA keeps an alpha channel, which a transparent background needs.
		/// </summary>
		private static readonly PixelFormat BitmapPixelFormat = PixelFormats.Pbgra32;

		private readonly IComponentCompositionService compositionService;

		public BitmapExportingService(IComponentCompositionService compositionService)
        {
            this.compositionService = compositionService;
		}

		public void ExportBitmap(
			IDrawingDocumentRenderer renderer, string fileName, PageExportMode pageMode, System.Drawing.Size size, bool transparentBackground, out string[] outputFiles)
		{
			// Any mode other than SinglePagePerFile, including unknown values, falls back to the
			// single combined image.
			switch (pageMode)
			{
				case PageExportMode.AllPagesInOneFile:
					ExportAllPages(renderer, fileName, size, transparentBackground);
					outputFiles = new [] { fileName };
					break;

				case PageExportMode.SinglePagePerFile:
					ExportSinglePagePerFile(renderer, fileName, size, transparentBackground, out outputFiles);
					break;

				default:
					ExportAllPages(renderer, fileName, size, transparentBackground);
					outputFiles = new [] { fileName };
					break;
			}
		}
		
		/// <summary>
		/// Stacks all pages vertically in one visual: width is the widest page and height is the
		/// sum of page heights. For pages of 800x600 and 1000x500 the second page is drawn at y=600
		/// and the total size is 1000x1100.
		/// </summary>
		private void ExportAllPages(IDrawingDocumentRenderer renderer, string fileName, System.Drawing.Size size, bool transparentBackground = false)
		{
			var drawingVisual = new DrawingVisual();
			double width = 0;
			double height = 0;

			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
			{
				var wrapper = BitmapDrawingContextWrapper.Create(drawingContext, compositionService);

			    foreach (DrawingDocumentPage page in renderer.Document.Pages)
			    {
			        // The offset is the height accumulated so far, so it must be pushed before
			        // this page's height is added below.
			        using (wrapper.PushTranslateTransform(new Point(0, height)))
			        {
                       // The appearance is drawn before the renderer's content so the content
                       // lands on top of it.
                       PcbDrawingSvgPageAppearance.Draw(wrapper, page, transparentBackground);
                        renderer.RenderToWrapper(wrapper, page);
			        }

			        width = Math.Max(width, page.SheetProperties.Size.Width);
			        height += page.SheetProperties.Size.Height;
			    }
			}

			var totalSize = new Size(width, height);
			SaveToBitmap(drawingVisual, fileName, totalSize, size);
		}

		/// <summary>
		/// Draws each page into its own visual and saves it under a page-suffixed name, collecting
		/// the names in page order.
		/// </summary>
		private void ExportSinglePagePerFile(IDrawingDocumentRenderer renderer, string fileName, System.Drawing.Size size, bool transparentBackground, out string[] outputFiles)
		{
			var outputFilesList = new List<string>();

			foreach (DrawingDocumentPage page in renderer.Document.Pages)
			{
				string pageFileName = ExportNaming.GetPageFileName(fileName, page);
				var drawingVisual = new DrawingVisual();

				using (DrawingContext drawingContext = drawingVisual.RenderOpen())
				{
					var wrapper = BitmapDrawingContextWrapper.Create(drawingContext, compositionService);
					PcbDrawingSvgPageAppearance.Draw(wrapper, page, transparentBackground);
					renderer.RenderToWrapper(wrapper, page);
				}
			    SaveToBitmap(drawingVisual, pageFileName, page.SheetProperties.Size, size);
				outputFilesList.Add(pageFileName);
			}

			outputFiles = outputFilesList.ToArray();
		}

		/// <summary>
		/// A negative target width or height is replaced by the drawing's own size in that
		/// direction; the drawing is then scaled uniformly by the smaller ratio. For a 1000x1100
		/// drawing and a 500x-1 target, the height becomes 1100, scale = min(0.5, 1.0) = 0.5, and
		/// the bitmap is 500x550.
		/// </summary>
		private void SaveToBitmap(DrawingVisual visual, string filename, Size drawingSize, System.Drawing.Size targetSize)
		{
           if (drawingSize.Width <= 0 || drawingSize.Height <= 0)
            {
                throw new ArgumentException("Drawing size must be a positive value.");
            }

            if (targetSize.Width < 0)
            {
                targetSize.Width = (int)drawingSize.Width;
            }           

            if (targetSize.Height < 0)
            {
                targetSize.Height = (int)drawingSize.Height;
            }
            
            //calculate scale while preserving aspect ratio
            double scale = Math.Min(targetSize.Width / drawingSize.Width, targetSize.Height / drawingSize.Height);
            // Rounding up keeps a fractional edge row or column of the scaled drawing inside the
            // bitmap.
            int w = (int)Math.Ceiling(drawingSize.Width * scale);
            int h = (int)Math.Ceiling(drawingSize.Height * scale);

            // Draw visual to bitmap
            RenderTargetBitmap bitmap = new RenderTargetBitmap(w, h, BitmapDpi, BitmapDpi, BitmapPixelFormat);
            // The scale is set on the visual itself, so the passed visual keeps this transform
            // after the call.
            visual.Transform = new ScaleTransform(scale, scale);

            // The Render function apparently assumes the visual already has sensible translation, so no translation is needed here.
            bitmap.Render(visual);
			// The output is always PNG-encoded, whatever extension the file name has.
			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			// File.Create overwrites any existing file with this name.
			using (Stream stream = File.Create(filename))
			{
				encoder.Save(stream);
			}
		}
	}
}
