/*
 * Records drawing calls as elements in an in-memory SVG document for export, with nested SVG
 * groups that mirror pushed transforms and clips. Drawing on layer 0 goes straight into the
 * document. Other layers come from the layer set, and while a layer is in stencil cut-out mode,
 * each element is routed to that layer's mask writer instead. Each element carries its layer index
 * as a string, which Commit later uses to link it to its layer's mask, after moving all masks to
 * the front of the document. Commit runs only once, so anything drawn after the first GetSvg is
 * not linked.
 */
namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;

	using Melnotro.Designer.PcbDrawing.Contracts;
	using Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg;

	using FontStyle = Melnotro.Designer.PcbDrawing.Contracts.FontStyle;
	using HorizontalAlignment = Melnotro.Designer.PcbDrawing.Contracts.HorizontalAlignment;
	using VerticalAlignment = Melnotro.Designer.PcbDrawing.Contracts.VerticalAlignment;

	public class SvgDrawingContextWrapper : DrawingContextWrapper
	{
		/// <summary>
		/// Layer 0 is the document itself: SetLayer maps it to a null currentLayer, so its elements
		/// get no layer index and no mask.
		/// </summary>
		private const uint DefaultLayerIndex = 0;

		private readonly SvgDocument document;
		private readonly SvgDocumentWriter documentWriter;
		private readonly SvgDocumentLayerSet layers;
		private readonly Size drawingSize;
		private readonly TransformGroup currentTransform;
		/// <summary>
		/// Only grows: each pushed transform widens it to cover the drawing area as seen through
		/// the inverse of all active transforms, and pops never shrink it. It starts as the zero
		/// rect at the origin.
		/// </summary>
		private Rect nonTransformedExtents;

		/// <summary>
		/// Set by the first Commit so masks are inserted and linked only once, however many times
		/// GetSvg runs.
		/// </summary>
		private bool committed;

		[Import]
		private ITextCachingService textCachingService = default!;

		/// <summary>
		/// Null while layer 0 is active; otherwise the layer whose drawing mode decides which
		/// writer SvgWriter returns.
		/// </summary>
		private SvgDocumentLayer? currentLayer;

		public override bool IsScreen => false;
		public override bool IsExport => true;
		public override bool IsPdf => false;
		public override bool IsSnap => false;
		public override bool SupportsClipping => true;

		public override bool IsWpf => false;

		public SvgDrawingContextWrapper(
			IComponentCompositionService componentCompositionService,
			Size drawingSize)
		{
			// Imports are satisfied before anything else, since DrawText uses the imported text
			// service.
			componentCompositionService.SatisfyImportsOnce(this);

			this.document = new SvgDocument(drawingSize);
			this.documentWriter = new SvgDocumentWriter(document);
			this.layers = new SvgDocumentLayerSet(document);
			this.currentTransform = new TransformGroup();
			this.drawingSize = drawingSize;

			// Opened while no layer is set, so this outer group lands in the main document writer.
			SvgWriter.StartGroup("scene");
		}

		/// <summary>
		/// Resolved on every call, so a layer or drawing-mode change redirects the very next
		/// element; the mask writer receives the current non-transformed extents.
		/// </summary>
		private SvgDocumentWriter SvgWriter => currentLayer is {CurrentDrawingMode: SvgDrawingMode.StencilCutout} ?
			currentLayer.GetMaskWriter(nonTransformedExtents) : documentWriter;

		private void Commit()
		{
			if (committed)
			{
				return;
			}

			// Each mask goes in at index 0, so masks end up before all drawn content, in reverse
			// order of the layer set.
			foreach (var mask in layers.Select(l => l.Mask).Where(m => m != null))
			{
				document.Children.Insert(0, mask!);
			}

			foreach (var element in document.TraverseElements(e => e is SvgMask or SvgClipPath, true))
			{
				// Elements drawn on layer 0 carry a null index and are skipped; others get their
				// layer's mask if it has one.
				if (!string.IsNullOrEmpty(element.LayerIndex) &&
					layers.TryGet(element.LayerIndex, out var layer) &&
					layer.Mask != null)
				{
					element.Mask = layer.Mask;
				}
			}

			committed = true;
		}

		internal SvgDocument GetSvg(bool optimizeSvg = true)
		{
			// Commit runs first so the optimizations see the masks already moved and linked.
			Commit();

			if (optimizeSvg)
			{
				Optimizing.SvgOptimizations.Perform(document);
			}

			return document;
		}

		public override StreamGeometryWrapper CreateStreamGeometry() => new SvgStreamGeometryWrapper(this);

		public override void DrawArc(Rect rect, double startAngle, double sweepAngle, LineStyle lineStyle, FillStyle fillStyle)
		{
			if (IsInvisibleStyle(lineStyle, fillStyle))
			{
				return;
			}

			// The radius comes from the rect width only, and angles are in degrees with 0 at the
			// top. Example: rect (0, 0, 20, 20), start 0, sweep 270 gives center (10, 10), start
			// (10, 0), end (0, 10), and a large clockwise arc.
			Point center = new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
			double radius = rect.Width / 2;
			double s = startAngle;
			double e = startAngle + sweepAngle;

			Point start = PolarToCartesian(center, radius, s);
			Point end = PolarToCartesian(center, radius, e);

			bool isLargeArc = Math.Abs(e - s) > 180;

			var path = new SvgPathGeometry();
			path.MoveTo(start);
			// A negative sweep makes e smaller than s, which flips the direction to
			// counterclockwise.
			path.ArcTo(end, radius, isLargeArc, e > s ? SweepDirection.Clockwise : SweepDirection.Counterclockwise);

			DrawPath(path, lineStyle, fillStyle);
		}

		internal static Point PolarToCartesian(Point center, double radius, double angle)
		{
			// Subtracting 90 puts angle 0 straight up and, with y growing downward, makes positive
			// angles turn clockwise: angle 90 maps to (center.X + radius, center.Y).
			double angleInRadians = (angle - 90) * Math.PI / 180.0;

			double x = center.X + radius * Math.Cos(angleInRadians);
			double y = center.Y + radius * Math.Sin(angleInRadians);

			return new Point(x, y);
		}

		public override void DrawBitmap(Rect rect, System.Drawing.Bitmap bitmap) =>
			SvgWriter.WriteImage(rect, bitmap, GetCurrentLayerIndex());

		public override void DrawLine(Point p1, Point p2, LineStyle lineStyle, PenLineCap startLineCap = PenLineCap.Round, PenLineCap endLineCap = PenLineCap.Round)
		{
			if (IsInvisibleStyle(lineStyle))
			{
				return;
			}

			// A zero-length line becomes a filled dot in the line color whose diameter equals the
			// line thickness.
			if (p1 == p2)
			{
				var radius = new Size(lineStyle.Thickness / 2, lineStyle.Thickness / 2);
				SvgWriter.WriteEllipse(p1, radius, null, SolidFill.Of(lineStyle.Color), GetCurrentLayerIndex());
			}
			else
			{
				// An SVG line has one cap for both ends; a triangle cap has none in SVG and stays round.
				SvgLineCapStyle capStyle = startLineCap switch
				{
					PenLineCap.Flat => SvgLineCapStyle.Butt,
					PenLineCap.Square => SvgLineCapStyle.Square,
					_ => SvgLineCapStyle.Round
				};
				SvgWriter.WriteLine(p1, p2, lineStyle, capStyle, GetCurrentLayerIndex());
			}
		}

		public override void DrawRectangle(Rect rect, LineStyle lineStyle, FillStyle fillStyle)
		{
			if (IsInvisibleStyle(lineStyle, fillStyle))
			{
				return;
			}

			// A zero radius gives square corners; DrawRoundedRectangle makes the same writer call
			// with its own radius.
			SvgWriter.WriteRectangle(rect, new Size(0, 0), lineStyle, fillStyle, GetCurrentLayerIndex());
		}

		public override void DrawRoundedRectangle(Rect rect, Size radius, LineStyle lineStyle, FillStyle fillStyle)
		{
			if (IsInvisibleStyle(lineStyle, fillStyle))
			{
				return;
			}

			SvgWriter.WriteRectangle(rect, radius, lineStyle, fillStyle, GetCurrentLayerIndex());
		}

		public override void DrawText(string text, Point location, FontStyle font, Color color, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Top, double? maxTextWidth = null, double? maxTextHeight = null)
		{
			var formattedText = textCachingService.GetFormattedText(
				text, font, color, horizontalAlignment, maxTextWidth, maxTextHeight);

			IEnumerable<FormattedTextLineFragment> lines = formattedText.FormattedLines;

			// Lines start from the baseline. For any alignment other than Bottom, the start moves
			// up by the full text height and lines go downward. For Bottom, lines are taken last
			// first and stacked upward.
			var position = new Point(location.X, location.Y + formattedText.Baseline);
			bool isVerticalAlignBottom = verticalAlignment == VerticalAlignment.Bottom;
			if (isVerticalAlignBottom)
			{
				lines = lines.Reverse();
			}
			else
			{
				position.Offset(0, -formattedText.Height);
			}

			double verticalOffset = 0;
			foreach (var line in lines)
			{
				// Line fragments index into the original text, so each SVG text element holds
				// exactly one wrapped line.
				var textFragment = text.Substring(line.TextStartIndex, line.TextLength);

				// Stops at the first line that would overflow: with 10-unit lines and a limit of
				// 25, the third line (20 + 10 > 25) and every line after it are dropped.
				if (maxTextHeight != null && verticalOffset + line.Size.Height > maxTextHeight)
				{
					break;
				}
				var linePosition = position;
				if (isVerticalAlignBottom)
				{
					// For Bottom the running position marks the bottom of the line, so the line
					// moves up by its own height before it is written.
					linePosition.Offset(0, -line.Size.Height);
				}
				// With a width limit, the anchor shifts to the middle or right edge of that width;
				// without one, location is the anchor for every alignment.
				if (maxTextWidth.HasValue)
				{
					switch (horizontalAlignment)
					{
						case HorizontalAlignment.Center:
							linePosition.Offset(maxTextWidth.Value / 2, 0);
							break;
						case HorizontalAlignment.Right:
							linePosition.Offset(maxTextWidth.Value, 0);
							break;
					}
				}

				SvgWriter.WriteText(textFragment, linePosition, horizontalAlignment, font, SolidFill.Of(color), GetCurrentLayerIndex());
				position.Offset(0, isVerticalAlignBottom ? -line.Size.Height : line.Size.Height);
				verticalOffset += line.Size.Height;
			}
		}

		internal void DrawPath(SvgPathGeometry pathGeometry, LineStyle lineStyle, FillStyle fillStyle)
		{
			// Empty geometries are dropped along with invisible styles, and every path is written
			// with round caps.
			if (pathGeometry.IsEmpty || IsInvisibleStyle(lineStyle, fillStyle))
			{
				return;
			}
			SvgWriter.WritePath(pathGeometry, lineStyle, fillStyle, GetCurrentLayerIndex(), SvgLineCapStyle.Round);
		}

		internal void DrawEllipse(Point center, Size radius, LineStyle lineStyle, FillStyle fillStyle)
		{
			if (IsInvisibleStyle(lineStyle, fillStyle))
			{
				return;
			}
			SvgWriter.WriteEllipse(center, radius, lineStyle, fillStyle, GetCurrentLayerIndex());
		}

		public override void PushClip(StreamGeometryWrapper clip)
		{
			// Only the geometry matters inside a clip path, so plain default styles are passed.
			var dummyLineStyle = new LineStyle();
			var dummyFillStyle = new FillStyle();

			// The clip path goes to the writer in use now, which may be a layer's mask writer.
			var clipPath = SvgWriter.StartClipPath();
			try
			{
				clip.Draw(dummyLineStyle, dummyFillStyle);
			}
			finally
			{
				// Closed in finally so an exception while drawing the clip cannot leave the clip
				// path element open.
				SvgWriter.EndClipPath();
			}

			// Everything drawn until PopClip lands in this clipped group.
			var clipGroup = SvgWriter.StartGroup();
			clipGroup.ClipPath = clipPath;
		}

		/// <summary>
		/// Closes the group on whichever writer SvgWriter returns now, so the matching PushClip
		/// must have seen the same layer and drawing mode.
		/// </summary>
		public override void PopClip() => SvgWriter.EndGroup();

		protected override void PopTransformInScope()
		{
			// The guard only protects the transform list; a group is still closed when no
			// transform was pushed.
			if (currentTransform.Children.Count > 0)
			{
				currentTransform.Children.RemoveAt(currentTransform.Children.Count - 1);
			}

			SvgWriter.EndGroup();
		}

		protected override void PushRotateTransformInScope(double angleInDegrees, double centerX, double centerY)
		{
			// Each push adds to currentTransform, widens the extents, then opens a transformed
			// group; the extents are updated after the add so they see the new transform.
			currentTransform.Children.Add(new RotateTransform(angleInDegrees, centerX, centerY));
			UpdateNonTransformedExtents();
			SvgWriter.StartGroup().Rotate(angleInDegrees, centerX, centerY);
		}

		protected override void PushScaleTransformInScope(double x, double y)
		{
			currentTransform.Children.Add(new ScaleTransform(x, y));
			UpdateNonTransformedExtents();
			SvgWriter.StartGroup().Scale(x, y);
		}

		protected override void PushTransformInScope(System.Windows.Media.Transform transform)
		{
			currentTransform.Children.Add(transform);
			UpdateNonTransformedExtents();
			SvgWriter.StartGroup().Transform(transform.Value);
		}

		protected override void PushTranslateTransformInScope(double x, double y)
		{
			currentTransform.Children.Add(new TranslateTransform(x, y));
			UpdateNonTransformedExtents();
			SvgWriter.StartGroup().Translate(x, y);
		}

		public override void SetLayer(uint layerIndex, bool stencilInverted = false)
		{
			// Base state is updated before the layer is resolved.
			base.SetLayer(layerIndex, stencilInverted);

			if (layerIndex == DefaultLayerIndex)
			{
				currentLayer = null;
				return;
			}

			// Any non-zero index gets a layer entry, which GetOrCreate creates on first use.
			currentLayer = layers.GetOrCreate(layerIndex, stencilInverted);
		}

		public override void StartDrawingStencil()
		{
			// The base call runs before the check, so on layer 0 it has already taken effect when
			// the exception is thrown.
			base.StartDrawingStencil();
			if (currentLayer == null)
			{
				throw new InvalidOperationException("Default layer cannot contain stencil cut-outs.");
			}

			// From here on, SvgWriter routes every element to this layer's mask until
			// StartDrawingVisible.
			currentLayer.CurrentDrawingMode = SvgDrawingMode.StencilCutout;
		}

		public override void StartDrawingVisible()
		{
			base.StartDrawingVisible();

			// Layer 0 has no drawing mode to reset.
			if (currentLayer == null)
			{
				return;
			}

			currentLayer.CurrentDrawingMode = SvgDrawingMode.Regular;
		}

		private void UpdateNonTransformedExtents()
		{
			// Starts from the current extents, so the result is their union with the newly mapped
			// corners.
			double nonTransformedLeft = nonTransformedExtents.Left;
			double nonTransformedRight = nonTransformedExtents.Right;
			double nonTransformedTop = nonTransformedExtents.Top;
			double nonTransformedBottom = nonTransformedExtents.Bottom;
			// Only the top-left and bottom-right corners of the drawing are mapped. Example: after
			// a translate of (10, 20) on a 100 x 50 drawing, they map to (-10, -20) and (90, 30),
			// giving extents (-10, -20, 100, 50).
			var topLeft = new Point(0, 0);
			var bottomRight = new Point(drawingSize.Width, drawingSize.Height);

			// A non-invertible transform has a null inverse, which leaves that side of the extents
			// as it was.
			if (currentTransform.Inverse?.TryTransform(topLeft, out topLeft) == true)
			{
				nonTransformedLeft = Math.Min(nonTransformedLeft, topLeft.X);
				nonTransformedTop = Math.Min(nonTransformedTop, topLeft.Y);
			}

			if (currentTransform.Inverse?.TryTransform(bottomRight, out bottomRight) == true)
			{
				nonTransformedRight = Math.Max(nonTransformedRight, bottomRight.X);
				nonTransformedBottom = Math.Max(nonTransformedBottom, bottomRight.Y);
			}

			nonTransformedExtents = new Rect(nonTransformedLeft,
											 nonTransformedTop,
											 nonTransformedRight - nonTransformedLeft,
											 nonTransformedBottom - nonTransformedTop);
		}

		private bool IsInvisibleStyle(LineStyle lineStyle, FillStyle? fillStyle = null)
		{
			// No style at all, or every given style fully transparent, means invisible. A
			// transparent fill with a visible line, or a visible fill with a transparent line,
			// still counts as visible.
			if (lineStyle == null && fillStyle == null)
			{
				return true;
			}

			if (lineStyle == null)
			{
				return fillStyle!.Color.A == 0;
			}

			if (fillStyle == null)
			{
				return lineStyle.Color.A == 0;
			}

			if (fillStyle.Color.A == 0)
			{
				return lineStyle.Color.A == 0;
			}

			// We're not going to combine lineStyle and fillStyle into one compound color here
			// because all the latter will do is getting composited at in the middle of rendering.
			return false;
		}

		/// <summary>
		/// Null on layer 0; otherwise the decimal string that Commit later looks up in the layer
		/// set to attach masks.
		/// </summary>
		private string? GetCurrentLayerIndex() => currentLayer?.LayerIndex.ToString();
	}
}
