/*
 * Supplies the base frame provider with its RTSP endpoint. The media path comes from a camera
 * lookup through CameraEndpointClient, which has its own fallback. The port is always 554, and the
 * camera is not asked for it.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Gardalor.IpDevices.Util;

internal class CameraFrameSource : BaseFrameProvider2
{
    private readonly CameraEndpointClient _endpointClient;
    public CameraFrameSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _endpointClient = new CameraEndpointClient(conParams, subParams);
    }

    protected override int GetRtspPort()
    {
        return 554;
    }

    protected override string GetMediaPath()
    {
        var path = _endpointClient.GetMediaPath();
        return path;
    }
}
