using System;
using Gardalor.Config;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// The configuration one server keeps for itself: the common configuration as this server last had it.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SingleServerConfig
	{
		public SingleServerConfig(CommonConfig config)
		{
			Config = config;
		}

		public CommonConfig Config { get; }
	}
}
