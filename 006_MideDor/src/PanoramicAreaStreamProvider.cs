/*
 * RTSP frame provider on port 554 whose media path comes from the panoramic area number in the
 * connection parameters.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
internal class PanoramicAreaStreamProvider : RtspFrameProvider {
    public PanoramicAreaStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
    }
    protected override string GetMediaPath() {
        // The cast through object requires PanoramicMode to hold a PanoramicModeAreaNumber. Area 2
        // gives "/Streaming/Channels/201".
        Gardalor.RealTimeFrameProviding.PanoramicModeAreaNumber areaMode = (Gardalor.RealTimeFrameProviding.PanoramicModeAreaNumber)(object)base.ConParams.PanoramicMode;
        string path = string.Format("/Streaming/Channels/{0}01", (object)areaMode.AreaNumber);
        return path;
    }
    protected override int GetTcpPort() {
        return 554;
    }
}
