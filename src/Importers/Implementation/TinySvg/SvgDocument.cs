/*
 * Root svg element that owns the shared state of one drawing: the id dictionary, the font cache
 * and the fill patterns that primitives register while they are written. Pattern keys are
 * collected while the children are written, so WriteEnd emits the defs block after all content and
 * then closes the document. SaveToFile and WriteTo(XmlWriter) both end in the inherited
 * WriteTo(SvgWriter).
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Melnotro.Designer.PcbDrawing.Contracts;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public class SvgDocument : SvgContainer
    {
        /// <summary>
        /// Maps each non-solid fill style to its pattern id. GetFillStyleKey fills it and
        /// WriteDocumentStyles reads it.
        /// </summary>
        private readonly Dictionary<FillStyle, string> fillStyles =
            new Dictionary<FillStyle, string>();

        internal SvgIdDictionary IdDictionary { get; } = new SvgIdDictionary();

        /// <summary>
        /// The root passes a null document to its base, so its own Document property is null.
        /// </summary>
        public SvgDocument(Size drawingSize)
            : base(null, null)
        {
            Fonts = new SvgFontFaceCache();
            DrawingSize = drawingSize;
        }

        public SvgFontFaceCache Fonts { get; }

        public Size DrawingSize { get; }

        /// <summary>
        /// Returns the pattern id for this fill, creating a new unique id from "pattern" the first
        /// time the fill is seen. Lookups use FillStyle's own equality, and the stored key is the
        /// result of Clone rather than the caller's instance.
        /// </summary>
        public string GetFillStyleKey(FillStyle fillStyle)
        {
            if (!fillStyles.TryGetValue(fillStyle, out string fillStyleKey))
            {
                fillStyleKey = IdDictionary.GetNextUnique("pattern");
                fillStyles.Add(fillStyle.Clone(), fillStyleKey);
            }
            return fillStyleKey;
        }

        public void SaveToFile(string fileName)
        {
            var settings = new System.Xml.XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                Indent = true
            };
            using (var xmlWriter = System.Xml.XmlWriter.Create(fileName, settings))
            {
                WriteTo(xmlWriter);
            }
        }

        public void WriteTo(System.Xml.XmlWriter xmlWriter)
        {
            // disposeWriterOnSelfDisposing is passed as false; in SaveToFile the XmlWriter is
            // disposed by that method's own using block.
            using (var writer = new SvgWriter(xmlWriter, disposeWriterOnSelfDisposing: false))
            {
                WriteTo(writer);
            }
        }

        protected override void WriteStart(SvgWriter writer)
        {
            writer.WriteStartSvg();
            writer.WriteAttributeSize(DrawingSize);
        }

        protected override void WriteEnd(SvgWriter writer)
        {
            WriteDocumentStyles(writer);
            // Close 'svg' element
            writer.WriteEndSvg();
            writer.CloseDocument();
        }

        private void WriteDocumentStyles(SvgWriter writer)
        {
            // The defs element is skipped when there are no patterns and no font needs a
            // definition.
            if (fillStyles.Count <= 0 && !Fonts.Any(writer.RequiresDefinition))
            {
                return;
            }
            writer.WriteStartDefines();
            foreach (var fillStyle in fillStyles)
            {
                writer.WriteStartFillPatternDefinition(fillStyle.Value, fillStyle.Key);
                PcbDrawingSvgAppearance.WriteFillPattern(writer, fillStyle.Key);
                // End of the pattern group
                writer.CloseElement();
            }
            foreach (var fontFace in Fonts)
            {
                if (writer.RequiresDefinition(fontFace))
                {
                    writer.WriteFontFaceStyle(fontFace);
                }
            }
            // Close 'defines' element
            writer.CloseElement();
        }
    }
}
