/*
 * Path primitive whose path data is formatted from its SvgPathGeometry when the element starts.
 */
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public class SvgPath : SvgPrimitive
    {
        public SvgPath(SvgDocument document, SvgPathGeometry geometry, string id = null)
            : base(document, id)
        {
            Geometry = geometry;
        }

        public SvgPathGeometry Geometry { get; }

        protected override void WriteStart(SvgWriter writer)
        {
            string geometryFormatted = Geometry.GetFormatted();
            writer.WriteStartPath(geometryFormatted);
        }

        protected override void WriteEnd(SvgWriter writer)
        {
            writer.CloseElement();
        }

        /// <summary>
        /// Compares every attribute the path writes, with Id and transform compared as exact
        /// strings and mask and clip path by reference. The geometry is not compared, so two paths
        /// with different shapes can still match.
        /// </summary>
        public static bool HaveSameAttributes(SvgPath path1, SvgPath path2)
        {
            return path1.Id == path2.Id &&
                   path1.LayerIndex == path2.LayerIndex &&
                   path1.TransformsFormatted == path2.TransformsFormatted &&
                   path1.Mask == path2.Mask &&
                   path1.ClipPath == path2.ClipPath &&
                   path1.FillStyle == path2.FillStyle &&
                   path1.LineStyle == path2.LineStyle &&
                   path1.LineCapStyle == path2.LineCapStyle;
        }
    }
}
