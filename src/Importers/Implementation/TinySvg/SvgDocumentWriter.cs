/*
 * Builds an SVG element tree by adding primitives to whichever container is on top of a stack,
 * starting from the element given to the constructor. StartGroup and StartClipPath add a container
 * and make it current; EndGroup and EndClipPath pop it again and check that the container type
 * matches, so start and end calls must pair up in nesting order. When OverridingColor is set,
 * every stroke and fill written is recoloured to it.
 */
#nullable enable

using Melnotro.Designer.PcbDrawing.Contracts;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Rect = System.Windows.Rect;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public class SvgDocumentWriter
    {
        private readonly SvgDocument document;
        /// <summary>
        /// The bottom entry is the element the writer was created with, and it is never popped.
        /// </summary>
        private readonly Stack<SvgContainer> currentContainer;

        public SvgDocumentWriter(SvgContainer element)
        {
            // If the root is itself a document it is used directly; otherwise the element's owning
            // document is used, for ids and fonts.
            document = element as SvgDocument ?? element.Document;
            currentContainer = new Stack<SvgContainer>();
            currentContainer.Push(element);
        }

        public Color? OverridingColor { get; set; }

        /// <summary>
        /// The group is added to the current container before it becomes current, so it nests
        /// inside whatever was open.
        /// </summary>
        public SvgGroup StartGroup(string? id = null)
        {
            var group = new SvgGroup(document, id);
            AddElement(group);
            currentContainer.Push(group);
            return group;
        }

        public void EndGroup()
        {
            // A count of one means only the root is left, and ending it would leave the writer
            // with nowhere to add elements.
            if (currentContainer.Count <= 1)
            {
                throw new InvalidOperationException(
                    "Cannot end writing document root element, or there is either no container element to end at all.");
            }

            var container = currentContainer.Peek();
            // Ending a group while a clip path is open throws, which enforces correctly nested
            // start and end calls.
            if (container is not SvgGroup)
            {
                throw new InvalidOperationException(
                    $"Current element {container} is not a group.");
            }

            currentContainer.Pop();
        }

        public SvgClipPath StartClipPath()
        {
            // Each clip path gets a fresh id such as "clip1", "clip2", so elements can refer to
            // it.
            var id = document.IdDictionary.GetNextUnique("clip");
            var path = new SvgClipPath(document, id);
            AddElement(path);
            currentContainer.Push(path);
            return path;
        }

        public void EndClipPath()
        {
            if (currentContainer.Count <= 1)
            {
                throw new InvalidOperationException(
                    $"Cannot end writing document root element, or there is either no container element to end at all.");
            }

            var container = currentContainer.Peek();
            if (container is not SvgClipPath)
            {
                throw new InvalidOperationException(
                    $"Current element {container} is not a clip-path.");
            }

            currentContainer.Pop();
        }

        public SvgImage WriteImage(Rect rect, System.Drawing.Bitmap bitmap, string? layerIndex)
        {
            var image = new SvgImage(document, rect, bitmap) { LayerIndex = layerIndex };
            AddElement(image);
            return image;
        }

        public SvgEllipse WriteEllipse(
            System.Windows.Point center, Size size,
            LineStyle? lineStyle, FillStyle? fillStyle,
            string? layerIndex)
        {
            var ellipse = new SvgEllipse(document, center, size)
            {
                LineStyle = GetLine(lineStyle),
                FillStyle = GetFill(fillStyle),
                LayerIndex = layerIndex,
            };
            AddElement(ellipse);
            return ellipse;
        }

        /// <summary>
        /// Writes a line element.
        /// </summary>
        /// <param name="capStyle">Has not been added directly to LineStyle, because line style is being copied between background and foreground contexts. Moving cap style out from line style is easier than amending obsolete drawer with more parameters.</param>
        public SvgLine WriteLine(
            System.Windows.Point p1, System.Windows.Point p2,
            LineStyle? lineStyle, SvgLineCapStyle capStyle,
            string? layerIndex, string? id = null)
        {
            var line = new SvgLine(document, p1, p2, id)
            {
                LineStyle = GetLine(lineStyle),
                LineCapStyle = capStyle,
                LayerIndex = layerIndex,
            };
            AddElement(line);
            return line;
        }

        public SvgRectangle WriteRectangle(Rect rect, LineStyle? lineStyle, FillStyle? fillStyle, string? layerIndex)
        {
            // A zero radius gives a rectangle with square corners.
            return WriteRectangle(rect, new Size(0, 0), lineStyle, fillStyle, layerIndex);
        }

        public SvgRectangle WriteRectangle(Rect rect, Size radius, LineStyle? lineStyle, FillStyle? fillStyle, string? layerIndex)
        {
            var rectangle = new SvgRectangle(document, rect, radius)
            {
                LineStyle = GetLine(lineStyle),
                FillStyle = GetFill(fillStyle),
                LayerIndex = layerIndex,
            };
            AddElement(rectangle);
            return rectangle;
        }

        public SvgText WriteText(string text,
            System.Windows.Point location,
            Contracts.HorizontalAlignment horizontalAlignment,
            Contracts.FontStyle font,
            FillStyle? fillStyle,
            string? layerIndex)
        {
            // The font face is looked up by family name in the document's font collection, and
            // size and decorations are carried over.
            var fontData = new SvgFontStyle(document.Fonts.GetFontFace(font.FamilyName),
                font.Size, font.Decorations);
            var textElement = new SvgText(document, text,
                location, horizontalAlignment, fontData)
            {
                FillStyle = GetFill(fillStyle),
                LayerIndex = layerIndex,
            };
            AddElement(textElement);
            return textElement;
        }

        public SvgPath WritePath(SvgPathGeometry geometry,
            LineStyle? lineStyle, FillStyle? fillStyle,
            string? layerIndex, SvgLineCapStyle? lineCapStyle)
        {
            var path = new SvgPath(document, geometry)
            {
                LineStyle = GetLine(lineStyle),
                FillStyle = GetFill(fillStyle),
                LayerIndex = layerIndex,
                LineCapStyle = lineCapStyle,
            };
            AddElement(path);
            return path;
        }

        /// <summary>
        /// Elements always go into the innermost open container.
        /// </summary>
        private void AddElement(SvgElement element)
        {
            var container = currentContainer.Peek();
            container.Children.Add(element);
        }

        /// <summary>
        /// Replaces the fill style with solid fill with OverridingColor if it is not null.
        /// Used to change all the image colors (all objects with fill style) in a copy document.
        /// </summary>
        /// <param name="fill">Original object's fill style.</param>
        /// <returns>Fill to be used in a document.</returns>
        private FillStyle? GetFill(FillStyle? fill)
        {
            // A missing fill stays missing even under an override, so unfilled shapes do not
            // become filled.
            if (fill == null)
                return null;
            // The override replaces the whole fill, pattern included, with a solid fill of that
            // colour.
            if (OverridingColor != null)
                return SolidFill.Of(OverridingColor.Value);
            return fill;
        }

        /// <summary>
        /// Replaces the line style with line style with OverridingColor if not null.
        /// Used to change all the image colors (all objects with line style) in a copy document.
        /// </summary>
        /// <param name="line">Original object's line style.</param>
        /// <returns>Line to be used in a document.</returns>
        private LineStyle? GetLine(LineStyle? line)
        {
            // Only the colour changes, and a line already in the overriding colour is returned
            // unchanged.
            if (OverridingColor != null && line != null && line.Color != OverridingColor.Value)
            {
                // A new style is built from the original so the caller's LineStyle is not
                // modified.
                return new LineStyle(line, 1) { Color = OverridingColor.Value };
            }

            return line;
        }
    }
}
