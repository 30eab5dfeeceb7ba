using System;

namespace Gardalor.Config
{
	/// <summary>
	/// The server a channel's bindings name for it: the server that owns it (ServerId) and the server that replicates
	/// it (ReplicationServerId). Null when the channel has no bindings or the configuration has no such server.
	/// </summary>
	public static class ChannelServerExtensions
	{
		public static SecServer GetServerByChannel(this CommonConfig config, Guid channelId)
		{
			ChannelBindings bindings;
			return config.ChannelsBindings.TryGetValue(channelId, out bindings) ? config.GetServer(bindings.ServerId) : null;
		}

		public static SecServer GetReplicationServerByChannel(this CommonConfig config, Guid channelId)
		{
			ChannelBindings bindings;
			return config.ChannelsBindings.TryGetValue(channelId, out bindings) ? config.GetServer(bindings.ReplicationServerId) : null;
		}
	}
}
