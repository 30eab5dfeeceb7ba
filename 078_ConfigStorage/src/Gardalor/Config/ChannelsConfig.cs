using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Config
{
	/// <summary>
	/// The channels of the system.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ChannelsConfig
	{
		private readonly List<SecChannel> _secChannels = new List<SecChannel>();

		public IEnumerable<SecChannel> SecChannels => _secChannels;

		public int SecChannelsCount => _secChannels.Count;

		/// <summary>
		/// Null when no channel has the id.
		/// </summary>
		public SecChannel GetChannel(Guid channelId)
		{
			return _secChannels.FirstOrDefault(channel => channel.Id == channelId);
		}
	}
}
