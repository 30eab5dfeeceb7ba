using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;
using System;

/// <summary>
/// Stream with a fixed port 554. The main stream maps to /ch00/0 and all other types to /ch00/1.
/// </summary>
internal class Ch00Stream : RtspFrameProvider
{
    public Ch00Stream(ConnectionParameters conParams, SubStreamParameters subParams)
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
        String.Format("/ch00/{0}",
        (SubParams.StreamType == Gardalor.StreamTypes.Main) ? 0 : 1);

        return psPath;
    }
}
