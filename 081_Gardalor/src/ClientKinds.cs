/// <summary>
/// Holds one client-type string constant for callers to share.
/// </summary>
internal static class ClientKinds
{
    public const string WebClientType = "Web";
}
