namespace Melnotro.Designer.PcbDrawing.Contracts.Teigha4
{
	/// <summary>
	/// Same members as Contracts.DxfImportSettings; coordinate 5 with PointsPerUnit 3 gives 15
	/// points.
	/// </summary>
	public class DxfImportSettings
	{
        /// <summary>
        /// Default line thickness
        /// </summary>
		public double DefaultLineWidth { get; set; }
        /// <summary>
        /// Coefficient to convert coordinates from DXF document to points
        /// </summary>
		public double PointsPerUnit { get; set; }
		public string FontFamily { get; set; }
	}
}
