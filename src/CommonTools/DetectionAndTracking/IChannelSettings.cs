namespace CommonTools.DetectionAndTracking
{
    /// <summary>
    /// A detecting and tracking plug-in's settings for one channel (the tracker's, 060; interactive search's, 088): the
    /// detection and tracking options they call for.
    /// </summary>
    public interface IChannelSettings
    {
        DetectionAndTrackingOptions GetDetectionAndTrackingOptions { get; }
    }
}
