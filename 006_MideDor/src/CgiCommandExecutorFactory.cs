/// <summary>
/// Gives the drivers their CGI command executor: a new HTTP client that throws on camera errors,
/// one per caller, so no cookies or state are shared between devices.
/// </summary>
public static class CgiCommandExecutorFactory
{
    public static CgiWebClient Create()
    {
        return new CgiWebClient();
    }
}
