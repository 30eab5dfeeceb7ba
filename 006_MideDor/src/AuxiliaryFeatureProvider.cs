using Gardalor.RealTimeFrameProviding;

/// <summary>
/// 006 MacroscopPlugin22.cs hands one to the OMNY PRO v1's camera service as its AuxiliaryFeatures. The camera's auxiliary
/// features on the channel's connection. Its one caller only makes it, and the service reads nothing of it, so it keeps the
/// channel's connection and no more.
/// </summary>
public class AuxiliaryFeatureProvider
{
    private readonly ConnectionParameters _conParams;

    public AuxiliaryFeatureProvider(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }
}
