using System;

namespace Gardalor.Config.ConfigProviding
{
	/// <summary>
	/// Finds the servers of the configuration: by id, and a channel's server, reserving server and replication server
	/// as its bindings name them. Null where there is none.
	/// </summary>
	public interface IServerForChannelResolver
	{
		SecServer FindServer(Guid serverId);

		SecServer FindServerByChannel(Guid channelId);

		SecServer FindReservingServerByChannel(Guid channelId);

		SecServer FindReplicationServerByChannel(Guid channelId);
	}

	/// <summary>
	/// Resolves over the common configuration the server currently works with.
	/// </summary>
	public class ServerForChannelResolver : IServerForChannelResolver
	{
		private readonly ICommonConfigReader _commonConfigReader;

		public ServerForChannelResolver(ICommonConfigReader commonConfigReader)
		{
			_commonConfigReader = commonConfigReader;
		}

		public SecServer FindServer(Guid serverId)
		{
			return _commonConfigReader.GetCommonConfig()?.GetServer(serverId);
		}

		public SecServer FindServerByChannel(Guid channelId)
		{
			return FindBound(channelId, bindings => bindings.ServerId);
		}

		public SecServer FindReservingServerByChannel(Guid channelId)
		{
			return FindBound(channelId, bindings => bindings.ReservedServerId);
		}

		public SecServer FindReplicationServerByChannel(Guid channelId)
		{
			return FindBound(channelId, bindings => bindings.ReplicationServerId);
		}

		private SecServer FindBound(Guid channelId, Func<ChannelBindings, Guid> serverOf)
		{
			var config = _commonConfigReader.GetCommonConfig();
			ChannelBindings bindings;
			if (config == null || !config.ChannelsBindings.TryGetValue(channelId, out bindings) || bindings == null)
				return null;
			var serverId = serverOf(bindings);
			return serverId == Guid.Empty ? null : config.GetServer(serverId);
		}
	}
}
