// Stand-in for the Teigha.NET colour (Teigha.Colors): a true colour.
namespace Teigha.Colors
{
	public class Color
	{
		private Color(System.Drawing.Color colorValue)
		{
			ColorValue = colorValue;
		}

		public System.Drawing.Color ColorValue { get; }

		public static Color FromColor(System.Drawing.Color color)
		{
			return new Color(color);
		}
	}
}
