using System;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// Writes this server's own configuration and makes its id.
	/// </summary>
	public interface ISingleServerConfigWriter
	{
		void SaveSingleServerConfig(SingleServerConfig singleServerConfig);

		Guid GenerateNewServerId();

		/// <summary>
		/// Makes new settings for this server (a new secret key) and stores them.
		/// </summary>
		Gardalor.Config.ServerSettings GenerateNewServerSettings();
	}
}
