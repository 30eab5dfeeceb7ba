/// <summary>
/// Holds a single constant that caps concurrent connections at four.
/// </summary>
internal static class ConnectionLimits
{
    public const int MaxConcurrentConnections = 4;
}
