/*
 * Describes a Motion JPEG video track: static RTP/AVP payload type 26 with a 90 kHz clock,
 * matching only Mjpeg frames.
 */
using Gardalor.ClientServer.Rtsp.MediaSources;

internal class JpegTrackDescription : TrackDescription
{
	public JpegTrackDescription(string trackNameWithNumber)
		: base(trackNameWithNumber)
	{
	}

	public override string GetSdpDescription()
	{
		// Payload type 26 is statically assigned, so no fmtp line is emitted.
		return $"v=0{NalUnitSplitter.LineBreak}s=Macroscop{NalUnitSplitter.LineBreak}a=range:npt=0-{NalUnitSplitter.LineBreak}m=video 0 RTP/AVP 26{NalUnitSplitter.LineBreak}a=control:{TrackName}{NalUnitSplitter.LineBreak}a=rtpmap:26 JPEG/90000{NalUnitSplitter.LineBreak}";
	}

	public override bool SupportsFrameType(RtpFrameTypes rtpPayloadType)
	{
		return rtpPayloadType == RtpFrameTypes.Mjpeg;
	}
}
