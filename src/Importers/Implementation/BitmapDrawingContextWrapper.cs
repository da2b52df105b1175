/*
 * Implements the host drawing context over a WPF DrawingContext, for rendering an export to a
 * picture. Each draw call turns the line and fill styles into a WPF pen and brush and draws at
 * once. Paths go through BitmapStreamGeometryWrapper, which builds a StreamGeometry and draws it
 * on the same DrawingContext. Transforms and clips are pushed onto that context, and each pop
 * removes the latest push of either kind, so pushes and pops must nest. Instances come only from
 * Create, which fills the text layout service that DrawText needs.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Melnotro.Designer.PcbDrawing.Contracts;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;
using FontStyle = Melnotro.Designer.PcbDrawing.Contracts.FontStyle;
using HorizontalAlignment = Melnotro.Designer.PcbDrawing.Contracts.HorizontalAlignment;
using VerticalAlignment = Melnotro.Designer.PcbDrawing.Contracts.VerticalAlignment;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation
{
	/// <summary>
	/// Draws on a WPF DrawingContext, for the export to a picture. Angles and text baselines are read as SvgDrawingContextWrapper reads them.
	/// </summary>
	public class BitmapDrawingContextWrapper : DrawingContextWrapper
	{
		/// <summary>
		/// This context is shared with every geometry the wrapper creates, so those geometries are
		/// drawn under the transforms and clips pushed here.
		/// </summary>
		private readonly DrawingContext drawingContext;

		[Import]
		private ITextCachingService textCachingService;

		/// <summary>
		/// The constructor is private so that every instance passes through Create, which fills
		/// textCachingService.
		/// </summary>
		private BitmapDrawingContextWrapper(DrawingContext drawingContext)
		{
			this.drawingContext = drawingContext;
		}

		public static BitmapDrawingContextWrapper Create(DrawingContext drawingContext, IComponentCompositionService compositionService)
		{
			var wrapper = new BitmapDrawingContextWrapper(drawingContext);
			compositionService.SatisfyImportsOnce(wrapper);
			return wrapper;
		}

		public override bool IsScreen => false;
		public override bool IsExport => true;
		public override bool IsPdf => false;
		public override bool IsSnap => false;
		public override bool SupportsClipping => true;
		public override bool IsWpf => false;

		/// <summary>
		/// A null style gives a null pen, which WPF draws as no outline. WPF measures DashStyle
		/// lengths in multiples of the pen thickness, so a pattern given in line widths passes
		/// unchanged. A null or empty pattern leaves the line solid.
		/// </summary>
		internal static Pen GetPen(LineStyle lineStyle, PenLineCap startLineCap = PenLineCap.Round, PenLineCap endLineCap = PenLineCap.Round)
		{
			if (lineStyle == null)
			{
				return null;
			}

			var pen = new Pen(new SolidColorBrush(lineStyle.Color), lineStyle.Thickness)
			{
				StartLineCap = startLineCap,
				EndLineCap = endLineCap
			};
			if (lineStyle.DashPattern != null && lineStyle.DashPattern.Length > 0)
			{
				pen.DashStyle = new DashStyle(lineStyle.DashPattern, 0);
			}
			return pen;
		}

		/// <summary>
		/// A null fill gives a null brush, so the shape is left unfilled.
		/// </summary>
		internal static Brush GetBrush(FillStyle fillStyle)
		{
			return fillStyle == null ? null : new SolidColorBrush(fillStyle.Color);
		}

		public override StreamGeometryWrapper CreateStreamGeometry() => new BitmapStreamGeometryWrapper(drawingContext);

		/// <summary>
		/// The radius is half the rect's width, so the rect is taken as a square. Angles are in
		/// degrees, and a positive sweep turns clockwise. A start of 0 with a sweep of 270 gives a
		/// clockwise large arc. The figure is filled but left open, so a fill covers the area
		/// between the arc and its chord.
		/// </summary>
		public override void DrawArc(Rect rect, double startAngle, double sweepAngle, LineStyle lineStyle, FillStyle fillStyle)
		{
			var center = new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
			double radius = rect.Width / 2;

			var geometry = new BitmapStreamGeometryWrapper(drawingContext);
			geometry.BeginFigure(SvgDrawingContextWrapper.PolarToCartesian(center, radius, startAngle), true, false);
			geometry.ArcTo(SvgDrawingContextWrapper.PolarToCartesian(center, radius, startAngle + sweepAngle), radius, System.Math.Abs(sweepAngle) > 180, sweepAngle > 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true);
			geometry.Draw(lineStyle, fillStyle);
		}

		/// <summary>
		/// The GDI+ bitmap is copied through PNG into memory. The position is rewound so the
		/// decoder reads from the start. OnLoad makes the frame read all the data before the stream
		/// is disposed.
		/// </summary>
		public override void DrawBitmap(Rect rect, System.Drawing.Bitmap bitmap)
		{
			using (var stream = new MemoryStream())
			{
				bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				stream.Position = 0;
				drawingContext.DrawImage(BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad), rect);
			}
		}

		/// <summary>
		/// A null style draws nothing here, while the other shapes still draw their fill with a
		/// null pen.
		/// </summary>
		public override void DrawLine(Point p1, Point p2, LineStyle lineStyle, PenLineCap startLineCap = PenLineCap.Round, PenLineCap endLineCap = PenLineCap.Round)
		{
			if (lineStyle != null)
			{
				drawingContext.DrawLine(GetPen(lineStyle, startLineCap, endLineCap), p1, p2);
			}
		}

		public override void DrawRectangle(Rect rect, LineStyle lineStyle, FillStyle fillStyle)
		{
			drawingContext.DrawRectangle(GetBrush(fillStyle), GetPen(lineStyle), rect);
		}

		public override void DrawRoundedRectangle(Rect rect, Size radius, LineStyle lineStyle, FillStyle fillStyle)
		{
			drawingContext.DrawRoundedRectangle(GetBrush(fillStyle), GetPen(lineStyle), rect, radius.Width, radius.Height);
		}

		/// <summary>
		/// The cached layout supplies the line breaks, the line heights and the first baseline.
		/// Each line is then rebuilt as a WPF FormattedText with its decorations and drawn
		/// separately.
		/// </summary>
		public override void DrawText(string text, Point location, FontStyle font, Color color, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Top, double? maxTextWidth = null, double? maxTextHeight = null)
		{
			IFormattedText formattedText = textCachingService.GetFormattedText(text, font, color, horizontalAlignment, maxTextWidth, maxTextHeight);
			var typeface = new Typeface(new FontFamily(font.FamilyName), font.IsItalic() ? FontStyles.Italic : FontStyles.Normal,
				font.IsBold() ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
			TextAlignment alignment = horizontalAlignment switch
			{
				HorizontalAlignment.Center => TextAlignment.Center,
				HorizontalAlignment.Right => TextAlignment.Right,
				_ => TextAlignment.Left
			};
			// The x position moves to the middle or the right end of a box maxTextWidth wide. X =
			// 10 with a width of 100, centred, gives 60. With no width, X is not moved.
			double alignedX = location.X + alignment switch
			{
				TextAlignment.Center => (maxTextWidth ?? 0) / 2,
				TextAlignment.Right => maxTextWidth ?? 0,
				_ => 0
			};

			// Aligned to the bottom, the lines go upwards from the last one.
			bool fromBottom = verticalAlignment == VerticalAlignment.Bottom;
			// With Y = 100, a baseline of 12 and three lines of 15 each, Top starts at 67 and goes
			// down to 82 and 97. Bottom starts with the last line at 112 - 15 = 97 and goes up to
			// 82 and 67. So when Height is the sum of the line heights, both put every line in the
			// same place.
			double firstBaseline = location.Y + formattedText.Baseline - (fromBottom ? 0 : formattedText.Height);
			IEnumerable<FormattedTextLineFragment> lines = fromBottom ? formattedText.FormattedLines.Reverse() : formattedText.FormattedLines;
			double offset = 0;
			foreach (FormattedTextLineFragment line in lines)
			{
				// Lines stop at the first one that would pass maxTextHeight. From the top this
				// keeps the first lines, and from the bottom it keeps the last ones.
				if (maxTextHeight != null && offset + line.Size.Height > maxTextHeight)
				{
					break;
				}

				// The fragment's index and length cut the line out of the text. The trim drops the
				// line break that the fragment keeps. The font size is used as given, at 1 pixel
				// per dip.
				var lineText = new FormattedText(text.Substring(line.TextStartIndex, line.TextLength).TrimEnd('\r', '\n'), CultureInfo.CurrentCulture,
					FlowDirection.LeftToRight, typeface, font.Size, new SolidColorBrush(color), 1.0)
				{
					TextAlignment = alignment
				};
				// Bold and italic are set in the typeface. Only underline and strikethrough need
				// decorations.
				var decorations = new TextDecorationCollection();
				if (font.Decorations.HasFlag(FontDecorationFlags.Strikethrough))
				{
					decorations.Add(TextDecorations.Strikethrough);
				}
				if (font.Decorations.HasFlag(FontDecorationFlags.Underline))
				{
					decorations.Add(TextDecorations.Underline);
				}
				lineText.SetTextDecorations(decorations);

				double baseline = fromBottom ? firstBaseline - offset - line.Size.Height : firstBaseline + offset;
				// WPF places text by the top of its line, so subtracting the line's own baseline
				// puts that baseline on the computed one.
				drawingContext.DrawText(lineText, new Point(alignedX, baseline - lineText.Baseline));
				offset += line.Size.Height;
			}
		}

		/// <summary>
		/// Closing the geometry ends its figures, so nothing can be added to the clip afterwards.
		/// The cast needs a geometry made by this wrapper's CreateStreamGeometry.
		/// </summary>
		public override void PushClip(StreamGeometryWrapper clip) => drawingContext.PushClip(((BitmapStreamGeometryWrapper)clip).Close());

		/// <summary>
		/// The same Pop also ends transforms, so a clip must be popped after any transform pushed
		/// inside it has been popped.
		/// </summary>
		public override void PopClip() => drawingContext.Pop();

		protected override void PushTransformInScope(Transform transform) => drawingContext.PushTransform(transform);

		protected override void PushTranslateTransformInScope(double x, double y) => drawingContext.PushTransform(new TranslateTransform(x, y));

		/// <summary>
		/// WPF angles are in degrees, and positive ones turn clockwise on the y-down page.
		/// </summary>
		protected override void PushRotateTransformInScope(double angleInDegrees, double centerX, double centerY) =>
			drawingContext.PushTransform(new RotateTransform(angleInDegrees, centerX, centerY));

		protected override void PushScaleTransformInScope(double x, double y) => drawingContext.PushTransform(new ScaleTransform(x, y));

		protected override void PopTransformInScope() => drawingContext.Pop();
	}
}
