// Stand-in for the Teigha.NET font descriptor (Teigha.GraphicsInterface).
namespace Teigha.GraphicsInterface
{
	public struct FontDescriptor
	{
		// The character set and pitch are Windows font-matching hints, which DXF written here does not carry.
		public FontDescriptor(string typeFace, bool bold, bool italic, int characterSet, int pitchAndFamily)
		{
			TypeFace = typeFace;
			Bold = bold;
			Italic = italic;
		}

		public string TypeFace { get; }

		public bool Bold { get; }

		public bool Italic { get; }
	}
}
