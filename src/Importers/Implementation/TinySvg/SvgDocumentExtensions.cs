/*
 * Depth-first, pre-order walks over the element tree; both are lazy through yield return.
 */
using System.Collections.Generic;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public static class SvgDocumentExtensions
    {
        /// <summary>
        /// Yields every descendant of the container, each parent before its own children, but not
        /// the container itself.
        /// </summary>
        public static IEnumerable<SvgElement> ChildrenFlatten(this SvgContainer container)
        {
            foreach (SvgElement child in container.Children)
            {
                yield return child;
                if (child is SvgContainer childContainer)
                {
                    foreach (SvgElement element in childContainer.ChildrenFlatten())
                    {
                        yield return element;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the element and its descendants, except those for which skip is true; skip is
        /// called once for each visited element. A skipped container's children are still visited
        /// unless skipChildren is true, while the children of a kept container are always visited.
        /// </summary>
        public static IEnumerable<SvgElement> TraverseElements(this SvgElement element, 
            System.Predicate<SvgElement> skip, bool skipChildren)
        {
            var skipElement = skip(element);
            if (!skipElement)
            {
                yield return element;
            }
            if (element is SvgContainer container &&
                (!skipElement || !skipChildren))
            {
                foreach (SvgElement child in container.Children)
                {
                    foreach (SvgElement childElement in TraverseElements(child, skip, skipChildren))
                    {
                        yield return childElement;
                    }
                }
            }
        }
    }
}
