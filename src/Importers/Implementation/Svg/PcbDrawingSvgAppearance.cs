using System.Windows;
using System.Windows.Media;
using Melnotro.Designer.PcbDrawing.Contracts;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
    internal static class PcbDrawingSvgAppearance
    {
        /// <summary>
        /// A magic constant required to make SVG objects look the same on drawing surface and in TDPWizard.
        /// This amendment still does not resolve the difference between associated SVG fill pattern and drawing fill pattern when zooming,
        ///   but should at least look the same in the circuit view.
        /// Complains to the developer of WpfTestDriveSvgSurface whose values are used inside.
        /// </summary>
        private const double PatternSvgToScreenFitMagicFactor = 1.35;

        //used to amend items with too-wide lines (greater than a pixel) that result in visual artefacts
        private const double PageContourLineWidth = 0.5;
        private static readonly Color PageContourColor = Color.FromArgb(255, 0, 0, 0);


        /// <summary>
        /// White page with a thin black outline.
        /// </summary>
        public static void DrawPageContour(SvgWriter writer, Rect rect)
        {
            writer.WriteStartRectangle(rect)
                .WriteAttributeLineStyle(PageContourColor, PageContourLineWidth)
                .WriteAttributeFill(Colors.White)
                .CloseElement();
        }

        public static SvgWriter WriteFillPattern(SvgWriter writer, FillStyle fillStyle)
        {
            // The pattern tile is 2×2 units, so the scale is halved; HatchSpacingScale 4 gives 4 /
            // 2 × 1.35 = 2.7.
            var bounds = new Rect(0, 0, 2.0, 2.0);
            writer.WriteAttributeRect(bounds);

            WritePatternTransform(writer,
                fillStyle.HatchSpacingScale / 2 * PatternSvgToScreenFitMagicFactor,
                -fillStyle.Rotation);

            // The background rectangle is written only when it is not fully transparent; other
            // patterns write just this background.
            if (fillStyle.HatchBackColor.A != 0)
            {
                writer.WriteStartRectangle(bounds);
                writer.WriteAttributeFill(fillStyle.HatchBackColor);
                writer.CloseElement();
            }

            switch (fillStyle.Pattern)
            {
                case FillPattern.DiagonalCross:
                    // Shifted copies of each diagonal, clipped to the tile, give two lines per
                    // direction in every tile.
                    writer.WriteFillPatternPath("M -1,1 1,3", fillStyle);
                    writer.WriteFillPatternPath("M 1,-1 3,1", fillStyle);
                    writer.WriteFillPatternPath("M 0,0 2,2", fillStyle);
                    writer.WriteFillPatternPath("M -1,1 1,-1", fillStyle);
                    writer.WriteFillPatternPath("M 1,3 3,1", fillStyle);
                    writer.WriteFillPatternPath("M 0,2 2,0", fillStyle);
                    break;
                case FillPattern.Cross:
                    writer.WriteFillPatternPath("M 0,2 2,0", fillStyle);
                    writer.WriteFillPatternPath("M 0,0 2,2", fillStyle);
                    break;
            }
            return writer;
        }

        private static void WriteFillPatternPath(this SvgWriter writer, string path, FillStyle fillStyle)
        {
            // patternTransform scales strokes too, so thickness is divided by the scale; a scale
            // near zero counts as 1 to avoid dividing by zero.
            var scale = System.Math.Abs(fillStyle.HatchSpacingScale) > 0.000000000001
                ? fillStyle.HatchSpacingScale
                : 1;
            var thickness = fillStyle.HatchLineThickness / scale;
            writer.WriteStartPath(path);
            writer.WriteAttributeLineStyle(fillStyle.Color, thickness * PatternSvgToScreenFitMagicFactor);
            writer.WriteAttributeFill(fillStyle.HatchBackColor);
            writer.CloseElement();
        }

        private static void WritePatternTransform(SvgWriter writer, double scale, double rotationDegrees)
        {
            var rotation = rotationDegrees.ToSvgString();
            var scaleString = scale.ToSvgString();
            writer.WriteAttributeString("patternTransform", $"rotate({rotation}) scale({scaleString} {scaleString})");
        }
    }
}
