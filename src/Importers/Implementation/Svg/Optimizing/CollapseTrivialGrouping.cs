/*
 * Replaces each group that has exactly one child with that child, folding the group's transform
 * into it. Recursion runs before the check, so a chain such as g1(g2(path)) first becomes g1(path)
 * and then just path.
 */
using Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg.Optimizing
{
	internal static class CollapseTrivialGroupingOptimization
	{
		public static void Perform(SvgContainer container)
		{
			for (int i = 0; i < container.Children.Count; i++)
			{
				if (!(container.Children[i] is SvgContainer child))
				{
					continue;
				}

				Perform(child);

				if (!(child is SvgGroup group))
				{
					continue;
				}

				if (group.Children.Count != 1)
				{
					continue;
				}

				if (!TryApplyAttributes(group, group.Children[0]))
				{
					continue;
				}

				container.Children[i] = group.Children[0];
			}
		}

		/// <summary>
		/// Refuses groups that carry an Id, mask, clip path or layer index, since replacing the
		/// group would drop those.
		/// </summary>
		private static bool TryApplyAttributes(SvgGroup src, SvgElement dst)
		{
			if (src.Id != null || src.Mask != null || src.ClipPath != null || src.LayerIndex != null)
			{
				return false;
			}

			dst.CombineTransforms(src);
			return true;
		}
	}
}
