/*
 * Merges runs of adjacent sibling groups that have the same attributes into the first group of the
 * run. Because i does not advance after a merge, [A, B, C] with matching attributes becomes [A]
 * holding the children of all three. Only the absorbed group is processed recursively before its
 * children are moved.
 */
using Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg.Optimizing
{
	internal class MergeGroupsOptimization
	{
		public static void Perform(SvgContainer container)
		{
			int i = 0;
			while (i < container.Children.Count - 1)
			{
				SvgElement first = container.Children[i];
				SvgElement second = container.Children[i + 1];

				if (first is SvgGroup firstGroup)
				{
					if ((second is SvgGroup secondGroup) && SvgGroup.HaveSameAttributes(firstGroup, secondGroup))
					{
						Perform(secondGroup);

						firstGroup.Children.AddRange(secondGroup.Children);

						container.Children.RemoveAt(i + 1);

						continue;
					}
				}

				i++;
			}
		}
	}
}
