/*
 * Sends an RTSP play request for a fixed time range and adds the Require: onvif-replay header to
 * setup requests.
 */
using System;
using Gardalor;

internal class OnvifReplaySession : RtspPlayRequest
{
    public OnvifReplaySession(
        RtspStreamSettings settings,
        ITcpClientFactory tcpClientFactory,
        DateTime from,
        DateTime to)
        : base(settings, tcpClientFactory, from, to, "1.000", null, null)
    {
    }

    protected override string SetupExtraHeaders()
    {
        return
            "Require: onvif-replay\r\n";
    }
}
