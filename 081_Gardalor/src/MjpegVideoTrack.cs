/*
 * Describes a Motion JPEG video track that accepts only Mjpeg frames.
 */
using Gardalor.ClientServer.Rtsp.MediaSources;

internal class MjpegVideoTrack : MediaTrack
{
    public MjpegVideoTrack(string trackNameWithNumber = "trackID=0")
        : base(trackNameWithNumber)
    { }

    public override string GetSdpMediaDescription()
    {
            // Payload type 26 is the static RTP/AVP number for JPEG, with the 90 kHz video clock,
            // and each line ends in CRLF.
            return string.Format(
                "m=video 0 RTP/AVP 26{0}" +
                "a=control:{1}{0}" +
                "a=rtpmap:26 JPEG/90000{0}",
                "\r\n", TrackName);
    }

    public override bool SupportsFrameType(RtpFrameTypes frameType)
    {
        return (frameType == RtpFrameTypes.Mjpeg);
    }
}
