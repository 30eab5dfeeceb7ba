/*
 * Describes a G.711 µ-law audio track: the SDP section uses static RTP/AVP payload type 0, and
 * only G711U frames match.
 */
using Gardalor.ClientServer.Rtsp.MediaSources;

internal class AudioTrackDescription : TrackDescription
{
	public AudioTrackDescription(string trackNameWithNumber)
		: base(trackNameWithNumber)
	{
	}

	public override string GetSdpDescription()
	{
		// b=AS:64 declares 64 kbit/s, the G.711 rate.
		return $"m=audio 0 RTP/AVP 0{NalUnitSplitter.LineBreak}b=AS:64{NalUnitSplitter.LineBreak}a=control:{TrackName}{NalUnitSplitter.LineBreak}";
	}

	public override bool SupportsFrameType(RtpFrameTypes rtpPayloadType)
	{
		return rtpPayloadType == RtpFrameTypes.G711U;
	}
}
