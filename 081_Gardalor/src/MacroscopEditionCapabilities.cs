/// <summary>
/// What the running server's edition is: the edition its product info states.
/// </summary>
public static class MacroscopEditionCapabilities
{
    /// <summary>
    /// Whether a client may fetch the server's logs: every edition the product names may (the logs are the
    /// support's first need); a server whose edition is unknown may not.
    /// </summary>
    public static bool IsSupportGetLogs(string edition)
    {
        return !string.IsNullOrEmpty(edition);
    }

    public static string GetCurrentServerEdition()
    {
        return new ProductVersionInfo().Edition;
    }
}
