// Its base, the out CameraStreamBase4 (the NVR Pro's own RTSP client RtspStreamClient3 and ArchiveStreamSettings),
// is joined to the built RTSP base: Connect = OpenStream, SetDefaultPort =
// SetServerAndPort, host = ipAddress, Path2 = auxiliaryText, the DESCRIBE URL streamUrl = the media path
// (auxiliaryText), its settings rtspConfig = StreamOptions4 (SetEncodingFormat = SetEncodingType), Credentials2 = credentials;
// HttpHelper.RequestParameters = CameraHttpClient3.GetKeyValues (name=value lines).
using CameraStreamBase4 = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

public class RtspLiveStreamProvider : CameraStreamBase4
{
    private const int DefaultRtspPort = 5554;

    private const string LivePath = "/live";

    public RtspLiveStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.UseKeepAlive = false;

        StreamOptions4.SetEncodingType(Basic.Deprecated.EncodingFormats.Rtp);
    }

    public RtspLiveStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.UseKeepAlive = false;

        StreamOptions4.SetEncodingType(Basic.Deprecated.EncodingFormats.Rtp);
    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        // The HTTP default port must be set before GetRtspPort, which queries the web interface on
        // this.port.
        base.SetServerAndPort(80);

        // From here on this.port holds the RTSP port, so the HTTP port is no longer available to
        // later steps.
        port = GetRtspPort();

        auxiliaryText = GetPath();

        // ContentBase and streamUrl both start with the live path; the query string is added only
        // to streamUrl.
        ContentBase = string.Format("rtsp://{0}:{1}{2}", this.ipAddress, this.port, this.auxiliaryText);

        auxiliaryText = BuildQueryString();

        return base.OpenStream(b);
    }

    protected virtual string BuildQueryString()
    {
        // Produces four ampersand-separated parameters, e.g. for channel 3 main stream:
        // /live?Live_video_channel_mask=0x00000004&Live_audio_channel_mask=0x00000004&Live_iframe_only=0&Live_stream_index=1.
        return string.Format("{0}?{1}&{2}&{3}&{4}", LivePath, this.LiveVideoChannelMask(), this.LiveAudioChannelMask(), this.LiveIFrameOnly(), this.LiveStreamIndex());
    }

	//0x00000001: 1-е видеоокно
	//0x00000002: 2-е видеоокно
	//0x00000004: 3-е видеоокно
	//0x00000008: 4-е видеоокно
	//0xFFFFFFFF: все видеоокна
	protected virtual string ChannelMaskHex()
    {
        // One bit per channel, counting from 1: channel 1 gives 0x00000001, channel 4 gives
        // 0x00000008. ChannelNum 0 or below makes a negative shift count, and C# keeps only its
        // low five bits.
        int ip = 1 << (this.conParams.ChannelNum - 1);

        return string.Format("0x{0:X8}", ip);
    }

    protected virtual string LiveVideoChannelMask()
    {
        return string.Format("Live_video_channel_mask={0}", this.ChannelMaskHex());
    }

    protected virtual string LiveAudioChannelMask()
    {
        return string.Format("Live_audio_channel_mask={0}", this.ChannelMaskHex());
    }

    protected virtual string LiveIFrameOnly()
    {
        // Always 0, so the request is never limited to I-frames.
        return string.Format("Live_iframe_only={0}", 0);
    }

    protected virtual string LiveStreamIndex()
    {
        // Any stream type other than Main or Sub1 sends index 0.
        var iStreamIndex = 0;

        if (this.subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            iStreamIndex = 1;
        }
        else if (this.subParams.StreamType == Gardalor.StreamTypes.Sub)
        {
            iStreamIndex = 2;
        }

        return string.Format("Live_stream_index={0}", iStreamIndex);
    }

    protected virtual string GetPath()
    {
        return LivePath;
    }

    protected virtual string GetAuthHeader()
    {
        return null;
    }

    private int GetRtspPort()
    {
        // Stays 5554 when the device reply has no usable rtspport value.
        var iResultPort = DefaultRtspPort;

        var strUrl = string.Format("http://{0}:{1}{2}", this.ipAddress, this.port, "/cgi-bin/webra_fcgi.fcgi?api=get_setup.network.ipsetup");

        var lstResultParams = CameraHttpClient3.GetKeyValues(credentials, strUrl);

        if (!lstResultParams.ContainsKey("rtspport"))
        {
            Logger.Log("DBBEBE5C-5B41-4CFE-894E-2326B112C832");

            return iResultPort;
        }

        var strRtspPort = lstResultParams["rtspport"];

        // If parsing fails, TryParse sets iResultPort to 0, so the default is restored.
        if (!int.TryParse(strRtspPort, out iResultPort))
        {
            Logger.Log("477B353A-8166-4E69-A4E8-ADAA04E0DA3C");

            iResultPort = DefaultRtspPort;
        }

        return iResultPort;
    }
}
