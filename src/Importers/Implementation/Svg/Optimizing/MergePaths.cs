/*
 * Joins directly adjacent sibling paths with the same attributes by appending their geometry to
 * the first path, at every container level. For example, [p1, p2, g, p3] becomes [p1+p2, g, p3]: g
 * breaks the run, and p3 is only compared with later paths.
 */
using System.Linq;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg.Optimizing
{
	internal static class MergePathsOptimization
	{
		/// <summary>
		/// Merges adjacent path elements with the same attributes
		/// </summary>
		public static void Perform(SvgContainer container)
		{
			Optimize(container);

			foreach (var child in container.Children.OfType<SvgContainer>())
			{
				Perform(child);
			}
		}

		private static void Optimize(SvgContainer container)
		{
			SvgPath previousPath = null;
			int i = 0;
			while (i < container.Children.Count)
			{
				SvgElement child = container.Children[i];
				SvgPath path = child as SvgPath;
				if (path != null)
				{
					if ((previousPath != null) && SvgPath.HaveSameAttributes(previousPath, path))
					{
						previousPath.Geometry.Append(path.Geometry);
						container.Children.RemoveAt(i);
						continue;
					}
				}

				// A non-path child sets previousPath to null, so paths separated by any other
				// element are never joined.
				previousPath = path;
				i++;
			}
		}
	}
}
