using System;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// Reads this server's own stored configuration and id.
	/// </summary>
	public interface ISingleServerConfigReader
	{
		/// <summary>
		/// Null when this server has no stored configuration.
		/// </summary>
		SingleServerConfig TryGetSingleServerConfig();

		/// <summary>
		/// Guid.Empty when this server has no stored id.
		/// </summary>
		Guid TryGetServerId();

		/// <summary>
		/// Null when this server's settings cannot be read.
		/// </summary>
		Gardalor.Config.ServerSettings TryGetServerSettings();

		/// <summary>
		/// The port this server listens on: its entry in the stored configuration, else its settings' port, else 8080.
		/// </summary>
		int GetServerPort();
	}
}
