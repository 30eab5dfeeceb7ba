using Gardalor;
using Gardalor.Config;

/// <summary>
/// What a subscriber asks of a channel's decoding, as the DXVA balancer weighs it (ISubscriptionMatcher): the stream,
/// its video format and whether the channel is shown full screen.
/// </summary>
public class DecodeRequest
{
	public StreamTypes StreamType { get; set; }

	public VideoStreamFormats VideoStreamFormat { get; set; }

	public bool IsFullscreenChannel { get; set; }
}
