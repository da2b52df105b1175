/*
 * Builds a FillStyle with a solid pattern in the given colour.
 */
using System.Windows.Media;
using Melnotro.Designer.PcbDrawing.Contracts;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
    internal static class SolidFill
    {
        public static FillStyle Of(Color color)
        {
            return new FillStyle
            {
                Color = color,
                Pattern = Contracts.FillPattern.Solid
            };
        }
    }
}
