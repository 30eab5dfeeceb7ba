/*
 * Swaps in MpegRtspStreamInfo for MPEG-4 streams in two RTSP readers and leaves other formats to
 * the base readers. MpegRtspStreamInfo accepts every stream path, so path validation never rejects
 * an MPEG-4 stream.
 */
using Gardalor;
using Gardalor.Config;

internal class MpegRtspStreamInfo : RtspSessionOptions
{
    public override bool ValidateStreamPath(string streamPath)
    {
        return true;
    }
}

public class HoneywellRtspClient : RtspStreamReader
{
    public HoneywellRtspClient(ArchiveStreamSettings parameters, ITcpClientFactory factory) : base(parameters, factory) { }

    protected override RtspMediaStreamInfoBase CreateRtspStreamInfo(VideoStreamFormats videoFormat)
    {
        // Only MPEG4 takes the permissive stream info, and every other format uses the base
        // reader's choice.
        RtspMediaStreamInfoBase streamInfo = videoFormat == VideoStreamFormats.MPEG4 ? new MpegRtspStreamInfo() : base.CreateRtspStreamInfo(videoFormat);
        return streamInfo;
    }
}

public class StandardRtspClient : RtspStreamReader2
{
    public StandardRtspClient(ArchiveStreamSettings parameters, ITcpClientFactory factory):base(parameters, factory) { }

    protected override RtspMediaStreamInfoBase CreateRtspStreamInfo(VideoStreamFormats videoFormat)
    {
        // This is the same substitution as in HoneywellRtspClient, on the RtspStreamReader2 base.
        RtspMediaStreamInfoBase streamInfo = videoFormat == VideoStreamFormats.MPEG4 ? new MpegRtspStreamInfo() : base.CreateRtspStreamInfo(videoFormat);
        return streamInfo;
    }
}
