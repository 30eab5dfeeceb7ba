/// <summary>
/// Holds network timeouts in milliseconds and a maximum retry count.
/// </summary>
public static class NetworkLimits
{
    public const int ConnectTimeoutMs = 10000;
    public const int ReceiveTimeoutMs = 15000;
    public const int SendTimeoutMs = 10000;
    public const int MaxRetryCount = 3;
}
