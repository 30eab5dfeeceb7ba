using Gardalor;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.Ip.Cameras.Common.Rtp;

/// <summary>
/// A Uniview recorder channel's live video (006 UniviewDeviceRegistrar.cs, the NVR type's main and extra streams): RTSP on
/// port 554, path /unicast/c&lt;channel&gt;/s&lt;0 main, 1 other&gt;/live, as the same recorder type's other version
/// (006 Plugin.2.2.cs, UnicastStream) gives them.
/// </summary>
internal class NvrMainStreamFrameSource : RtspFrameProvider
{
    public NvrMainStreamFrameSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override string GetMediaPath()
    {
        int streamId = subParams.StreamType == Gardalor.StreamTypes.Main ? 0 : 1;
        return string.Format("/unicast/c{0}/s{1}/live", conParams.ChannelNum, streamId);
    }
}
