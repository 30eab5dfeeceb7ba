using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The Milesight plug-in's event connection to a camera (MilesightPlugin hands it to the camera service, which keeps it).
/// </summary>
public class OnvifEventConnection
{
    private readonly ConnectionParameters _conParams;

    public OnvifEventConnection(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }
}
