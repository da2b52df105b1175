namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
	/// <summary>
	/// Determines the way how lines - both stroke and path endings - are drawn
	/// </summary>
	public enum SvgLineCapStyle
	{
		/// <summary>
		/// Stops exactly at the endpoint.
		/// </summary>
		Butt,
		/// <summary>
		/// Adds a half-circle of stroke-width diameter.
		/// </summary>
		Round,

		/// <summary>
		/// Draw the line as if it was extended past its end by half stroke width
		/// </summary>
		Square
	}
}
