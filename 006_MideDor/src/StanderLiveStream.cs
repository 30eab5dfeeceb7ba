using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;
using System;

/// <summary>
/// Stream with a fixed port 554. Main maps to /stander/livestream/0/0 and all other types to
/// /stander/livestream/0/1.
/// </summary>
internal class StanderLiveStream : RtspFrameProvider
{
    public StanderLiveStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override string GetMediaPath()
    {
        string psPath =
        String.Format("/stander/livestream/0/{0}",
        (SubParams.StreamType == Gardalor.StreamTypes.Main) ? 0 : 1);

        return psPath;
    }
}
