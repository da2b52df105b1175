/*
 * Caches one SvgFontFace per family name. If the family name plus ".ttf" names an existing file,
 * the face is loaded from that file under a sanitised, unique name. Any other name yields a face
 * without a file that keeps the family name itself. Enumeration returns all cached faces, which
 * SvgDocument uses to emit font definitions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.TinySvg
{
    public class SvgFontFaceCache : IEnumerable<SvgFontFace>
    {
        private readonly Dictionary<string, SvgFontFace> fontFaces = new Dictionary<string, SvgFontFace>();

        public SvgFontFace GetFontFace(string familyName)
        {
            if (fontFaces.TryGetValue(familyName, out SvgFontFace fontFace))
            {
                return fontFace;
            }
            // Each backslash-hash pair becomes a single backslash before ".ttf" is added, and the
            // result is checked as a file path.
            string fontFileName = familyName.Replace(@"\#", @"\") + ".ttf";
            
            
            if (File.Exists(fontFileName))
            {
                string presumedFaceName = Path.GetFileNameWithoutExtension(fontFileName);
                // Characters other than ASCII letters, digits, space and hyphen become "_", and a
                // numbered suffix avoids name clashes. For example, "My Font!" becomes "My Font_",
                // and "My Font__1" if that name is taken.
                string safeFaceName = IllegalFontFaceChars.Replace(presumedFaceName, replacement: "_");
                string uniqueFaceName = safeFaceName;
                int nameAttempt = 0;
                while (fontFaces.Values.Any(existing => existing.Name == uniqueFaceName))
                {
                    uniqueFaceName = safeFaceName + $"_{++nameAttempt}";
                }
                fontFace = SvgFontFace.FromFile(uniqueFaceName, fontFileName);
            }
            else
            {
                fontFace = new SvgFontFace(familyName, null);
            }
            fontFaces.Add(familyName, fontFace);
            return fontFace;
        }

        public IEnumerator<SvgFontFace> GetEnumerator()
        {
            return fontFaces.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static readonly Regex IllegalFontFaceChars = new Regex(@"[^a-zA-Z0-9 \-]");
    }
}
