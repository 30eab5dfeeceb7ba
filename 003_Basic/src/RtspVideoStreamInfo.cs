/*
 * Chooses a codec-specific channel setup from the codec name in a media description and delegates
 * to it. Configure creates the matching inner context and forwards the same text to it, and
 * Description then comes from that context. A successful Configure must therefore come before any
 * read of Description.
 */
using System.Text.RegularExpressions;
using Gardalor.Config;

public class RtspVideoStreamInfo:ChannelSetupContext {
    private ChannelSetupContext _innerStreamInfo;

    public RtspVideoStreamInfo() : base("m\\s?=\\s?video", "m\\s?=\\s?audio") {
    }

    /// <summary>
    /// Reading this before Configure has picked a format throws, because the inner context is still
    /// null.
    /// </summary>
    public override MediaDescription Description => _innerStreamInfo.Description;

    protected override bool IsFormatSupported(string a) {
        return GetVideoStreamFormat(a) != VideoStreamFormats.Default;
    }

    /// <summary>
    /// An unrecognised codec returns false and keeps any earlier inner context; otherwise the inner
    /// context's own Configure gives the result.
    /// </summary>
    public override bool Configure(string a) {
        var videoStreamFormat = GetVideoStreamFormat(a);

        switch(videoStreamFormat) {
        case VideoStreamFormats.H264:
            _innerStreamInfo = new H264SdpVideoMedia();
            break;
        case VideoStreamFormats.H265:
            _innerStreamInfo = new HevcSdpFilter();
            break;
        case VideoStreamFormats.Mjpeg:
            _innerStreamInfo = new JpegSessionDescriptor();
            break;
        case VideoStreamFormats.Mpeg4:
            _innerStreamInfo = new AlternateStreamInfoB();
            break;

        default:
            return false;
        }

        return _innerStreamInfo.Configure(a);
    }

    private VideoStreamFormats GetVideoStreamFormat(string videoTrackInfo) {
        Match match = CodecRegex.Match(videoTrackInfo);

        // Text with no codecName group yields Default, which IsFormatSupported and Configure treat
        // as unsupported.
        if(!match.Groups["codecName"].Success)
            return VideoStreamFormats.Default;

        string codecName = match.Groups["codecName"].Value;

        // The checks run in order, so a name that contains both H264 and H265 maps to H264.
        if(codecName.ContainsIgnoreCase("H264"))
            return VideoStreamFormats.H264;
        if(codecName.ContainsIgnoreCase("H265"))
            return VideoStreamFormats.H265;
        if(codecName.ContainsIgnoreCase("jpeg"))
            return VideoStreamFormats.Mjpeg;
        if(codecName.ContainsIgnoreCase("MP4V") || codecName.ContainsIgnoreCase("mpeg4"))
            return VideoStreamFormats.Mpeg4;

        return VideoStreamFormats.Default;
    }
}
