/*
 * Removes groups left with no children, working bottom-up: g1(g2()) loses g2 first, then g1
 * itself. Containers that are not groups are never removed, and i stays put after a removal.
 */
using Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg.Optimizing
{
	internal static class RemoveEmptyGroupsOptimization
	{
		public static void Perform(SvgContainer container)
		{
			int i = 0;
			while (i < container.Children.Count)
			{
				if (!(container.Children[i] is SvgContainer child))
				{
					i++;
					continue;
				}

				Perform(child);

				if (!(child is SvgGroup group))
				{
					i++;
					continue;
				}

				if (group.Children.Count != 0)
				{
					i++;
					continue;
				}

				container.Children.RemoveAt(i);
			}
		}
	}
}
