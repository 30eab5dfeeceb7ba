/*
 * Finds nbackup.exe for a Firebird instance whose folder is read from the DefaultInstance value
 * under a given HKLM key, preferring the bin subfolder.
 */
using System;
using System.IO;
using Microsoft.Win32;

internal class NBackupUtilityLocator
{
    /// <summary>
    /// A 64-bit process reads the 64-bit view and falls back to the 32-bit one; a 32-bit process
    /// reads only the 32-bit view. If no view has the key, path stays equal to registryKeyName and
    /// both candidates are built from that string.
    /// </summary>
    public static string LocateNBackupUtility(string registryKeyName)
    {
        var registryView = Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32;

        string path;
        if (!TryReadInstancePath(registryKeyName, registryView, registryKeyName, out path))
        {
            if (registryView == RegistryView.Registry64)
            {
                TryReadInstancePath(registryKeyName, RegistryView.Registry32, registryKeyName, out path);
            }
        }

        var nbackupBinPath = GetBinNBackupPath(path);
        var nbackupPath = GetRootNBackupPath(path);

        if (File.Exists(nbackupBinPath))
        {
            return nbackupBinPath;
        }
        if (File.Exists(nbackupPath))
        {
            return nbackupPath;
        }
        throw new FileNotFoundException(string.Format("Утилита nbackup не найдена. Место поиска: {0}; {1}", nbackupBinPath, nbackupPath));
    }

    /// <summary>
    /// Returns true whenever the key exists, even without a DefaultInstance value, in which case
    /// result is defaultPath.
    /// </summary>
    private static bool TryReadInstancePath(string keyName, RegistryView registryView, string defaultPath, out string result)
    {
        result = defaultPath;
        using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
        using (var firebirdKey = baseKey.OpenSubKey(keyName, false))
        {
            if (firebirdKey != null)
            {
                result = (string)firebirdKey.GetValue("DefaultInstance", defaultPath);
                return true;
            }
            return false;
        }
    }

    private static string GetBinNBackupPath(string path)
    {
        return Path.Combine(path, @"bin\nbackup.exe");
    }
    private static string GetRootNBackupPath(string path)
    {
        return Path.Combine(path, "nbackup.exe");
    }
}
