using Gardalor.Config;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// The server's own settings and port as the server asks its config reader for them: the reader that also keeps
	/// this server's settings file (SingleServerConfigModifier) reads them from there; any other reader has no settings
	/// and gives the port of this server in its configuration (8080 where it names none).
	/// </summary>
	internal static class SingleServerConfigReaderExtensions
	{
		/// <summary>Null when the settings cannot be read.</summary>
		public static ServerSettings TryGetServerSettings(this ISingleServerConfigReader reader)
		{
			var modifier = reader as SingleServerConfigModifier;
			return modifier != null ? modifier.TryGetServerSettings() : null;
		}

		public static int GetServerPort(this ISingleServerConfigReader reader)
		{
			var modifier = reader as SingleServerConfigModifier;
			if (modifier != null)
				return modifier.GetServerPort();
			var singleConfig = reader.TryGetSingleServerConfig();
			var server = singleConfig != null ? singleConfig.Config.GetServer(reader.TryGetServerId()) : null;
			return server != null ? server.Port : 8080;
		}
	}
}
