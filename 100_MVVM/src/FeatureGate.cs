/// <summary>
/// The abandoned object viewer's switch for the static (unmovable) objects' rectangles (100's visualiser and renderer):
/// nothing sets it, so they stay hidden.
/// </summary>
internal static class FeatureGate
{
    public static bool ShowUnmovableObjects()
    {
        return false;
    }
}
