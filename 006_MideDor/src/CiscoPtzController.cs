using Gardalor.RealTimeFrameProviding;

/// <summary>
/// PTZ controller of the Cisco CIVS-IPC-2935 (006 CiscoCameraPlugin): made on the channel's connection parameters;
/// no file gives the camera's PTZ commands or presets, so it declares no move capabilities and no presets.
/// </summary>
class CiscoPtzController : PtzControllerBase
{
    public CiscoPtzController(ConnectionParameters conParams) : base(conParams)
    {
    }

    public override string[] GetPresetsNames()
    {
        return new string[0];
    }
}
