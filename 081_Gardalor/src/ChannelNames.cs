/// <summary>
/// Holds one string constant, Web, whose value is its own name.
/// </summary>
internal static class ChannelNames
{
    public const string Web = "Web";
}
