/*
 * Tags an SVG element with its layer index as a data-layerIndex attribute, returning the writer
 * for chaining.
 */
namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
	internal static class PcbDrawingSvgData
	{
		public const string LayerIndexDataKey = "layerIndex";

		public static SvgWriter WriteLayer(this SvgWriter writer, string layer)
		{
			writer.WriteAttributeData(LayerIndexDataKey, layer);
			return writer;
		}
	}
}
