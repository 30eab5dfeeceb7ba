/// <summary>
/// Holds two fixed sync timeouts in milliseconds: 30 and 5 seconds.
/// </summary>
internal static class SyncTimeouts
{
	public const double LongTimeoutMs = 30000.0;

	public const double ShortTimeoutMs = 5000.0;
}
