using System.IO;

/// <summary>
/// Where the archive lies by default: the archive folder on a drive (a drive's logic drive config is looked for there
/// when it is not at the configured path), the folder of the archive files inside it, and the archive id file an old
/// version kept in the server's data folder (16 bytes, the archive id).
/// </summary>
public static class ArchivePathDefaults
{
    /// <summary>The archive files' folder of a logic drive (ArchiveManager, built with the archive engine, names the same).</summary>
    public static readonly string FilesFolderName = "files";

    public static string GetDefaultArchiveFolder()
    {
        return "GardalorArchive";
    }

    public static string GetOldArchiveConfigPath()
    {
        return Path.Combine(AppDataLocator.GetAppDataPath(), "archive.conf");
    }

    /// <summary>The file the archive keeps its system state in (ArchiveManager2: Run while it works, Stop once stopped).</summary>
    public static string GetStateFilePath()
    {
        return Path.Combine(AppDataLocator.GetAppDataPath(), "ArchiveState");
    }
}
