/*
 * Range playback request that passes every argument to RangePlayRequest and always sets up video
 * through RtspVideoStreamInfo, whatever format is passed.
 */
using System;

public class RtspPlaybackSession : RangePlayRequest {
	public RtspPlaybackSession(RtspStreamOptions options, Gardalor.ITcpClientFactory clientFactory, DateTime start, DateTime end, string scale = "1.000", string session = null, INameProvider nameProvider = null) : base(options, clientFactory, start, end, scale, session, nameProvider) {
	}
	protected override ChannelSetupContext CreateRtspStreamInfo(Gardalor.Config.VideoStreamFormats videoFormat) {
		return new RtspVideoStreamInfo();
	}
}
