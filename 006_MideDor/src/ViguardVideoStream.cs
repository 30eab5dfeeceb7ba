using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ip.Cameras.Common.Rtp;

/// <summary>
/// The ViGUARD 4G/Wi-Fi camera's live video (ViguardPlugin.cs: its main and second stream, H.264). Nothing gives its
/// wire format, so it is read over RTSP (the registration's H.264): the port of the channel's address, else 554;
/// "/main" for the main stream, "/sub" for the second (the plainest paths; nothing fixes them).
/// </summary>
public class ViguardVideoStream : RtspFrameProvider
{
    public ViguardVideoStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override int GetTcpPort()
    {
        return ConnectionParametersExtensions.GetNetworkPortFromAddress(conParams, 554);
    }

    protected override string GetMediaPath()
    {
        return subParams.StreamType == Gardalor.StreamTypes.Main ? "/main" : "/sub";
    }
}
