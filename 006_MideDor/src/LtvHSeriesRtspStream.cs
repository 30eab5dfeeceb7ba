using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;
using Basic;

/// <summary>
/// Драйвер к LTV-H-Series
/// </summary>
// Named LtvHSeriesRtspStream here: ALinkingPlugin.cs keeps RtspStreamProvider as an alias of its own MJPEG driver.
internal class LtvHSeriesRtspStream : RtspFrameProvider
{
    private readonly LtvCameraClient _cameraClient;

    public LtvHSeriesRtspStream(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        _cameraClient = new LtvCameraClient(conParams, subParams);
        // Set in the constructor so the base class sees the option before streaming starts.
        StreamOptions4.UseKeepAlive = true;
    }

    protected override int GetTcpPort()
    {
        // Always the standard RTSP port 554; the port in the connection parameters is not used
        // here.
        return 554;
    }

    /// <summary>
    /// Can issue camera HTTP requests, so each call may block on the network.
    /// </summary>
    protected override string GetMediaPath()
    {
        return _cameraClient.GetMediaPath();
    }
}
