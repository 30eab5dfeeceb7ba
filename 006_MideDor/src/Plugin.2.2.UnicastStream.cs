// The class UnicastStream, the Uniview recorder's live stream (RTSP 554, /unicast/c<channel>/s<0 main, 1 other>/live),
// which UniviewDeviceRegistrar.cs names NvrMainStreamFrameSource. Joined (README): CameraStreamBase4 (out) = 003's
// RtspFrameProvider, its hooks RtspPort/GetRequestPath = GetTcpPort/GetMediaPath; StreamTypes.Main qualified (the base's
// member StreamTypes hides it).
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using CameraStreamBase4 = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

class UnicastStream : CameraStreamBase4
{
    public UnicastStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    protected override int GetTcpPort()
    {
        // The port is fixed at 554, whatever the connection parameters hold.
        return 554;
    }

    protected override string GetMediaPath()
    {
        // Every stream type other than Main is requested as s1. Example: channel 2, non-main
        // stream gives "/unicast/c2/s1/live".
        int streamId = subParams.StreamType == Gardalor.StreamTypes.Main ? 0 : 1;
        string result = string.Format("/unicast/c{0}/s{1}/live", conParams.ChannelNum, streamId);
        return result;
    }
}
