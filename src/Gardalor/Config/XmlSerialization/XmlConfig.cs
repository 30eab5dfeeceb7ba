using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Config.XmlSerialization
{
	/// <summary>
	/// The configuration as the HTTP "configex" request answers it (XML, or JSON with responsetype=json): its servers and
	/// the channels its user may see.
	/// </summary>
	public class XmlConfig
	{
		public List<XmlServerInfo> Servers { get; set; }

		public List<XmlChannelInfo> Channels { get; set; }
	}

	/// <summary>
	/// Makes the XmlConfig of a user's configuration (ConfigExRawRequestProcessor).
	/// </summary>
	public static class XmlConfigPreparer
	{
		/// <summary>
		/// The configuration's servers and its channels, less those whose live video the user's group may not watch;
		/// the super user (no user of the configuration) sees them all.
		/// </summary>
		public static XmlConfig CreateXmlConfig(CommonConfig config, User user)
		{
			return new XmlConfig
			{
				Servers = config.Servers.Select(server => new XmlServerInfo
				{
					Id = server.Id,
					Name = server.Name,
					Url = server.Ip + ":" + server.Port
				}).ToList(),
				Channels = config.ChannelsConfig.SecChannels.Where(channel => user == null || !IsRealTimeForbidden(config, channel.Id, user.Group)).Select(channel => new XmlChannelInfo
				{
					Id = channel.Id,
					Name = channel.Name,
					Description = channel.Description,
					IsDisabled = channel.IsDisabled,
					AttachedToServer = config.ChannelsBindings.TryGetValue(channel.Id, out var bindings) ? bindings.ServerId : Guid.Empty
				}).ToList()
			};
		}

		private static bool IsRealTimeForbidden(CommonConfig config, Guid channelId, UserGroup group)
		{
			return config.ChannelsBindings.TryGetValue(channelId, out var bindings) && bindings.IsRealTimeForbidden(group);
		}
	}
}
