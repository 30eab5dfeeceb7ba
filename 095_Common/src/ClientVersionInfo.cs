/*
 * Reads the client's install path and version from local-machine registry values "Path" and
 * "Version" under the brand key "ClientUpdate", whose path is rebuilt on each access.
 */
using System;
using CommonTools.RegistryKey;

internal class ClientVersionInfo : IClientVersionInfo
{
    public string GetPath()
    {
        return RegistryReader.GetLocalMachineValue(GuardRegistryKeyPath, Path);
    }

    public System.Version GetVersion()
    {
        // Throws if the stored value is missing or not a dotted version string.
        return new System.Version(RegistryReader.GetLocalMachineValue(GuardRegistryKeyPath, Version));
    }

    private const string Path = "Path";
    private const string Version = "Version";
    private const string GuardRegistryKey = "ClientUpdate";
    
    private static string GuardRegistryKeyPath
        => RegistryPaths.GetBrandAppPath(GuardRegistryKey, default(RegistryKeyLocation), default(RegistryKeyLocationMode));
}
