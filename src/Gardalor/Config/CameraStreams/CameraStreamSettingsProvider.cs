using System;
using System.Collections.Generic;

namespace Gardalor.Config.CameraStreams
{
	/// <summary>
	/// The streams a channel's configuration turns on.
	/// </summary>
	public interface ICameraStreamSettingsProvider
	{
		IEnumerable<StreamTypes> GetEnabledStreamTypes(Guid channelId);
	}

	/// <summary>
	/// Reads a channel's enabled streams from the channels' configuration: its main stream, and its alternative
	/// stream when the channel uses one; none for a channel the configuration does not hold.
	/// </summary>
	public class CameraStreamSettingsProvider : ICameraStreamSettingsProvider
	{
		private readonly IChannelsConfigReader _channelsConfigReader;

		public CameraStreamSettingsProvider(IChannelsConfigReader channelsConfigReader)
		{
			_channelsConfigReader = channelsConfigReader;
		}

		public IEnumerable<StreamTypes> GetEnabledStreamTypes(Guid channelId)
		{
			if (!_channelsConfigReader.TryGetChannelDefinition(channelId, out SecChannel channel))
				yield break;
			yield return StreamTypes.Main;
			if (channel.UseAlternativeStream)
				yield return StreamTypes.Extra;
		}
	}
}
