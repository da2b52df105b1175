/*
 * Turns drawing calls into entities in a Teigha DXF database, all added within one transaction
 * that the constructor opens and Commit ends. Incoming coordinates pass through a stack of WPF
 * transforms whose base entry converts points into the document's measurement units, and output Y
 * is negated for the DXF axis. Lines, rectangles, rounded rectangles and arcs become Line, Solid
 * and Arc entities; text becomes one DBText per laid-out line, using text style records cached per
 * font. Clipping and bitmaps are ignored. Callers render, call Commit, then Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Melnotro.Designer.PcbDrawing.Contracts;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.Runtime;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation
{
	public partial class DxfDrawingContextWrapper : DrawingContextWrapper, IDisposable
	{
		/// <summary>
		/// Fallback cap-height ratio used when the font's glyph typeface cannot be loaded.
		/// </summary>
		private const double FontScale = 0.5;
		private const double Epsilon = 0.00001;

	    /// <summary>
	    /// Matches fonts by ordinal family name and decorations only, so fonts differing just in
	    /// size share one cached text style.
	    /// </summary>
	    class FontComparer : IEqualityComparer<Contracts.FontStyle>
	    {
	        public bool Equals(Contracts.FontStyle x, Contracts.FontStyle y)
	        {
	            if (x == null)
	                return y == null;
                if (y == null)
                    return false;

	            if (string.CompareOrdinal(x.FamilyName, y.FamilyName) != 0)
	                return false;
	            return x.Decorations == y.Decorations;
	        }

	        public int GetHashCode(Contracts.FontStyle obj)
	        {
	            return obj.FamilyName.GetHashCode() ^ obj.Decorations.GetHashCode();
	        }
	    }

		/// <summary>
		/// Child 0 is applied first, so the most recently pushed transform acts innermost and the
		/// unit scale pushed by the constructor acts last.
		/// </summary>
		private TransformGroup transform = new TransformGroup();
		/// <summary>
		/// Maps each distinct font (per FontComparer) to the ObjectId of its text style record.
		/// </summary>
		private readonly Dictionary<Contracts.FontStyle, ObjectId> fonts;
		private readonly Database dataBase;
		/// <summary>
		/// Opened in the constructor; every entity added via AddDBObject is registered with it.
		/// </summary>
		private readonly Transaction tran;
		private readonly BlockTableRecord blockRecord;
		private readonly TextStyleTable textStyle;

        /// <summary>
        /// Both imports are filled by SatisfyImportsOnce in the constructor, so they are null until
        /// that call runs.
        /// </summary>
        [Import]
	    private ITextCachingService textCachingService;
        [Import]
	    private IMeasurementUnitsService measurementUnitsService;

        public DxfDrawingContextWrapper(Database dataBase, IComponentCompositionService composition, MeasurementSystem units)
		{
			fonts = new Dictionary<Contracts.FontStyle, ObjectId>(new FontComparer());
			this.dataBase = dataBase;
			tran = dataBase.TransactionManager.StartTransaction();
			// Current space is opened for write because every drawn entity is appended to it.
			blockRecord = (BlockTableRecord)dataBase.CurrentSpaceId.GetObject(OpenMode.ForWrite);
			textStyle = (TextStyleTable)dataBase.TextStyleTableId.GetObject(OpenMode.ForWrite);
			// Must run before the switch below, which reads measurementUnitsService.
			composition.SatisfyImportsOnce(this);
			// Unit systems not listed leave the factor at 1, and then no scale transform is
			// pushed.
			double factor = 1.0;
			switch (units)
			{
				case MeasurementSystem.Imperial:
					factor = measurementUnitsService.PointsToMils(1);
					break;

				case MeasurementSystem.Metric:
					factor = measurementUnitsService.PointsToMms(1);
					break;

				case MeasurementSystem.DesignUnit:
					// DesignUnit uses the static PointsToInches on the class rather than the
					// imported instance.
					factor = MeasurementUnitsService.PointsToInches(1);
					break;
			}
			if (factor != 1)
			{
				PushTransform(new ScaleTransform(factor, factor));
			}
		}

		/// <summary>
		/// Negating Y maps the y-down drawing space onto DXF's y-up axis; Z is always 0.
		/// </summary>
		public Point3d TransformPoint(Point p)
		{
			Point transformed = transform.Transform(p);
			return new Point3d(transformed.X, -transformed.Y, 0);
		}

		/// <summary>
		/// Measures how a vertical vector of this length is stretched, so under a non-uniform scale
		/// only the Y factor counts: with ScaleTransform(2, 3), size 1 returns 3.
		/// </summary>
		public double TransformSize(double size)
		{
			var origin = new Point(0, 0);
			var sizePoint = new Point(0, size);
			Vector vec = transform.Transform(sizePoint) - transform.Transform(origin);
			return vec.Length;
		}

		/// <summary>
		/// Maps a unit direction in radians through the transform and negates the result for the Y
		/// flip. With only a scale transform, π/2 maps to atan2(1, 0) = π/2 and returns -π/2.
		/// </summary>
		public double TransformAngle(double angle)
		{
			var origin = new Point(0, 0);
			var angleVec = new Point(Math.Cos(angle), Math.Sin(angle));
			Point o = transform.Transform(origin);
			Point p = transform.Transform(angleVec);
			return -Math.Atan2(p.Y - o.Y, p.X - o.X);
		}

		protected override void PushTranslateTransformInScope(double x, double y)
		{
			PushTransformInScope(new TranslateTransform(x, y));
		}

		protected override void PushRotateTransformInScope(double angleInDegrees, double centerX, double centerY)
		{
			PushTransformInScope(new RotateTransform(angleInDegrees, centerX, centerY));
		}

		protected override void PushScaleTransformInScope(double x, double y)
		{
			PushTransformInScope(new ScaleTransform(x, y));
		}

		public void AddDBObject(Entity obj)
		{
			blockRecord.AppendEntity(obj);
			tran.AddNewlyCreatedDBObject(obj, true);
		}

		/// <summary>
		/// Inserting at the front makes the new transform apply before all earlier ones.
		/// </summary>
		protected override void PushTransformInScope(Transform transform)
		{
			this.transform.Children.Insert(0, transform);
		}

		/// <summary>
		/// Removes the most recent push; an unmatched pop with only the base entry left would
		/// remove the unit scale.
		/// </summary>
		protected override void PopTransformInScope()
		{
			transform.Children.RemoveAt(0);
		}

		/// <summary>
		/// Clipping is ignored, which matches SupportsClipping returning false.
		/// </summary>
		public override void PushClip(StreamGeometryWrapper clip)
		{
		}
		public override void PopClip()
		{
		}

		/// <summary>
		/// Only rect.Width sets the radius, so a non-square rect yields a circular arc. The color
		/// comes from the line style, else the fill style; the fill does not produce a filled area.
		/// For startAngle 3π/2 and sweep -π/2, start uses 3π/2 and end uses π.
		/// </summary>
		public override void DrawArc(Rect rect, double startAngle, double sweepAngle,
			Contracts.LineStyle lineStyle, Contracts.FillStyle fillStyle)
		{
			if (lineStyle == null && fillStyle == null)
				return;
			Point3d center = TransformPoint(new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2));
			double radius = TransformSize(rect.Width / 2);
			// A DXF arc runs counterclockwise from its start, so a positive sweep starts at its far end.
			double start = TransformAngle(Math.Max(startAngle, startAngle + sweepAngle));
			double end = TransformAngle(Math.Min(startAngle, startAngle + sweepAngle));
			var arc = new Arc(center, radius, start, end)
			{
				Center = center,
				Thickness = TransformSize(lineStyle?.Thickness ?? 1)
			};

			Color color = lineStyle?.Color ?? fillStyle.Color;
			arc.Color = Teigha.Colors.Color.FromColor(color.ToDrawingColor());
			AddDBObject(arc);
		}

		/// <summary>
		/// Requires a non-null line style; the cap arguments have no effect on the output.
		/// </summary>
		public override void DrawLine(Point p1, Point p2, Contracts.LineStyle lineStyle,
			PenLineCap startLineCap = PenLineCap.Round, PenLineCap endLineCap = PenLineCap.Round)
		{
			Point3d start = TransformPoint(p1);
			Point3d end = TransformPoint(p2);
			var line = new Line(start, end)
			{
				Thickness = TransformSize(lineStyle.Thickness)
			};

			line.Color = Teigha.Colors.Color.FromColor(lineStyle.Color.ToDrawingColor());
			AddDBObject(line);
		}

		/// <summary>
		/// The outline is four separate lines; the fill is a Solid added only when its color is not
		/// fully transparent.
		/// </summary>
		public override void DrawRectangle(Rect rect, Contracts.LineStyle lineStyle, Contracts.FillStyle fillStyle)
		{
			if (lineStyle != null)
			{
				DrawLine(rect.TopLeft, rect.TopRight, lineStyle);
				DrawLine(rect.TopRight, rect.BottomRight, lineStyle);
				DrawLine(rect.BottomRight, rect.BottomLeft, lineStyle);
				DrawLine(rect.BottomLeft, rect.TopLeft, lineStyle);
			}

			if (fillStyle != null && fillStyle.Color.A != 0)
			{
				Point3d p1 = TransformPoint(rect.TopLeft);
				Point3d p2 = TransformPoint(rect.TopRight);
				Point3d p3 = TransformPoint(rect.BottomRight);
				Point3d p4 = TransformPoint(rect.BottomLeft);
                // DXF Solid vertices run in zigzag order, so the third and fourth corners are
                // swapped to get the rectangle rather than a crossed shape.
                var solid = new Solid(p1, p2, p4, p3)
                {
                   Color = Teigha.Colors.Color.FromColor(fillStyle.Color.ToDrawingColor()),
				};
				AddDBObject(solid);
			}
		}

		/// <summary>
		/// Zero radius in either direction falls back to a plain rectangle. Radii are clamped to
		/// half the rect: a 10x4 rect with radius 3x3 gets radiusX 3 and radiusY 2.
		/// </summary>
		public override void DrawRoundedRectangle(Rect rect, Size radius, Contracts.LineStyle lineStyle, Contracts.FillStyle fillStyle)
		{
			if (lineStyle == null && fillStyle == null)
				return;
			if (radius.Width == 0 || radius.Height == 0)
			{
				DrawRectangle(rect, lineStyle, fillStyle);
			}
			else
			{
				// Straight edges need a line style, so when only a fill exists its color is used
				// with thickness 1; the corner arcs get the original styles and pick the color in
				// DrawArc.
				Contracts.LineStyle actualStyle = lineStyle ?? new Contracts.LineStyle
					{
						Color = fillStyle.Color,
						Thickness = 1
					};
				double radiusX = Math.Min(rect.Width / 2, radius.Width);
				double radiusY = Math.Min(rect.Height / 2, radius.Height);
				Point p1 = new Point(rect.Left + radiusX, rect.Top);
				Point p2 = new Point(rect.Right - radiusX, rect.Top);
				DrawLine(p1, p2, actualStyle);

				p1 = new Point(rect.Left, rect.Top + radiusY);
				p2 = new Point(rect.Left, rect.Bottom - radiusY);
				DrawLine(p1, p2, actualStyle);

				p1 = new Point(rect.Right, rect.Top + radiusY);
				p2 = new Point(rect.Right, rect.Bottom - radiusY);
				DrawLine(p1, p2, actualStyle);

				p1 = new Point(rect.Left + radiusX, rect.Bottom);
				p2 = new Point(rect.Right - radiusX, rect.Bottom);
				DrawLine(p1, p2, actualStyle);

				// Each corner rect spans from a corner to the point two radii inward; Rect
				// normalizes the corner order, so inward points that are left or up still work.
				var arcRect = new Rect(rect.TopLeft, new Point(rect.Left + radiusX * 2, rect.Top + radiusY * 2));
				DrawArc(arcRect, Math.PI * 3 / 2, -Math.PI / 2, lineStyle, fillStyle);

				arcRect = new Rect(rect.TopRight, new Point(rect.Right - radiusX * 2, rect.Top + radiusY * 2));
				DrawArc(arcRect, 0, -Math.PI / 2, lineStyle, fillStyle);

				arcRect = new Rect(rect.BottomRight, new Point(rect.Right - radiusX * 2, rect.Bottom - radiusY * 2));
				DrawArc(arcRect, Math.PI / 2, -Math.PI / 2, lineStyle, fillStyle);

				arcRect = new Rect(rect.BottomLeft, new Point(rect.Left + radiusX * 2, rect.Bottom - radiusY * 2));
				DrawArc(arcRect, Math.PI, -Math.PI / 2, lineStyle, fillStyle);
			}
		}

		/// <summary>
		/// Bitmaps are not exported to DXF.
		/// </summary>
		public override void DrawBitmap(Rect rect, System.Drawing.Bitmap bitmap)
		{
		}


        #region Text

		/// <summary>
		/// The height is passed already transformed; the rotation is the transformed angle of the x
		/// axis, so text follows rotate transforms.
		/// </summary>
		private void DrawSingleLine(string text, Point location, double size, Teigha.Colors.Color color, ObjectId style)
		{
			var dbtext = new DBText();
			dbtext.Position = TransformPoint(location);
   		    dbtext.TextStyleId = style;
			dbtext.TextString = text;
			dbtext.Height = size;
   		    dbtext.Color = color;
			dbtext.Rotation = TransformAngle(0);
			AddDBObject(dbtext);
		}

		/// <summary>
		/// Concatenates the family name with the numeric decorations value, e.g. "Arial" and 1 give
		/// "Arial1".
		/// </summary>
		private string GetFontName(Contracts.FontStyle font)
		{
			var builder = new System.Text.StringBuilder();
			builder.Append(font.FamilyName);
			builder.Append((int)font.Decorations);
			return builder.ToString();
		}

		/// <summary>
		/// The record is added to the table before its ObjectId is read and cached. TextSize comes
		/// from the first font seen with this family and decorations.
		/// </summary>
		private ObjectId GetFontStyle(Contracts.FontStyle font)
		{
			if (fonts.ContainsKey(font))
				return fonts[font];
			FontDescriptor descriptor = new FontDescriptor(font.FamilyName, font.IsBold(), font.IsItalic(), 0, 0);
			TextStyleTableRecord record = new TextStyleTableRecord
            {
                Name = GetFontName(font)
            };
            textStyle.Add(record);
			record.TextSize = TransformSize(font.Size);
			record.Font = descriptor;
			fonts.Add(font, record.ObjectId);
			return fonts[font];
		}

		/// <summary>
		/// Returns cap height over line height, so the DXF text height, which measures capitals,
		/// matches the font's visual size.
		/// </summary>
		internal static double GetFactor(Contracts.FontStyle font)
		{
			Typeface typeface = new Typeface(font.FamilyName);
			GlyphTypeface glyphTypeface;
			if (typeface.TryGetGlyphTypeface(out glyphTypeface))
			{
				//Capital letter height
				return glyphTypeface.CapsHeight / glyphTypeface.Height;
			}
			return FontScale;
		}

		/// <summary>
		/// Line breaks come from the text caching service's layout. The first baseline is
		/// location.Y + font.Size - layout height, and each line moves down by its own height.
		/// Lines that would pass maxTextHeight stop the loop. Alignment applies only when
		/// maxTextWidth is set: centering a 60-wide line in 100 shifts it by 20. Vertical alignment
		/// is not used.
		/// </summary>
		public override void DrawText(string text, Point location, Contracts.FontStyle font, Color color, Contracts.HorizontalAlignment horizontalAlignment = Contracts.HorizontalAlignment.Left, Contracts.VerticalAlignment verticalAlignment = Contracts.VerticalAlignment.Top, double? maxTextWidth = null, double? maxTextHeight = null)
		{
			double scaledSize = TransformSize(font.Size * GetFactor(font));
			Teigha.Colors.Color current = Teigha.Colors.Color.FromColor(color.ToDrawingColor());
			ObjectId style = GetFontStyle(font);
			Contracts.IFormattedText formattedText = textCachingService.GetFormattedText(text, font, color, horizontalAlignment, maxTextWidth);

			Point p = new Point(location.X, location.Y + font.Size);
			p.Y -= formattedText.Height;

			double offset = 0;

			foreach (Contracts.FormattedTextLineFragment line in formattedText.FormattedLines)
			{
				// Exceeds max text height
				if (maxTextHeight != null)
				{
					if (offset + line.Size.Height > maxTextHeight)
					{
						break;
					}
				}

				// Line fragments hold start and length indices into the original text; trailing
				// CR/LF is trimmed so it is not written into the DXF text.
				string lineText = text.Substring(line.TextStartIndex, line.TextLength);
				Point actualLocation = p;

				if (maxTextWidth != null)
				{
					switch (horizontalAlignment)
					{
						case Contracts.HorizontalAlignment.Center:
							actualLocation = new Point(p.X + ((double) maxTextWidth - line.Size.Width) / 2, p.Y);
							break;

						case Contracts.HorizontalAlignment.Right:
							actualLocation = new Point(p.X + ((double) maxTextWidth - line.Size.Width), p.Y);
							break;
					}
				}

				DrawSingleLine(lineText.TrimEnd('\r', '\n'), actualLocation, scaledSize, current, style);
				p.Y += line.Size.Height;
				offset += line.Size.Height;
			}
		}
        #endregion

		/// <summary>
		/// The geometry wrapper receives this context, so its shapes pass through the same
		/// transforms and database.
		/// </summary>
		public override StreamGeometryWrapper CreateStreamGeometry()
		{
			return new DxfStreamGeometryWrapper(this);
		}

		/// <summary>
		/// Ends the transaction opened in the constructor; call it after all drawing and before
		/// Dispose.
		/// </summary>
		public void Commit()
		{
			tran.Commit();
		}

		/// <summary>
		/// Disposes the opened table and block records before the transaction that opened them.
		/// </summary>
		public void Dispose()
		{
			textStyle.Dispose();
			blockRecord.Dispose();
			tran.Dispose();
		}

		public override bool IsPdf
		{
			get { return false; }
		}

		/// <summary>
		/// Marks this as an export-only, non-screen, non-PDF context.
		/// </summary>
		public override bool IsExport
		{
			get { return true; }
		}

		public override bool SupportsClipping
		{
			get { return false; }
		}

		public override bool IsWpf
		{
			get { return false; }
		}

		public override bool IsScreen
		{
			get { return false; }
		}

		public override bool IsSnap
		{
			get { return false; }
		}
	}
}
