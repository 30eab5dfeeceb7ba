using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The Polyvision PVC cameras' protocol processor, one a camera service (PolyvisionPlugin sets it on the service); nothing calls
/// a member of it, so it only keeps the camera's connection parameters.
/// </summary>
public class PvcProtocolProcessor
{
    public PvcProtocolProcessor(ConnectionParameters conParams)
    {
        this.ConnectionParameters = conParams;
    }

    public ConnectionParameters ConnectionParameters { get; private set; }
}
