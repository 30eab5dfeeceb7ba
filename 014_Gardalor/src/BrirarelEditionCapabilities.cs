/// <summary>
/// The edition the server runs as (the product's edition, ProductVersionInfo.Edition) and what the edition lets the
/// server do: every edition of the product opens UPnP devices, shares its folders on the network, sets the
/// machine's network interfaces and installs updates; a server that names no edition does none of these.
/// </summary>
public static class BrirarelEditionCapabilities
{
    public static string GetCurrentServerEdition()
    {
        return new ProductVersionInfo().Edition;
    }

    public static bool IsSupportUpnp(string edition)
    {
        return !string.IsNullOrEmpty(edition);
    }

    public static bool IsSupportNetworkSharing(string edition)
    {
        return !string.IsNullOrEmpty(edition);
    }

    public static bool IsSupportNetworkInterfaces(string edition)
    {
        return !string.IsNullOrEmpty(edition);
    }

    public static bool IsSupportUpdate(string edition)
    {
        return !string.IsNullOrEmpty(edition);
    }
}
