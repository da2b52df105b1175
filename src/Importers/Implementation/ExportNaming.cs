/*
 * Builds per-page file names by inserting " - pageN" before the extension, N being the page's
 * HumanlyIndex; e.g. "out\board.png" for page 2 becomes "out\board - page2.png". A null directory
 * becomes empty, so the result is just a file name.
 */
using System.IO;
using Melnotro.Designer.PcbDrawing.Contracts;

namespace Melnotro.Designer.PcbDrawing.Importers.Implementation
{
	internal static class ExportNaming
	{
		private const string PageFileNameSuffix = " - page{0}";
		public static string GetPageFileName(string fileName, DrawingDocumentPage page)
		{
			return AddFileNameSuffix(fileName, string.Format(PageFileNameSuffix, page.HumanlyIndex));
		}

		private static string AddFileNameSuffix(string filename, string suffix)
		{
            string path = Path.GetDirectoryName(filename);
            if (path == null)
                path = "";

			string filenameWithoutExt = Path.GetFileNameWithoutExtension(filename);
			string ext = Path.GetExtension(filename);
			return Path.Combine(path, filenameWithoutExt + suffix + ext);
		}
	}
}
