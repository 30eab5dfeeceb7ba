/// <summary>
/// Holds one string constant naming the web scheme.
/// </summary>
internal static class WebConstants
{
    public const string WebScheme = "Web";
}
