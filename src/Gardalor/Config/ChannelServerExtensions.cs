using System;

namespace Gardalor.Config
{
	/// <summary>
	/// The server a channel's bindings name for it: the server that owns it (ServerId) and the server that replicates
	/// it (ReplicationServerId). Null when the channel has no bindings or the configuration has no such server.
	/// The Bind* methods set the servers a channel is bound to.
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

		/// <summary>The server that takes the channel over while its own is away (065's InfoChannel.GetByReservingChannel).</summary>
		public static SecServer GetReservingServerByChannel(this CommonConfig config, Guid channelId)
		{
			ChannelBindings bindings;
			return config.ChannelsBindings.TryGetValue(channelId, out bindings) ? config.GetServer(bindings.ReservedServerId) : null;
		}

		/// <summary>
		/// The server that owns the channel; a channel without bindings gets them.
		/// </summary>
		public static void BindChannelToServer(this CommonConfig config, Guid channelId, Guid serverId)
		{
			GetOrAddBindings(config, channelId).ServerId = serverId;
		}

		/// <summary>
		/// The server that takes the channel over while its own is away (Guid.Empty: none).
		/// </summary>
		public static void BindChannelToReservedServer(this CommonConfig config, Guid channelId, Guid serverId)
		{
			GetOrAddBindings(config, channelId).ReservedServerId = serverId;
		}

		public static void BindChannelToReplicationServer(this CommonConfig config, Guid channelId, Guid serverId)
		{
			GetOrAddBindings(config, channelId).ReplicationServerId = serverId;
		}

		public static void BindChannelToVideoAnalyticsServer(this CommonConfig config, Guid channelId, Guid serverId)
		{
			GetOrAddBindings(config, channelId).VideoAnalyticsServerId = serverId;
		}

		/// <summary>
		/// Keeps the server that owned the channel before it is moved to another one.
		/// </summary>
		public static void SavePreviousServerForChannel(this CommonConfig config, Guid channelId, Guid previousServerId)
		{
			GetOrAddBindings(config, channelId).PreviousServerId = previousServerId;
		}

		static ChannelBindings GetOrAddBindings(CommonConfig config, Guid channelId)
		{
			ChannelBindings bindings;
			if (!config.ChannelsBindings.TryGetValue(channelId, out bindings))
			{
				bindings = new ChannelBindings();
				config.ChannelsBindings[channelId] = bindings;
			}
			return bindings;
		}
	}
}
