/*
 * Mutable value type grouping an arc's center point, two angles, radius and a large-arc flag; the
 * constructor assigns each field directly from its argument.
 */
using System.Windows;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation
{
    public struct ArcInfo
    {
        public Point Center;
        public double Angle1;
        public double Angle2;
        public double Radius;
        public bool IsLarge;

        public ArcInfo(Point center, double angle1, double angle2, double radius, bool isLarge)
        {
            Center = center;
            Angle1 = angle1;
            Angle2 = angle2;
            Radius = radius;
            IsLarge = isLarge;
        }
    }
}
