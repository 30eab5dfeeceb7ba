using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Config
{
	/// <summary>
	/// The server's channels read from the common configuration it works with: a channel's definition and its
	/// bindings (null for a channel the configuration binds nowhere). Without a configuration there are no channels.
	/// </summary>
	public class ChannelsConfigReader : IService, IChannelsConfigReader
	{
		private readonly ICommonConfigReader _commonConfigReader;

		public ChannelsConfigReader(ICommonConfigReader commonConfigReader)
		{
			_commonConfigReader = commonConfigReader;
			ServerForChannelResolver = new ConfigProviding.ServerForChannelResolver(commonConfigReader);
		}

		public ConfigProviding.IServerForChannelResolver ServerForChannelResolver { get; }

		public bool ConfigExists
		{
			get { return _commonConfigReader.GetCommonConfig() != null; }
		}

		public IEnumerable<SecChannel> SecChannels
		{
			get
			{
				var config = _commonConfigReader.GetCommonConfig();
				return config == null ? Enumerable.Empty<SecChannel>() : config.ChannelsConfig.SecChannels;
			}
		}

		public ChannelFullConfig FindChannelConfig(Guid channelId)
		{
			var config = _commonConfigReader.GetCommonConfig();
			return config == null ? null : CreateFullConfig(config, config.ChannelsConfig.GetChannel(channelId));
		}

		public ChannelFullConfig TryGetChannelConfig(Guid channelId)
		{
			return FindChannelConfig(channelId);
		}

		public IEnumerable<ChannelFullConfig> GetAllConfigs()
		{
			var config = _commonConfigReader.GetCommonConfig();
			if (config == null)
				return Enumerable.Empty<ChannelFullConfig>();
			return config.ChannelsConfig.SecChannels.Select(channel => CreateFullConfig(config, channel)).ToList();
		}

		/// <summary>
		/// The channel's own connection parameters: the proxy's camera service finds the channel's servers by the
		/// channel's id (ServerForChannelResolver) and reaches them with the requester's credentials.
		/// </summary>
		public RealTimeFrameProviding.ConnectionParameters ExtractProxyConnectionParameters(Guid channelId)
		{
			var channel = FindChannelConfig(channelId);
			return channel == null ? null : channel.ChDef.ExtractConnectionParameters();
		}

		private static ChannelFullConfig CreateFullConfig(CommonConfig config, SecChannel channel)
		{
			if (channel == null)
				return null;
			ChannelBindings bindings;
			config.ChannelsBindings.TryGetValue(channel.Id, out bindings);
			return new ChannelFullConfig(channel, bindings);
		}
	}
}
