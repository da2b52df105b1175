// Stand-in for the drawing API of the host, Melnotro Designer: the drawing context that items draw on, and its styles.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Melnotro.Designer.PcbDrawing.Contracts
{
	public abstract class DrawingContextWrapper
	{
		private class TransformScope : IDisposable
		{
			private readonly DrawingContextWrapper owner;

			public TransformScope(DrawingContextWrapper owner)
			{
				this.owner = owner;
			}

			public void Dispose()
			{
				owner.PopTransformInScope();
			}
		}

		public abstract bool IsScreen { get; }

		public abstract bool IsExport { get; }

		public abstract bool IsPdf { get; }

		public abstract bool IsSnap { get; }

		public abstract bool SupportsClipping { get; }

		public abstract bool IsWpf { get; }

		public IDisposable PushTransform(Transform transform)
		{
			PushTransformInScope(transform);
			return new TransformScope(this);
		}

		public IDisposable PushTranslateTransform(Point offset)
		{
			PushTranslateTransformInScope(offset.X, offset.Y);
			return new TransformScope(this);
		}

		// Layers and stencils are drawn by the host's own contexts; a context that keeps no layers ignores them.
		public virtual void SetLayer(uint layerIndex, bool stencilInverted = false)
		{
		}

		public virtual void StartDrawingStencil()
		{
		}

		public virtual void StartDrawingVisible()
		{
		}

		public abstract StreamGeometryWrapper CreateStreamGeometry();

		public abstract void DrawArc(Rect rect, double startAngle, double sweepAngle, LineStyle lineStyle, FillStyle fillStyle);

		public abstract void DrawBitmap(Rect rect, System.Drawing.Bitmap bitmap);

		public abstract void DrawLine(Point p1, Point p2, LineStyle lineStyle, PenLineCap startLineCap = PenLineCap.Round, PenLineCap endLineCap = PenLineCap.Round);

		public abstract void DrawRectangle(Rect rect, LineStyle lineStyle, FillStyle fillStyle);

		public abstract void DrawRoundedRectangle(Rect rect, Size radius, LineStyle lineStyle, FillStyle fillStyle);

		public abstract void DrawText(string text, Point location, FontStyle font, Color color, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Top, double? maxTextWidth = null, double? maxTextHeight = null);

		public abstract void PushClip(StreamGeometryWrapper clip);

		public abstract void PopClip();

		protected abstract void PushTransformInScope(Transform transform);

		protected abstract void PushTranslateTransformInScope(double x, double y);

		protected abstract void PushRotateTransformInScope(double angleInDegrees, double centerX, double centerY);

		protected abstract void PushScaleTransformInScope(double x, double y);

		protected abstract void PopTransformInScope();
	}

	public abstract class StreamGeometryWrapper
	{
		public abstract void BeginFigure(Point startPoint, bool isFilled, bool isClosed);

		public abstract void LineTo(Point point, bool isStroked, bool isSmoothJoin);

		public abstract void ArcTo(Point point, double radius, bool isLargeArc, SweepDirection sweepDirection, bool isSmoothJoin);

		public abstract void AddEllipse(Point center, Size radius, bool isFilled);

		public abstract void Draw(LineStyle lineStyle, FillStyle fillStyle);
	}

	public class LineStyle
	{
		public LineStyle()
		{
		}

		public LineStyle(LineStyle other, double thicknessScale)
		{
			Color = other.Color;
			Thickness = other.Thickness * thicknessScale;
			DashPattern = other.DashPattern;
		}

		public Color Color { get; set; }

		public double Thickness { get; set; }

		// Dash and gap lengths in line widths.
		public double[] DashPattern { get; set; }
	}

	public enum FillPattern
	{
		Solid,
		Cross,
		DiagonalCross
	}

	public class FillStyle
	{
		public Color Color { get; set; }

		public FillPattern Pattern { get; set; }

		public Color HatchBackColor { get; set; }

		public double HatchLineThickness { get; set; }

		public double HatchSpacingScale { get; set; }

		// Degrees.
		public double Rotation { get; set; }

		public FillStyle Clone()
		{
			return (FillStyle)MemberwiseClone();
		}

		public override bool Equals(object obj)
		{
			return obj is FillStyle other && Color == other.Color && Pattern == other.Pattern && HatchBackColor == other.HatchBackColor &&
				HatchLineThickness == other.HatchLineThickness && HatchSpacingScale == other.HatchSpacingScale && Rotation == other.Rotation;
		}

		public override int GetHashCode()
		{
			return Color.GetHashCode() ^ Pattern.GetHashCode() ^ HatchBackColor.GetHashCode() ^ HatchLineThickness.GetHashCode() ^ HatchSpacingScale.GetHashCode() ^ Rotation.GetHashCode();
		}
	}

	[Flags]
	public enum FontDecorationFlags
	{
		None = 0,
		Bold = 1,
		Italic = 2,
		Underline = 4,
		Strikethrough = 8
	}

	public class FontStyle
	{
		public string FamilyName { get; set; }

		public double Size { get; set; }

		public FontDecorationFlags Decorations { get; set; }

		public bool IsBold()
		{
			return Decorations.HasFlag(FontDecorationFlags.Bold);
		}

		public bool IsItalic()
		{
			return Decorations.HasFlag(FontDecorationFlags.Italic);
		}
	}

	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right
	}

	public enum VerticalAlignment
	{
		Top,
		Bottom
	}

	public interface IFormattedText
	{
		double Height { get; }

		// From the top of the first line to its baseline.
		double Baseline { get; }

		IReadOnlyList<FormattedTextLineFragment> FormattedLines { get; }
	}

	public class FormattedTextLineFragment
	{
		public FormattedTextLineFragment(int textStartIndex, int textLength, Size size)
		{
			TextStartIndex = textStartIndex;
			TextLength = textLength;
			Size = size;
		}

		public int TextStartIndex { get; }

		public int TextLength { get; }

		public Size Size { get; }
	}

	public static class WpfColorExtension
	{
		public static System.Drawing.Color ToDrawingColor(this Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
		}
	}
}
