/// <summary>
/// Two double constants in milliseconds, as their suffix marks: 30000 is 30 seconds and 5000 is 5
/// seconds.
/// </summary>
internal static class WaitTimeouts
{
    public const double MaxWaitMs = 30000d;
    public const double RetryDelayMs = 5000d;
}
