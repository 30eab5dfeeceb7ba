using System;
using System.IO;

/// <summary>
/// Files the server keeps beside its program: ServerAddressFile holds the service name the server was
/// last started under (ServiceStartup reads it at start, writes it once started and deletes it at stop);
/// ServerStateFile holds the server's saved per-channel states (ServerStateManager) among its settings.
/// </summary>
internal static class AppPaths2
{
    internal static string ServerAddressFile
    {
        get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceName.txt"); }
    }

    internal static string ServerStateFile
    {
        get { return Path.Combine(AppDataLocator.GetAppDataPath(), "ServerConfigs", "ServerState"); }
    }
}
