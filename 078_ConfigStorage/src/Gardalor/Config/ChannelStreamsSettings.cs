using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Config
{
	/// <summary>
	/// A channel's streams by their kind, over what the channel holds: the main stream is its MainStreamSettings,
	/// the alternative (Extra) one its AlternativeStreamSettings. A kind the channel holds no settings for reads as
	/// that kind's defaults (format undefined).
	/// </summary>
	public class ChannelStreamsSettings
	{
		private readonly SecChannel _channel;

		public ChannelStreamsSettings(SecChannel channel)
		{
			_channel = channel;
		}

		public ChannelStreamSettings this[StreamTypes streamType]
		{
			get
			{
				SubStreamParameters parameters = null;
				if (streamType == StreamTypes.Main)
					parameters = _channel.MainStreamSettings;
				else if (streamType == StreamTypes.Extra)
					parameters = _channel.AlternativeStreamSettings;
				return new ChannelStreamSettings(parameters ?? new SubStreamParameters(streamType));
			}
		}
	}

	/// <summary>
	/// One stream of a channel: what it is asked for (format, resolution, frame rate).
	/// </summary>
	public class ChannelStreamSettings
	{
		public ChannelStreamSettings(SubStreamParameters parameters)
		{
			Parameters = parameters;
		}

		public SubStreamParameters Parameters { get; }
	}
}
