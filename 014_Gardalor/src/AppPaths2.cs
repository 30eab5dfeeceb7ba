using System;
using System.IO;

/// <summary>
/// Files the server keeps beside its program: ServerAddressFile holds the service name the server was
/// last started under (ServiceStartup reads it at start, writes it once started and deletes it at stop).
/// </summary>
internal static class AppPaths2
{
    internal static string ServerAddressFile
    {
        get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceName.txt"); }
    }
}
