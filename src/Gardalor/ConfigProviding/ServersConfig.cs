using System;
using System.Collections.Generic;
using Gardalor.Config;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// The servers part of a shared configuration: its servers and the channels' bindings to them.
	/// </summary>
	public class ServersConfig
	{
		public ServersConfig(CommonConfig config)
		{
			Servers = config.Servers;
			ChannelBindings = config.ChannelsBindings;
		}

		public IEnumerable<SecServer> Servers { get; }

		public Dictionary<Guid, ChannelBindings> ChannelBindings { get; }
	}

	public interface IServersConfigReader
	{
		ServersConfig GetConfig();
	}
}
