namespace Gardalor.Server
{
	/// <summary>
	/// The kinds of installation a server can run in.
	/// </summary>
	public enum InstallationTypes
	{
		Standard,
		Standalone,
		OldRapidServer,
	}
}
