/// <summary>
/// Network timeouts in milliseconds and a retry cap, as shared constants.
/// </summary>
public static class NetworkLimits
{
    public const int ConnectTimeoutMs = 10000;
    /// <summary>
    /// 15000 ms is 15 seconds, half again the 10-second connect and read timeouts.
    /// </summary>
    public const int LongTimeoutMs = 15000;
    public const int ReadTimeoutMs = 10000;
    public const int MaxRetryCount = 3;
}
