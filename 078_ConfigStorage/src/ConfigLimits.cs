/// <summary>
/// Holds one compile-time limit: a maximum retry count of four.
/// </summary>
internal static class ConfigLimits
{
	public const int MaxRetryCount = 4;
}
