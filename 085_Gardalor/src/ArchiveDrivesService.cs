using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// The machine's drives as the archive sees them: every drive, and the drive a path lies on.
/// </summary>
public class ArchiveDrivesService
{
    /// <summary>Creates the folder (and its parents) where the archive keeps a file.</summary>
    public void CreateDirectory(string path)
    {
        Directory.CreateDirectory(path);
    }

    public IEnumerable<DriveInfo> GetDrives()
    {
        return DriveInfo.GetDrives();
    }

    /// <summary>
    /// The drive holding path: the one whose root is the longest start of the full path (a mount point under another
    /// drive's root wins over that drive).
    /// </summary>
    public DriveInfo GetDriveInfo(string path)
    {
        var fullPath = Path.GetFullPath(path);
        var drive = GetDrives()
            .Where(d => IsUnder(fullPath, d.RootDirectory.FullName))
            .OrderByDescending(d => d.RootDirectory.FullName.Length)
            .FirstOrDefault();
        return drive ?? new DriveInfo(Path.GetPathRoot(fullPath));
    }

    /// <summary>
    /// The path of the database backup tool (nbackup): the one in the given server folder when it is there, else the
    /// first one found on PATH; empty when there is none, so the caller looks again next time.
    /// </summary>
    public string GetIbManagerProcessPath(string serverDirectory)
    {
        var folders = new List<string> { serverDirectory, Path.Combine(serverDirectory ?? string.Empty, "bin") };
        folders.AddRange((Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator));
        foreach (var folder in folders.Where(f => !string.IsNullOrEmpty(f)))
        {
            foreach (var name in new[] { "nbackup.exe", "nbackup" })
            {
                var candidate = Path.Combine(folder, name);
                if (File.Exists(candidate))
                    return candidate;
            }
        }
        return string.Empty;
    }

    private static bool IsUnder(string path, string root)
    {
        var comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        if (!path.StartsWith(root, comparison))
            return false;
        return path.Length == root.Length || root.EndsWith(Path.DirectorySeparatorChar.ToString()) || path[root.Length] == Path.DirectorySeparatorChar;
    }
}
