/// <summary>
/// Holds four constant path-segment strings so callers share one spelling of each.
/// </summary>
internal static class ApiSegments
{
    public const string ChannelsSegment = "channels";
    public const string StatusSegment = "status";
    public const string ConfigSegment = "config";
    public const string DescriptionSegment = "description";
}
