/*
 * Formats doubles for SVG attributes in invariant culture, so the decimal separator never depends
 * on locale.
 */
namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
	using System.Globalization;

	public static class SvgXmlExtensions
	{
		/// <summary>
		/// Keeps one or two decimals and drops a zero integer part: 3 gives "3.0", 0.5 gives ".5",
		/// 1.236 gives "1.24".
		/// </summary>
		private const string SvgNumberFormat = "#.0#";

		public static string ToSvgString(this double value) => value.ToString(SvgNumberFormat, CultureInfo.InvariantCulture);
	}
}
