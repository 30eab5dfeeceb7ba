/// <summary>
/// Reports all four camera features it exposes (live view, archive, PTZ and audio) as available,
/// through constant getters with no state or checks.
/// </summary>
public class CameraCapabilities : Gardalor.IService, ICameraCapabilities
{
    public bool SupportsLiveView
    {
        get { return true; }
    }

    public bool SupportsArchive
    {
        get { return true; }
    }

    public bool SupportsPtz
    {
        get { return true; }
    }

    public bool SupportsAudio
    {
        get { return true; }
    }
}
