/// <summary>
/// Holds one public retry-count constant, fixed at compile time, for shared use.
/// </summary>
public static class ProtocolLimits
{
    public const int MaxRetryCount = 12;
}
