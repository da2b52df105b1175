/*
 * Holds a font family name and, optionally, the font file's bytes as a Base64 string for
 * embedding.
 */
#nullable enable

using System;
using System.IO;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
    public class SvgFontFace
    {
        /// <summary>
        /// Null when the face was created from a name alone, without font data.
        /// </summary>
        public string? Base64Body { get; }

        public string Name { get; }

        public SvgFontFace(string name, string? base64Body = null)
        {
            Base64Body = base64Body;
            Name = name;
        }

        public static SvgFontFace FromFile(string name, string filePath)
        {
            // The whole file is read into memory at once. Missing or unreadable files raise the
            // usual File.ReadAllBytes exceptions to the caller.
            var body = System.Convert.ToBase64String(File.ReadAllBytes(filePath));
            return new SvgFontFace(name, body);
        }
    }
}
