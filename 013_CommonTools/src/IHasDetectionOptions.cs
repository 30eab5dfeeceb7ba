/*
 * Exposes which DetectionAndTrackingOptions flags an implementation has switched on.
 */
using CommonTools.DetectionAndTracking;

public interface IHasDetectionOptions
{
	DetectionAndTrackingOptions EnabledOptions { get; }
}
