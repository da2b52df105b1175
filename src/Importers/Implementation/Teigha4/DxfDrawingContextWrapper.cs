/*
 * Writes drawing calls as entities into a Teigha database through one transaction that the
 * constructor opens. Every point, size and angle passes through a stack of transforms and then has
 * its Y axis flipped for DXF. A units scale sits at the bottom of that stack when the target units
 * are not the default. Text styles are cached per font family and decoration. Callers should call
 * Commit and then Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Melnotro.Designer.PcbDrawing.Contracts;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Color = Teigha.Colors.Color;
using FontStyle = Melnotro.Designer.PcbDrawing.Contracts.FontStyle;
using HorizontalAlignment = Melnotro.Designer.PcbDrawing.Contracts.HorizontalAlignment;
using VerticalAlignment = Melnotro.Designer.PcbDrawing.Contracts.VerticalAlignment;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Teigha4
{
	public partial class DxfDrawingContextWrapper : DrawingContextWrapper, IDisposable
	{
		/// <summary>
		/// Fonts match by ordinal family name and decorations; size is ignored, so fonts differing
		/// only in size share one text style.
		/// </summary>
		private class FontComparer : IEqualityComparer<FontStyle>
		{
			public bool Equals(FontStyle x, FontStyle y)
			{
				if (x == null)
				{
					return y == null;
				}

				if (y == null)
				{
					return false;
				}

				if (string.CompareOrdinal(x.FamilyName, y.FamilyName) != 0)
				{
					return false;
				}

				return x.Decorations == y.Decorations;
			}

			public int GetHashCode(FontStyle obj)
			{
				return obj.FamilyName.GetHashCode() ^ obj.Decorations.GetHashCode();
			}
		}
		/// <summary>
		/// Cap-height-to-height ratio used when no glyph typeface can be found for the family.
		/// </summary>
		private const double FontScale = 0.5;

		private const double Epsilon = 0.00001;

		/// <summary>
		/// Children are inserted at index 0, so the most recently pushed transform is applied to a
		/// point first. The units scale pushed by the constructor is applied last.
		/// </summary>
		private TransformGroup transform;
		private readonly Dictionary<FontStyle, ObjectId> fonts;
		private readonly Database dataBase;
		private readonly Transaction tran;
		private readonly BlockTableRecord blockRecord;
		private readonly TextStyleTable textStyle;

		[Import]
		private ITextCachingService textCachingService;

		[Import]
		private IMeasurementUnitsService measurementUnitsService;

		public DxfDrawingContextWrapper(Database dataBase, IComponentCompositionService composition, MeasurementSystem units)
		{
			transform = new TransformGroup();

			fonts = new Dictionary<FontStyle, ObjectId>(new FontComparer());

			this.dataBase = dataBase;
			tran = dataBase.TransactionManager.StartTransaction();
			blockRecord = (BlockTableRecord)dataBase.CurrentSpaceId.GetObject(OpenMode.ForWrite);
			textStyle = (TextStyleTable)dataBase.TextStyleTableId.GetObject(OpenMode.ForWrite);
			// Imports must be satisfied here, before measurementUnitsService is used below.
			composition.SatisfyImportsOnce(this);

			var unitsFactor = 1.0;
			switch (units)
			{
				case MeasurementSystem.Mils:
					unitsFactor = measurementUnitsService.PointsToMils(1);
					break;
				case MeasurementSystem.MilliMeters:
					unitsFactor = measurementUnitsService.PointsToMms(1);
					break;
				case MeasurementSystem.Inches:
					unitsFactor = MeasurementUnitsService.PointsToInches(1);
					break;
			}

			// Other measurement systems leave the factor at 1, and no scale is pushed for them.
			if (unitsFactor != 1.0)
			{
				this.PushTransform(new ScaleTransform(unitsFactor, unitsFactor));
			}
		}

		/// <summary>
		/// Y is negated because DXF's Y axis points up, while drawing coordinates grow downward.
		/// </summary>
		public Point3d TransformPoint(Point p)
		{
			var point = transform.Transform(p);
			return new Point3d(point.X, -point.Y, 0);
		}

		/// <summary>
		/// Measures a vertical vector of the given length after transforming it. Translations
		/// cancel when the two points are subtracted. Example: under a scale of 2, size 3 gives 6.
		/// Under a non-uniform scale only the Y scale counts.
		/// </summary>
		public double TransformSize(double size)
		{
			var point1 = new Point(0, 0);
			var point2 = new Point(0, size);
			var delta = transform.Transform(point2) - transform.Transform(point1);
			return delta.Length;
		}

		/// <summary>
		/// Transforms a unit direction and negates the result for the Y flip. Example: with no
		/// transform, π/2 becomes −π/2.
		/// </summary>
		public double TransformAngle(double angle)
		{
			var point1 = new Point(0, 0);
			var point2 = new Point(Math.Cos(angle), Math.Sin(angle));
			var p1 = transform.Transform(point1);
			var p2 = transform.Transform(point2);
			var delta = p2 - p1;
			return -Math.Atan2(delta.Y, delta.X);
		}

		protected override void PushTranslateTransformInScope(double x, double y)
		{
			this.PushTransformInScope(new TranslateTransform(x, y));
		}

		protected override void PushRotateTransformInScope(double angleInDegrees, double centerX, double centerY)
		{
			this.PushTransformInScope(new RotateTransform(angleInDegrees, centerX, centerY));
		}

		protected override void PushScaleTransformInScope(double x, double y)
		{
			this.PushTransformInScope(new ScaleTransform(x, y));
		}

		/// <summary>
		/// The entity is added to the current space first and then registered with the transaction
		/// that Commit finalizes.
		/// </summary>
		public void AddDBObject(Entity obj)
		{
			blockRecord.AppendEntity(obj);
			tran.AddNewlyCreatedDBObject(obj, true);
		}

		protected override void PushTransformInScope(Transform transform)
		{
			this.transform.Children.Insert(0, transform);
		}

		protected override void PopTransformInScope()
		{
			// Must pair with a preceding push, since it removes the most recent one.
			this.transform.Children.RemoveAt(0);
		}

		public override void PushClip(StreamGeometryWrapper clip)
		{
		}

		public override void PopClip()
		{
		}

        public override void DrawArc(Rect rect, double startAngle, double sweepAngle, LineStyle lineStyle, FillStyle fillStyle)
		{
			if (lineStyle == null
				&& fillStyle == null)
			{
				return;
			}

			// The radius comes from the rectangle's width only, so its height does not affect the
			// arc.
			var center = TransformPoint(new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2));
			// A DXF arc runs counterclockwise from its start, so a positive sweep starts at its far end.
			var arc = new Arc(center, TransformSize(rect.Width / 2), TransformAngle(Math.Max(startAngle, startAngle + sweepAngle)), TransformAngle(Math.Min(startAngle, startAngle + sweepAngle)));
			arc.Center = center;
			arc.Thickness = TransformSize(lineStyle?.Thickness ?? 1);
			var color = lineStyle?.Color ?? fillStyle.Color;
			arc.Color = Color.FromColor(WpfColorExtension.ToDrawingColor(color));
			AddDBObject(arc);
		}


		public override void DrawLine(Point p1, Point p2, LineStyle lineStyle, PenLineCap startLineCap = PenLineCap.Round,
			PenLineCap endLineCap = PenLineCap.Round)
		{
			// lineStyle is dereferenced without a null check, so callers must pass one.
			var line = new Line(TransformPoint(p1), TransformPoint(p2));
			line.Thickness = TransformSize(lineStyle.Thickness);
			line.Color = Color.FromColor(WpfColorExtension.ToDrawingColor(lineStyle.Color));
			AddDBObject(line);
		}

		public override void DrawRectangle(Rect rect, LineStyle lineStyle, FillStyle fillStyle)
		{
			if (lineStyle != null)
			{
				DrawLine(rect.TopLeft, rect.TopRight, lineStyle);
				DrawLine(rect.TopRight, rect.BottomRight, lineStyle);
				DrawLine(rect.BottomRight, rect.BottomLeft, lineStyle);
				DrawLine(rect.BottomLeft, rect.TopLeft, lineStyle);
			}

			if (fillStyle != null)
			{
				// A fully transparent fill adds nothing.
				if (fillStyle.Color.A != 0)
				{
					var p1 = TransformPoint(rect.TopLeft);
					var p2 = TransformPoint(rect.TopRight);
					var p3 = TransformPoint(rect.BottomRight);
					var p4 = TransformPoint(rect.BottomLeft);

					// A DXF solid takes its third and fourth corners in crossed order, so
					// bottom-left comes before bottom-right to get a rectangle.
					var solid = new Solid(p1, p2, p4, p3);
					solid.Color = Color.FromColor(WpfColorExtension.ToDrawingColor(fillStyle.Color));
					AddDBObject(solid);
				}
			}
		}

        public override void DrawRoundedRectangle(Rect rect, Size radius, LineStyle lineStyle, FillStyle fillStyle)
		{
			if (lineStyle == null
				&& fillStyle == null)
			{
				return;
			}

			if (radius.Width == 0
				|| radius.Height == 0)
			{
				DrawRectangle(rect, lineStyle, fillStyle);
				return;
			}

			// Without a line style, the straight edges are drawn in the fill color at thickness 1.
			var ls = lineStyle ?? new LineStyle
			{
				Color = fillStyle.Color,
				Thickness = 1,
			};

			// Corner radii are clamped to half the rectangle. Example: a 10×4 rectangle with
			// radius (3,3) gives 3 and 2. The straight edges stop short of each corner by these
			// amounts.
			var cornerRadiusX = Math.Min(rect.Width / 2, radius.Width);
			var cornerRadiusY = Math.Min(rect.Height / 2, radius.Height);

			var p1 = new Point(rect.Left + cornerRadiusX, rect.Top);
			var p2 = new Point(rect.Right - cornerRadiusX, rect.Top);
			DrawLine(p1, p2, ls);

			p1 = new Point(rect.Left, rect.Top + cornerRadiusY);
			p2 = new Point(rect.Left, rect.Bottom - cornerRadiusY);
			DrawLine(p1, p2, ls);

			p1 = new Point(rect.Right, rect.Top + cornerRadiusY);
			p2 = new Point(rect.Right, rect.Bottom - cornerRadiusY);
			DrawLine(p1, p2, ls);

			p1 = new Point(rect.Left + cornerRadiusX, rect.Bottom);
			p2 = new Point(rect.Right - cornerRadiusX, rect.Bottom);
			DrawLine(p1, p2, ls);

			// Each corner arc is a quarter sweep inside a 2·radius box that touches the corner;
			// Rect normalizes the two corner points. These calls pass the original lineStyle, and
			// DrawArc falls back to the fill color when it is null.
			p1 = rect.TopLeft;
			p2 = new Point(rect.Left + 2 * cornerRadiusX, rect.Top + 2 * cornerRadiusY);
			DrawArc(new Rect(p1, p2), 3 * Math.PI / 2, -Math.PI / 2, lineStyle, fillStyle);

			p1 = rect.TopRight;
			p2 = new Point(rect.Right - 2 * cornerRadiusX, rect.Top + 2 * cornerRadiusY);
			DrawArc(new Rect(p1, p2), 0, -Math.PI / 2, lineStyle, fillStyle);

			p1 = rect.BottomRight;
			p2 = new Point(rect.Right - 2 * cornerRadiusX, rect.Bottom - 2 * cornerRadiusY);
			DrawArc(new Rect(p1, p2), Math.PI / 2, -Math.PI / 2, lineStyle, fillStyle);

			p1 = rect.BottomLeft;
			p2 = new Point(rect.Left + 2 * cornerRadiusX, rect.Bottom - 2 * cornerRadiusY);
			DrawArc(new Rect(p1, p2), Math.PI, -Math.PI / 2, lineStyle, fillStyle);
		}

		public override void DrawBitmap(Rect rect, System.Drawing.Bitmap bitmap)
		{
		}

		private void DrawSingleLine(string text, Point location, double size, Color color, ObjectId style)
		{
			var dbtext = new DBText();
			dbtext.Position = TransformPoint(location);
			dbtext.TextStyleId = style;
			dbtext.TextString = text;
			dbtext.Height = size;
			dbtext.Color = color;
			// Transforming angle 0 rotates the text along with any rotation in effect.
			dbtext.Rotation = TransformAngle(0);
			AddDBObject(dbtext);
		}

		private string GetFontName(FontStyle font)
		{
			// Example: family "Arial" with decorations value 3 gives the style name "Arial3",
			// which matches the comparer's key.
			var sb = new StringBuilder();
			sb.Append(font.FamilyName);
			sb.Append((int)font.Decorations);
			return sb.ToString();
		}

		private ObjectId GetFontStyle(FontStyle font)
		{
			if (fonts.ContainsKey(font))
			{
				return fonts[font];
			}

			var fontDescr = new FontDescriptor(font.FamilyName, font.IsBold(), font.IsItalic(), 0, 0);
			var style = new TextStyleTableRecord
			{
				Name = GetFontName(font),
			};
			// The record is added to the table before its ObjectId is stored. TextSize is set from
			// the first font of that family and decoration combination.
			textStyle.Add(style);
			style.TextSize = TransformSize(font.Size);
			style.Font = fontDescr;
			fonts.Add(font, style.ObjectId);
			return fonts[font];
		}

		private double GetFactor(FontStyle font)
		{
			var typeFace = new Typeface(font.FamilyName);
			if (typeFace.TryGetGlyphTypeface(out var glyphTypeface))
			{
				// Turns the font size into the cap height that is passed as the text entity
				// height.
				return glyphTypeface.CapsHeight / glyphTypeface.Height;
			}

			return FontScale;
		}

		public override void DrawText(string text, Point location, FontStyle font, System.Windows.Media.Color color,
			HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left,
			VerticalAlignment verticalAlignment = VerticalAlignment.Top,
			double? maxTextWidth = null,
			double? maxTextHeight = null)
		{
			var size = TransformSize(font.Size * GetFactor(font));
			var dwgColor = Color.FromColor(WpfColorExtension.ToDrawingColor(color));
			var style = GetFontStyle(font);
			var formattedText = textCachingService.GetFormattedText(text, font, color,
				horizontalAlignment, maxTextWidth);

			// Starts one font size below location and moves up by the whole formatted height; each
			// line then moves down by its own height. Example: font size 10 and two 12-high lines
			// put the first line at location.Y − 14 and the second at − 2.
			var p = new Point(location.X, location.Y + font.Size);
			p.Y -= formattedText.Height;
			var height = 0.0;
			for (var i = 0; i < formattedText.FormattedLines.Count; i++)
			{
				var line = formattedText.FormattedLines[i];
				if (maxTextHeight != null)
				{
					if (height + line.Size.Height > maxTextHeight.Value)
					{
						break; // it's allowed to snip text vertically
					}
				}
				
				var lineText = text.Substring(line.TextStartIndex, line.TextLength);

				var actualLocation = p;
				// Alignment applies only with a maximum width. Example: centering a 60-wide line
				// in 100 shifts it by 20.
				if (maxTextWidth != null)
				{
					switch (horizontalAlignment)
					{
						case HorizontalAlignment.Center:
							actualLocation = new Point(p.X + (maxTextWidth.Value - line.Size.Width) / 2.0, p.Y);
							break;
						case HorizontalAlignment.Right:
							actualLocation = new Point(p.X + (maxTextWidth.Value - line.Size.Width), p.Y);
							break;
					}
				}

				// Line breaks left in each line's substring are trimmed before the text entity is
				// created.
				DrawSingleLine(lineText.TrimEnd('\r', '\n'), actualLocation, size, dwgColor, style);
				p.Y += line.Size.Height;
				height += line.Size.Height;
			}
		}

		public override StreamGeometryWrapper CreateStreamGeometry()
		{
			// The geometry uses this wrapper's transform at the moment its Draw is called, not
			// when its segments were added.
			return new DxfStreamGeometryWrapper(this);
		}

		/// <summary>
		/// Entities added through AddDBObject belong to this transaction, so Commit must run before
		/// Dispose for them to stay in the database.
		/// </summary>
		public void Commit()
		{
			tran.Commit();
		}

		public void Dispose()
		{
			// The opened table and block record are disposed before the transaction that opened
			// them.
			textStyle.Dispose();
			blockRecord.Dispose();
			tran.Dispose();
		}

		public override bool IsPdf => false;

		public override bool IsExport => true;

		/// <summary>
		/// Clip calls are accepted but have no effect on the output.
		/// </summary>
		public override bool SupportsClipping => false;

		public override bool IsWpf => false;

		public override bool IsScreen => false;

		public override bool IsSnap => false;
	}
}
