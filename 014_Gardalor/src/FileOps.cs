using System;
using System.IO;

/// <summary>
/// File operations of the server's backups and folder moves; a path may name a file or a whole folder.
/// </summary>
internal static class FileOps
{
    internal static bool Exists(string path)
    {
        return File.Exists(path) || Directory.Exists(path);
    }

    /// <summary>Copies a file (over an existing one) or a folder with everything in it.</summary>
    internal static void Copy(string source, string destination)
    {
        if (!Directory.Exists(source))
        {
            File.Copy(source, destination, true);
            return;
        }
        Directory.CreateDirectory(destination);
        foreach (var file in Directory.GetFiles(source))
            Copy(file, Path.Combine(destination, Path.GetFileName(file)));
        foreach (var directory in Directory.GetDirectories(source))
            Copy(directory, Path.Combine(destination, Path.GetFileName(directory)));
    }

    /// <summary>Deletes a file, or a folder with everything in it.</summary>
    internal static void Delete(string path)
    {
        if (Directory.Exists(path))
            Directory.Delete(path, true);
        else
            File.Delete(path);
    }

    /// <summary>Writes the bytes as the whole file, replacing one that is there.</summary>
    internal static void WriteAllBytes(string path, byte[] bytes)
    {
        File.WriteAllBytes(path, bytes);
    }

    /// <summary>Deletes a file; false when it could not be deleted (in use, no access, a bad path).</summary>
    internal static bool TryDeleteFile(string path)
    {
        try
        {
            File.Delete(path);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>A path that is given and names an existing file or folder.</summary>
    internal static bool IsValidPath(string path)
    {
        return !string.IsNullOrEmpty(path) && Exists(path);
    }
}
