using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Config
{
	/// <summary>
	/// The channels a server of the configuration works with, by the role its bindings give it: its own channels
	/// (ServerId), the channels it reserves (ReservedServerId) and the channels it replicates (ReplicationServerId).
	/// A channel with no bindings belongs to no server.
	/// </summary>
	public static class ServerChannelsExtensions
	{
		public static List<SecChannel> GetServerChannels(this CommonConfig config, Guid serverId)
		{
			return GetChannels(config, bindings => bindings.ServerId == serverId);
		}

		public static List<SecChannel> GetServerReservedChannels(this CommonConfig config, Guid serverId)
		{
			return GetChannels(config, bindings => bindings.ReservedServerId == serverId);
		}

		public static List<SecChannel> GetReplicationChannels(this CommonConfig config, Guid serverId)
		{
			return GetChannels(config, bindings => bindings.ReplicationServerId == serverId);
		}

		private static List<SecChannel> GetChannels(CommonConfig config, Func<ChannelBindings, bool> isBound)
		{
			ChannelBindings bindings;
			return config.ChannelsConfig.SecChannels
				.Where(channel => config.ChannelsBindings.TryGetValue(channel.Id, out bindings) && isBound(bindings))
				.ToList();
		}
	}
}
