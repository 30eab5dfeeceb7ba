public partial class FeatureFlags
{
    /// <summary>
    /// Whether the client shows times with milliseconds (065's IndexatorChannelMapper); nothing sets it, so off.
    /// </summary>
    public static bool ShowMilliseconds => false;

    /// <summary>
    /// Whether a cross-camera search gives the track of a found part (065's CrossCameraSearchBase); nothing sets it, so off.
    /// </summary>
    public static bool IsFrameTrackEnabled => false;
}
