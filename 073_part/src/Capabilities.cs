/*
 * Reports live view, playback, archive and events as supported, each method returning constant
 * true.
 */
using Gardalor;

public class Capabilities : IService, ICapabilities
{
    public bool SupportsLiveView()
    {
        return true;
    }

    public bool SupportsPlayback()
    {
        return true;
    }

    public bool SupportsArchive()
    {
        return true;
    }

    public bool SupportsEvents()
    {
        return true;
    }
}
