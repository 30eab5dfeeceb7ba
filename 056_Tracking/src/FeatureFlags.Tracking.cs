/// <summary>
/// The tracker's flag: the channels hand on every raw blob of a group as its objects when a file named "AllTracks"
/// stands in the server's working folder (looked for once, as NativeTracker.AllTracksFileExists does).
/// </summary>
public partial class FeatureFlags
{
    private static bool? _useRawBlobs;

    public static bool UseRawBlobs
    {
        get
        {
            if (!_useRawBlobs.HasValue)
                _useRawBlobs = System.IO.File.Exists("AllTracks");
            return _useRawBlobs.Value;
        }
    }
}
