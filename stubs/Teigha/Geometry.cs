// Stand-in for the Teigha.NET geometry types (Teigha.Geometry).
namespace Teigha.Geometry
{
	public struct Point3d
	{
		public Point3d(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double X { get; }

		public double Y { get; }

		public double Z { get; }
	}

	public struct Vector3d
	{
		public Vector3d(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double X { get; }

		public double Y { get; }

		public double Z { get; }
	}
}
