using System;
using System.Collections.Generic;

namespace Gardalor.Config
{
	/// <summary>
	/// The server's channels as its configuration holds them: whether it has a configuration at all, the channels,
	/// a channel's whole configuration (its definition and bindings) by its id, and the servers its bindings name.
	/// </summary>
	public interface IChannelsConfigReader
	{
		bool ConfigExists { get; }

		IEnumerable<SecChannel> SecChannels { get; }

		/// <summary>Null when the configuration has no channel with the id.</summary>
		ChannelFullConfig FindChannelConfig(Guid channelId);

		/// <summary>Null when the configuration has no channel with the id.</summary>
		ChannelFullConfig TryGetChannelConfig(Guid channelId);

		IEnumerable<ChannelFullConfig> GetAllConfigs();

		ConfigProviding.IServerForChannelResolver ServerForChannelResolver { get; }

		/// <summary>
		/// What a camera service that takes the channel's frames from its server (a proxy) is built with; null when
		/// the configuration has no channel with the id.
		/// </summary>
		RealTimeFrameProviding.ConnectionParameters ExtractProxyConnectionParameters(Guid channelId);
	}
}
