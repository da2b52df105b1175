/*
 * Base for elements that hold child elements; it writes each child, in list order, as content
 * between the element's own start and end.
 */
using System.Collections.Generic;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public abstract class SvgContainer : SvgElement
    {
        protected SvgContainer(SvgDocument document, string id = null)
            : base(document, id)
        {
            Children = new List<SvgElement>();
        }

        public List<SvgElement> Children { get; }

        protected override void WriteContent(SvgWriter writer)
        {
            if (Children != null)
            {
                foreach (SvgElement child in Children)
                {
                    child.WriteTo(writer);
                }
            }
        }
    }
}
