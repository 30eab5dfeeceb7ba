/// <summary>
/// Holds compile-time constants for timeouts, retry count, item and percent limits, width ratio and
/// thresholds, plus a read-only 800 by 600 default window size.
/// </summary>
internal class AppDefaults
{
	public const int TimeoutMilliseconds = 10000;
	public const int RetryCount = 3;
	public const int MaxItems = 6;
	public const int PercentLimit = 70;
	public const double TargetWidthRatio = 80.0;
	public const double LowThreshold = 0.7;
	public const double HighThreshold = 0.9;

	public static readonly Gardalor.Int32Size DefaultWindowSize = new Gardalor.Int32Size(800, 600);
}
