/// <summary>
/// The edition the server runs as (the product's edition, ProductVersionInfo.Edition) and what the edition lets the
/// server do: every edition of the product opens UPnP devices, shares its folders on the network, sets the
/// machine's network interfaces, installs updates, restarts the computer and installs a licence on it, reads the
/// drives' hardware and gives a client its logs; a server that names no edition does none of these.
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

    public static bool IsSupportRestart(string edition)
    {
        return !string.IsNullOrEmpty(edition);
    }

    public static bool IsSupportInstallLicence(string edition)
    {
        return !string.IsNullOrEmpty(edition);
    }

    public static bool IsSupportDriveHadwareInfo(string edition)
    {
        return !string.IsNullOrEmpty(edition);
    }

    public static bool IsSupportGetLogs(string edition)
    {
        return !string.IsNullOrEmpty(edition);
    }
}
