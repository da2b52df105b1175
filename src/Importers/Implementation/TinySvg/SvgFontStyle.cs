/*
 * Immutable bundle of a font face, a size and decoration flags, all set once in the constructor.
 */
using Melnotro.Designer.PcbDrawing.Contracts;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public class SvgFontStyle
    {
        public SvgFontStyle(SvgFontFace fontFace, double size, FontDecorationFlags decorations)
        {
            FontFace = fontFace;
            Size = size;
            Decorations = decorations;
        }

        public SvgFontFace FontFace { get; }

        public double Size { get; }

        public FontDecorationFlags Decorations { get; }
    }
}
