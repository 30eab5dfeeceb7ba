public partial class FeatureFlags
{
    /// <summary>
    /// Whether the client shows times with milliseconds (065's IndexatorChannelMapper); nothing sets it, so off.
    /// </summary>
    public static bool ShowMilliseconds => false;
}
