namespace Gardalor.Config.ConfigProviding
{
	/// <summary>
	/// The server settings last read from this server's settings file (null until one read succeeded).
	/// </summary>
	public interface IServerSettingsCache
	{
		ServerSettings GetCachedServerSettings();
	}
}
