// Stand-in for the Teigha.NET runtime (Teigha.Runtime): the library's lifetime and its licence activation.
namespace Teigha.Runtime
{
	public class Services : System.IDisposable
	{
		// The licence activation: this stand-in holds no valid key, so it refuses every activation.
		public static void odActivate(string userInfo, string userSignature)
		{
			throw new System.UnauthorizedAccessException("Teigha activation refused: no licence is available.");
		}

		public void Dispose()
		{
		}
	}
}
