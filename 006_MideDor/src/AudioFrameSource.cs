using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The camera's sound source ThreeDEyesPlugin hands its CameraService (AudioSource): stands nowhere and only that
/// constructor names it, so it holds the connection parameters it is made with; nothing reads it (README).
/// </summary>
public class AudioFrameSource
{
    private readonly ConnectionParameters _conParams;

    public AudioFrameSource(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }
}
