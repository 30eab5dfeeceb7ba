using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Written (part devPlug68; EtroVisionPlugin.cs sets it as the EVxxxx/Nxx series' PTZ controller, CameraService's
/// ArchiveSourceProvider, declared nowhere): on 003's PtzControllerBase with the constructor its caller calls; no file
/// gives the camera's PTZ commands, so it keeps the base's moves and names no preset.
/// </summary>
internal class AlarmEventSource : PtzControllerBase
{
    public AlarmEventSource(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override string[] GetPresetsNames()
    {
        return new string[0];
    }
}
