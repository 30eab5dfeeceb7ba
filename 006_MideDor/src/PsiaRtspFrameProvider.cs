using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;
using System.Collections.Generic;

/// <summary>
/// An RTSP stream whose path and port come from the camera's PSIA channel list, not from fixed
/// settings.
/// </summary>
public class PsiaRtspFrameProvider : RtspFrameProvider
{
    private readonly PsiaChannelConnector _channelConnector;

    public PsiaRtspFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // The camera's transports are UDP, TCP and multicast, UDP first; of them the RTSP base speaks TCP.
        client.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
        client.UseKeepAlive = true;
        _channelConnector = new PsiaChannelConnector(conParams, subParams.StreamType);
    }

    /// <summary>
    /// The channel list must load before base.OpenStream, because the base class asks for the stream
    /// path and port during connection.
    /// </summary>
    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        _channelConnector.LoadChannels();
        return base.OpenStream(b);
    }

    protected override string GetMediaPath()
    {
        return _channelConnector.ChannelPath;
    }

    protected override int GetTcpPort()
    {
        return _channelConnector.RtspPort;
    }

    /// <summary>
    /// The selection is cleared so the next Connect reads the channel list again instead of using
    /// stale data.
    /// </summary>
    protected override void ClearSources()
    {
        _channelConnector?.ResetSelection();
        base.ClearSources();
    }
}
