// Stand-in for the host's DXP client: the internal options, which the host fills (none by default).
using System.Collections.Generic;

namespace DXP
{
	public interface IInternalOptions
	{
		bool OptionExists(string name);

		bool ReadBoolean(string name);
	}

	public class InternalOptions : Dictionary<string, bool>, IInternalOptions
	{
		public bool OptionExists(string name)
		{
			return ContainsKey(name);
		}

		public bool ReadBoolean(string name)
		{
			return this[name];
		}
	}

	public class Client
	{
		private readonly InternalOptions internalOptions = new InternalOptions();

		public InternalOptions Internal_GetInternalOptions()
		{
			return internalOptions;
		}
	}

	public static class GlobalVars
	{
		public static Client Client { get; } = new Client();
	}
}
