using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The PTZ controller DevTypeRegistrar hands the Sigma/MicroDigital service (its ArchiveSourceProvider). Nothing names
/// the device's PTZ commands, so it has the built base's behaviour only, and no presets.
/// </summary>
public class ConnectionHelper2 : PtzControllerBase
{
    public ConnectionHelper2(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override string[] GetPresetsNames()
    {
        return new string[0];
    }
}
