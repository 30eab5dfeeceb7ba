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
	}
}
