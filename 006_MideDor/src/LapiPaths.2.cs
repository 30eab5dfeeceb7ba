/// <summary>
/// Fixed LAPI request paths; the video encode and record stream paths address channel 0 only.
/// </summary>
public static class LapiPaths
{
    public const string VideoEncodePath = "/LAPI/V1.0/Channel/0/Media/VideoEncode";
    public const string TimePrivatePath = "/LAPI/V1.0/System/TimePrivate";
    public const string RecordStreamPath = "/LAPI/V1.0/Channel/0/Media/RecordStream";
}
