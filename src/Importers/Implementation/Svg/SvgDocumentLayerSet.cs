using Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg;
using System.Collections.Generic;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
    /// <summary>
    /// A container for all SvgDocumentLayer objects registered in SvgDocument.
    /// </summary>
    internal class SvgDocumentLayerSet : IEnumerable<SvgDocumentLayer>
    {
        private readonly SvgDocument document;
        private readonly Dictionary<uint, SvgDocumentLayer> layers = new Dictionary<uint, SvgDocumentLayer>();

        //Undocumented duplication of uint layers.
        //This solution is intended as a preliminary patch of the issue with SVG not displaying drawing objects, such as footprints, on non-copper, non-special layers
        //These layers are being imported as uint's, but the need to render the document is not launching the corresponding writing context for them, which causes the layer not being displayed
        //Discussed in PCB-67346, PCB-68531
        private readonly Dictionary<string, SvgDocumentLayer> layersStrKey = new Dictionary<string, SvgDocumentLayer>();

        public SvgDocumentLayerSet(SvgDocument document)
        {
            this.document = document;
        }

        public bool TryGet(uint layerIndex, out SvgDocumentLayer layer)
        {
            return layers.TryGetValue(layerIndex, out layer);
        }

        public bool TryGet(string layerIndex, out SvgDocumentLayer layer)
        {
            return layersStrKey.TryGetValue(layerIndex, out layer);
        }

        public SvgDocumentLayer GetOrCreate(uint layerIndex, bool stencilInverted)
        {
            if (layers.TryGetValue(layerIndex, out var layer))
            {
                return layer;
            }
            else
            {
                layer = new SvgDocumentLayer(document, layerIndex, stencilInverted);
                layers.Add(layerIndex, layer);
                layersStrKey.Add(layerIndex.ToString(), layer);
                return layer;
            }
        }

        public IEnumerator<SvgDocumentLayer> GetEnumerator() => layers.Values.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
