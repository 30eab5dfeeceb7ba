using System.Collections.Generic;
using System.Threading;

using Gardalor.RealTimeFrameProviding;

using Basic.Protocols.RtspRtp.Rtsp;
using System.Security.Authentication;

public class RtspFrameProvider3 : RtspStreamBase2
{
    private readonly RtspUrlBuilder _rtspSession;

	public RtspFrameProvider3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
	{
        // Transports are listed in this order: TCP, then HTTP, then UDP.
        ConnectionTypes = new List<ConnectionType>() {
                ConnectionType.TCP,
                ConnectionType.HTTP,
                ConnectionType.UDP
            };

        _rtspSession = new RtspUrlBuilder(conParams, subParams);
	}

    /// <summary>
    /// Loads the camera's RTSP settings first, so the path and port read later by the base class
    /// come from them.
    /// </summary>
    protected override bool Initialize(CancellationToken token)
    {
        _rtspSession.LoadRtspSettings();
        return base.Initialize(token);
    }

    protected override string GetStreamAddress()
    {
        return _rtspSession.Path();
    }

    protected override int GetPort()
    {
        return _rtspSession.GetPort();
    }
}
