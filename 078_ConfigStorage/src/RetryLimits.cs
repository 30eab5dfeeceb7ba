/// <summary>
/// Holds the one shared retry ceiling, currently set to four.
/// </summary>
internal static class RetryLimits
{
    public const int MaxRetryCount = 4;
}
