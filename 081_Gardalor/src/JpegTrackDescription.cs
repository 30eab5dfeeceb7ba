using Gardalor.ClientServer.Rtsp.MediaSources;

/// <summary>
/// Payload type 26 is the static RTP number for JPEG; the rtpmap line repeats it with a 90 kHz
/// clock.
/// </summary>
internal class JpegTrackDescription : TrackDescription
{
	public JpegTrackDescription(string trackNameWithNumber)
		: base(trackNameWithNumber)
	{
	}

	public override string GetSdpDescription()
	{
		return $"v=0{NalUnitSplitter.NewLine}s=Macroscop{NalUnitSplitter.NewLine}a=range:npt=0-{NalUnitSplitter.NewLine}m=video 0 RTP/AVP 26{NalUnitSplitter.NewLine}a=control:{TrackName}{NalUnitSplitter.NewLine}a=rtpmap:26 JPEG/90000{NalUnitSplitter.NewLine}";
	}

	public override bool SupportsFrameType(RtpFrameTypes rtpPayloadType)
	{
		return rtpPayloadType == RtpFrameTypes.Mjpeg;
	}
}
