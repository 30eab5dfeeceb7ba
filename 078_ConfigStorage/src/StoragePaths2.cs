using System.IO;

/// <summary>
/// Where the server kept its configuration before the configuration storage (the old layout that
/// ServerConfigUpgradeManager upgrades from and then deletes): the server's data folder, the common
/// configuration file in it and the folder of the plans, one folder per configuration id. No file of the
/// program names these places; the names here follow the members' names.
/// </summary>
internal static class StoragePaths2
{
    public static string GetServerDataDirectory()
    {
        return Path.Combine(AppDataLocator.GetAppDataPath(), "ServerData");
    }

    public static string GetConfigFilePath()
    {
        return Path.Combine(GetServerDataDirectory(), "CommonServerConfig.CmnConf");
    }

    public static string CommonServerConfigFilePath
    {
        get { return GetConfigFilePath(); }
    }

    public static string GetServerConfigsAndTemplatesDirPath()
    {
        return Path.Combine(GetServerDataDirectory(), "ServerConfigsAndTemplates");
    }
}
