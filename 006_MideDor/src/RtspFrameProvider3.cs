/*
 * Opens an RTSP stream whose media path and server port both come from an RtspUrlBuilder. The
 * builder is made from the same connection and substream parameters as the provider.
 */
using System.Collections.Generic;
using System.Threading;

using Gardalor.RealTimeFrameProviding;

using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Security.Authentication;

public class RtspFrameProvider3 : RtspFrameProvider
{
    private readonly RtspUrlBuilder _rtspSession;

	public RtspFrameProvider3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
	{
        // Transports are tried in this order: TCP, then HTTP (the base speaks no UDP).
        StreamOptions4.ConnectionOrder = RtspProtocolConnectionOrder.FirstTCPThenHTTP;

        _rtspSession = new RtspUrlBuilder(conParams, subParams);
	}

    protected override bool OpenStream(CancellationToken token)
    {
        // Settings are reloaded on every open, before the base opening runs, so each attempt works
        // from freshly loaded settings rather than those of an earlier one.
        _rtspSession.LoadRtspSettings();
        return base.OpenStream(token);
    }

    protected override string GetMediaPath()
    {
        return _rtspSession.Path();
    }

    protected override int GetTcpPort()
    {
        return _rtspSession.GetServerRtspPort();
    }
}
