/// <summary>
/// Shared JSON key names for channels, status, config and description fields.
/// </summary>
internal static class JsonPropertyNames
{
    public const string ChannelsKey = "channels";
    public const string StatusKey = "status";
    public const string ConfigKey = "config";
    public const string DescriptionKey = "description";
}
