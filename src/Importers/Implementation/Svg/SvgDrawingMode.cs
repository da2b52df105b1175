namespace Melnotro.Designer.PcbDrawing.Importers.Implementation.Svg
{
	/// <summary>
	/// Determines the rules on how the importer handles attributes of certain 
	/// elements according to the current context.
	/// Certain attributes of SVG elements have different meanings depending on 
	/// the type of drawing they are intended to produce - i.e. a nice-looking 
	/// picture or a stencil cutout, etc..
	/// </summary>
	internal enum SvgDrawingMode
	{
		/// <summary>
		/// This is the regular mode.
		/// </summary>
		Regular,

		/// <summary>
		/// Defines the mode of importing a stencil cut-out.
		/// In this mode only closed paths and rectangles are allowed to be 
		/// part of the cut-out area. Only evenodd fill rule is supported. 
		/// No transparency is allowed (intentionally)
		/// </summary>
		StencilCutout,
	}
}
