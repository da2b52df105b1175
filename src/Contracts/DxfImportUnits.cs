namespace Melnotro.Designer.PcbDrawing.Contracts
{
    /// <summary>
    /// Units of X, Y coordinates in the source DXF file
    /// </summary>
    public enum DxfImportUnits
    {
        Millimeters,
        /// <summary>
        /// A mil is one thousandth of an inch, 0.0254 mm.
        /// </summary>
        Mils
    }
}
