/// <summary>
/// Track count and duration in seconds of a media file.
/// </summary>
public struct MediaFileInfo
{
    public int TrackCount;
    public double DurationSeconds;
}
