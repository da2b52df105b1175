#nullable enable

using Melnotro.Designer.PcbDrawing.Contracts;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg;
using System.Windows;
using System.Windows.Media;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
    /// <summary>
    /// Encompasses all information that needs to be kept about a layer of a SvgDocument while drawing it.
    /// </summary>
    internal class SvgDocumentLayer
    {
        private static readonly Color SvgMaskOpaqueColor = Colors.White;
        private static readonly Color SvgMaskTransparentColor = Colors.Black;

        private readonly SvgDocument document;
        private SvgDocumentWriter? maskWriter;

        public SvgDocumentLayer(SvgDocument document, uint layerIndex, bool stencilInverted)
        {
            this.document = document;
            this.LayerIndex = layerIndex;
            this.StencilInverted = stencilInverted;
        }

        public uint LayerIndex { get; }

        public bool StencilInverted { get; }

        public SvgMask? Mask { get; private set; }

        /// <summary>
        /// Gets or creates the writer that's used to draw into the svg layer mask.
        /// </summary>
        /// <param name="drawingExtents">The overall extents of the drawing, used to draw the mask if it is inverted.</param>
        public SvgDocumentWriter GetMaskWriter(Rect drawingExtents)
        {
            if (Mask is null)
            {
                document.IdDictionary.RegisterAndEnsureUnique($"layer{LayerIndex}mask", out var maskName);
                Mask = new SvgMask(document, maskName);
                maskWriter = new SvgDocumentWriter(Mask);
                if (StencilInverted)
                {
                    drawingExtents.Inflate(drawingExtents.Size);
                    maskWriter.WriteRectangle(drawingExtents, null, SolidFill.Of(SvgMaskOpaqueColor), null);
                    maskWriter.OverridingColor = SvgMaskTransparentColor;
                }
            }
            return maskWriter!;
        }

        /// <summary>
        /// Drawing mode (draw to the surface or the mask)
        /// </summary>
        public SvgDrawingMode CurrentDrawingMode { get; set; }
    }
}
