/*
 * Base of every SVG node. It holds id, mask, clip-path, layer and transform settings, and writes
 * itself in a fixed order through abstract and virtual hooks: start, attributes, content, end.
 * Transforms build up as one space-separated string in call order. The mask and clip-path
 * attributes refer to other elements by their Id.
 */
using System.Windows;
using System.Windows.Media;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public abstract class SvgElement
    {
        protected abstract void WriteStart(SvgWriter writer);

        protected abstract void WriteContent(SvgWriter writer);

        protected abstract void WriteEnd(SvgWriter writer);

        protected SvgElement(SvgDocument document, string id = null)
        {
            Document = document;
            Id = id;
        }

        public SvgDocument Document { get; }

        public string Id { get; }

        public SvgMask Mask { get; set; }

        public SvgClipPath ClipPath { get; set; }

        public string LayerIndex { get; set; }

        /// <summary>
        /// Space-separated transform list in the order of the calls. It may start with a space,
        /// which is trimmed when written.
        /// </summary>
        public string TransformsFormatted { get; private set; }

        /// <summary>
        /// Puts the parent's transforms before this element's own, e.g. parent "A" and own "B" give
        /// "A B". A null side adds nothing, so two nulls give an empty string.
        /// </summary>
        public void CombineTransforms(SvgElement parent)
        {
            TransformsFormatted = (parent.TransformsFormatted?.Trim() + " " + TransformsFormatted?.Trim()).Trim();
        }

        /// <summary>
        /// WriteEnd sits in finally, so the element is closed even when writing its attributes or
        /// content throws, as it does for a mask with an empty Id.
        /// </summary>
        protected internal void WriteTo(SvgWriter writer)
        {
            WriteStart(writer);
            try
            {
                WriteAttributes(writer);
                WriteContent(writer);
            }
            finally
            {
                WriteEnd(writer);
            }
        }

        /// <summary>
        /// Each transform call appends to the list, so calling Translate and then Scale lists the
        /// translate first.
        /// </summary>
        public void Translate(double x, double y)
        {
            string transform = SvgWriter.FormatTranslate(x, y);
            TransformsFormatted += " " + transform;
        }

        public void Scale(double x, double y)
        {
            string transform = SvgWriter.FormatScale(x, y);
            TransformsFormatted += " " + transform;
        }

        public void Rotate(double angleDegrees, double centerX, double centerY)
        {
            string transform = SvgWriter.FormatRotate(angleDegrees, centerX, centerY);
            TransformsFormatted += " " + transform;
        }
        
        public void Transform(Matrix matrix)
        {
            string transform = SvgWriter.FormatTransform(matrix);
            TransformsFormatted += " " + transform;
        }

        /// <summary>
        /// Subclasses that add attributes call this first, as SvgPrimitive does. Id and transform
        /// are skipped when blank, the layer only when it is null or empty.
        /// </summary>
        protected virtual void WriteAttributes(SvgWriter writer)
        {
            if (!string.IsNullOrWhiteSpace(Id))
            {
                writer.WriteAttributeString("id", Id);
            }
            if (!string.IsNullOrWhiteSpace(TransformsFormatted))
            {
               writer.WriteAttributeTransform(TransformsFormatted.Trim());
            }
            if (!string.IsNullOrEmpty(LayerIndex))
            {
                PcbDrawingSvgData.WriteLayer(writer, LayerIndex);
            }
            // A set Mask or ClipPath must have a non-blank Id, because only the Id is written;
            // otherwise InvalidOperationException is thrown.
            if (Mask != null)
            {
                if (string.IsNullOrWhiteSpace(Mask.Id))
                {
                    throw new System.InvalidOperationException("Mask Id is empty. Cannot reference the mask.");
                }
                else
                {
                    writer.WriteMaskReference(Mask.Id);
                }
            }
            if (ClipPath != null)
            {
                if (string.IsNullOrWhiteSpace(ClipPath.Id))
                {
                    throw new System.InvalidOperationException("ClipPath Id is empty. Cannot reference the clip-path.");
                }
                else
                {
                    writer.WriteAttributeClipPath(ClipPath.Id);
                }
            }
        }
    }
}
