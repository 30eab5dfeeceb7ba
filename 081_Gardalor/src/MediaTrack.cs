/*
 * Base for every track kind: subclasses supply their SDP media section and the frame types they
 * accept, and a null or empty name is rejected.
 */
using Gardalor.ClientServer.Rtsp.MediaSources;

internal abstract class MediaTrack
{
    public readonly string TrackName;

    public abstract string GetSdpMediaDescription();

    public abstract bool SupportsFrameType(RtpFrameTypes frameType);

    protected MediaTrack(string trackNameWithNumber)
    {
        if (string.IsNullOrEmpty(trackNameWithNumber))
            throw new System.ArgumentNullException("trackNameWithNumber");

        TrackName = trackNameWithNumber;
    }
}
