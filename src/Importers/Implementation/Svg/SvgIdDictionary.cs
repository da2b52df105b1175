/*
 * Issues element ids that are unique within one document. Every id handed out is kept in one set,
 * and each base name has its own counter for the next number to try.
 */
using System.Collections.Generic;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
    internal class SvgIdDictionary
    {
        private readonly HashSet<string> issuedValues = new HashSet<string>();
        private readonly Dictionary<string, int> countersNext = new Dictionary<string, int>();

        public string GetNextUnique(string nameBase)
        {
            // A base seen for the first time starts at 1. Two calls with "clip" give "clip1" and
            // then "clip2", and if "clip1" was already taken the first call skips to "clip2".
            if (!countersNext.TryGetValue(nameBase, out int id))
                id = 1;
            string name;
            do
            {
                name = $"{nameBase}{id}";
                ++id;
            } while (issuedValues.Contains(name));

            // The counter is saved past the issued number, so later calls never retest the numbers
            // already used.
            countersNext[nameBase] = id;
            issuedValues.Add(name);
            return name;
        }

        public void RegisterAndEnsureUnique(string desiredId, out string uniqueId)
        {
            if (!issuedValues.Contains(desiredId))
            {
                issuedValues.Add(desiredId);
                uniqueId = desiredId;
            }
            else
            {
                // A taken id gets a numeric suffix, so a second "layer0mask" becomes
                // "layer0mask1". The first registration does not advance that base's counter.
                uniqueId = GetNextUnique(desiredId);
            }
        }
    }
}
