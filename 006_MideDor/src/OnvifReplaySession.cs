using System;
using Gardalor;

/// <summary>
/// RTSP session that replays camera recordings between from and to.
/// </summary>
internal class OnvifReplaySession : RtspRequestBase
{
    public OnvifReplaySession(
        ArchiveStreamSettings settings,
        ITcpClientFactory tcpClientFactory,
        DateTime from,
        DateTime to)
        : base(settings, tcpClientFactory, from, to, "1.000", null, null)
    {
    }

    protected override string GetRequireHeader()
    {
        // Replay requests to the camera must carry this Require header.
        return
            "Require: onvif-replay\r\n";
    }
}
