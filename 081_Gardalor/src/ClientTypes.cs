/// <summary>
/// Holds the client type name "Web" as a shared compile-time constant.
/// </summary>
internal static class ClientTypes
{
    public const string WebClientType = "Web";
}
