using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;
using System.Collections.Generic;

/// <summary>
/// An RTSP stream whose path and port come from the camera's PSIA channel list, not from fixed
/// settings.
/// </summary>
public class PsiaRtspFrameProvider : RtspStreamBase2
{
    private readonly PsiaChannelConnector _channelConnector;

    public PsiaRtspFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // UDP is tried first, and TCP is the fallback once DESCRIBE has been decoded.
        StreamOptions4.SetConnectionOrder(RtspProtocolConnectionOrder.TryingUDP_DescribeDecodeAndTryingTCP);
        ConnectionTypes = new List<ConnectionType> { ConnectionType.UDP, ConnectionType.TCP, ConnectionType.Multicast };
        StreamOptions4.SetEnabled(true);
        _channelConnector = new PsiaChannelConnector(conParams, subParams.StreamType);
    }

    /// <summary>
    /// The channel list must load before base.Connect, because the base class asks for the stream
    /// path and port during connection.
    /// </summary>
    protected override bool Connect(System.Threading.CancellationToken b)
    {
        _channelConnector.LoadChannels();
        return base.Connect(b);
    }

    protected override string GetStreamPath()
    {
        return _channelConnector.ChannelPath;
    }

    protected override int GetRtspPort()
    {
        return _channelConnector.RtspPort;
    }

    /// <summary>
    /// The selection is cleared so the next Connect reads the channel list again instead of using
    /// stale data.
    /// </summary>
    protected override void Disconnect()
    {
        _channelConnector?.ResetSelection();
        base.Disconnect();
    }
}
