using System.Collections.Generic;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;

internal class MilesightRtspSource : RtspStreamBase2
{
    #region [Public const]

    /// <summary>
    /// Fixed RTSP port used regardless of connection parameters.
    /// </summary>
    public const int RtspPort = 8086;

    #endregion [Public const]

    #region [Constructors]

    public MilesightRtspSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Only interleaved TCP transport is attempted.
        ConnectionTypes = new List<ConnectionType>
        {
            ConnectionType.TcpInterleaved
        };
    }

    #endregion [Constructors]

    #region [Overriden dependency property methods]

    protected override string GetGetRequest()
    {
        // The stream is requested at the root path.
        string result = "/";
        return result;
    }

    protected override int GetPort()
    {
        return RtspPort;
    }

    #endregion [Overriden dependency property methods]
}
