/*
 * Live stream provider derived from OnvifLiveStream whose only change is the client options it
 * builds: the connection parameters and the base AllSubParams, with three fixed boolean flags.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;

/// <summary>
/// Frame provider для устройств Dynacolor
/// </summary>
class CameraStreamProvider11 : OnvifLiveStream
{
    public CameraStreamProvider11(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override StreamProviderBase3 CreateClientOptions()
    {
        return new StreamProviderBase3(conParams, base.AllSubParams, null, false, false, true);
    }
}
