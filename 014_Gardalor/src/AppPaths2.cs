using System;
using System.IO;

/// <summary>
/// Files the server keeps beside its program: ServerAddressFile holds the service name the server was
/// last started under (ServiceStartup reads it at start, writes it once started and deletes it at stop).
/// In the data folder: the server's configuration folder, the count of its starts and its saved state.
/// </summary>
internal static class AppPaths2
{
    internal static string ServerAddressFile
    {
        get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceName.txt"); }
    }

    internal static string ConfigDirectory
    {
        get { return Path.Combine(AppDataLocator.GetAppDataPath(), "ServerConfigs"); }
    }

    internal static string InitCounterFile
    {
        get { return Path.Combine(AppDataLocator.GetAppDataPath(), "InitCounter"); }
    }

    internal static string ServerStateFile
    {
        get { return Path.Combine(AppDataLocator.GetAppDataPath(), "ServerState"); }
    }
}
