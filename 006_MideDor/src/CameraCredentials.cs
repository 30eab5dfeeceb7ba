using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The TSi-SDW211Z22's PTZ controller, on its own TCP port PtzPort (TantosPlugin registers it as an external port). Neither
/// the port's value nor its command format is given by any file: the port takes 5000 (chosen), no command is sent, and
/// the camera has no presets to name; every move stays the base's.
/// </summary>
public class CameraCredentials : PtzControllerBase
{
    public const int PtzPort = 5000;

    public CameraCredentials(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override string[] GetPresetsNames()
    {
        return new string[0];
    }
}
