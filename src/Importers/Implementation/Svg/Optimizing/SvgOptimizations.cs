/*
 * Runs the passes in a fixed order, with path merging last, so paths made adjacent by collapsing
 * or removing groups can still be joined.
 */
using Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg.Optimizing
{
	public static class SvgOptimizations
	{
		public static void Perform(SvgDocument svg)
		{
			MergeGroupsOptimization.Perform(svg);
			CollapseTrivialGroupingOptimization.Perform(svg);
			RemoveEmptyGroupsOptimization.Perform(svg);
			MergePathsOptimization.Perform(svg);
		}
	}
}
