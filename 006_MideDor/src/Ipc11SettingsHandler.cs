using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The GarvoLix legacy IPS's H.264 stream and its settings writer (006 CameraDevicePlugin3.cs names it for both; no file
/// declares it): the SNL live stream (RtspPortResolver2, /snl/live), and SetCameraSettings, which sends nothing, as its
/// H.265 sister's (PortProbeCameraStream.SetCameraSettings) sends nothing.
/// </summary>
internal class Ipc11SettingsHandler : RtspPortResolver2
{
    public Ipc11SettingsHandler(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
    }
}
