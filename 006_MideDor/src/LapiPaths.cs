/// <summary>
/// Relative request paths for LAPI calls; the video encode and record stream paths address channel
/// 0.
/// </summary>
public static class LapiPaths {
    
    public const string VideoEncodePath = "/LAPI/V1.0/Channel/0/Media/VideoEncode";
    
    public const string TimePath = "/LAPI/V1.0/System/TimePrivate";
    
    public const string RecordStreamPath = "/LAPI/V1.0/Channel/0/Media/RecordStream";
}
