public sealed class ActivationData
{
	/// <summary>
	/// As const fields, these values are compiled into every referencing assembly, so changing them
	/// requires rebuilding those assemblies.
	/// </summary>
	public const string UserInfo = "YOUR_USER_INFO";
	public const string UserSignature = "YOUR_USER_SIGNATURE";
}
