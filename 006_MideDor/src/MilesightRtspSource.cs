/*
 * RTSP frame source that forces TCP-only transport, requests the root media path "/" and always
 * connects on port 8086. The base provider does the RTSP and RTP work; this class only supplies
 * the path, port and connection order.
 */
using System.Collections.Generic;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;

internal class MilesightRtspSource : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    #region [Public const]

    public const int RtspPort = 8086;

    #endregion [Public const]

    #region [Constructors]

    public MilesightRtspSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Set in the constructor so the order applies before the client is used for any
        // connection.
        client.ConnectionOrder = Basic.Protocols.RtspRtp.Rtsp.RtspProtocolConnectionOrder.OnlyTCP;
    }

    #endregion [Constructors]

    #region [Overriden dependency property methods]

    protected override string GetMediaPath()
    {
        string result = "/";
        return result;
    }

    protected override int GetTcpPort()
    {
        return RtspPort;
    }

    #endregion [Overriden dependency property methods]
}
