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
	}
}
