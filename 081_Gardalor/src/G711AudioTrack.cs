/*
 * Describes a G.711 μ-law audio track for SDP and accepts only G711U frames.
 */
using Gardalor.ClientServer.Rtsp.MediaSources;

internal class G711AudioTrack : MediaTrack
{
    public G711AudioTrack(string trackNameWithNumber = "trackID=1")
        : base(trackNameWithNumber)
    {
    }

    public override string GetSdpMediaDescription()
    {

        // Static RTP/AVP payload type 0 with a 64 kbit/s bandwidth line; each line ends in CRLF
        // and the control attribute carries TrackName.
        string mediaDescription = string.Format(
            "m=audio 0 RTP/AVP 0{0}" +
            "b=AS:64{0}" +
            "a=control:{1}{0}", "\r\n", TrackName);

        return mediaDescription;
    }

    public override bool SupportsFrameType(RtpFrameTypes frameType)
    {
        return (frameType == RtpFrameTypes.G711U);
    }
}
