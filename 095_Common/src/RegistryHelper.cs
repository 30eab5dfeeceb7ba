/*
 * Reads registry values by opening a base key for a hive and view, then opening the subkey
 * read-only and fetching the value. ReadValue throws typed exceptions for a missing key or value.
 * ReadValueSafe catches these and any other error, logs them and returns an empty string, so the
 * public readers never throw on missing data.
 */
using System;
using Gardalor;
using Microsoft.Win32;

internal class RegistryValueNotFoundException : GardalorException
{
    public RegistryValueNotFoundException(string message)
        : base(message)
    {

    }
}

public static class RegistryReader
{
    private static object ReadValue(RegistryKey baseKey, string keyPath, string valueName)
    {
        using (RegistryKey key = baseKey.OpenSubKey(keyPath, false))
        {
            if (key == null) throw new RegistryKeyNotFoundException(string.Format("Не могу открыть ветку {0} IsOs64bit = {1} IsProcess64bit = {2}", keyPath, Environment.Is64BitOperatingSystem, Environment.Is64BitProcess));
            var value = key.GetValue(valueName);
            if (value == null) throw new RegistryValueNotFoundException(@"Не могу получить значение параметра " + valueName);
            return value;
        }
    }

    public static string GetLocalMachineValue(string keyPath, string valueName)
    {
        // Uses the 32-bit view of HKLM. Non-string values become null through the as cast, while a
        // failed lookup gives an empty string, so callers may get either null or empty.
        return (ReadValueSafe(RegistryHive.LocalMachine, keyPath, valueName, RegistryView.Registry32) as string)?.ToLower();
    }

    public static string GetCurrentUserValue(string keyPath, string valueName)
    {
        return (ReadValueSafe(RegistryHive.CurrentUser, keyPath, valueName) as string)?.ToLower();
    }

    private static object ReadValueSafe(RegistryHive hive, string keyPath, string valueName, RegistryView view = RegistryView.Default)
    {
        try
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, view)) return ReadValue(baseKey, keyPath, valueName);
            // коректно закрывать ключ, при применении using
        }
        catch (RegistryKeyNotFoundException keyException)
        {
            AppLog.Warning("Can't find registry key " + keyException.Message);
        }
        catch (RegistryValueNotFoundException valueException)
        {
            AppLog.Warning("Can't get registry parameter" + valueException.Message);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Unknown error while reading value from registry");
        }
        return string.Empty;
    }

    public static int GetCurrentUserInt(string keyPath, string valueName)
    {
        int result;
        // Any value type is parsed from its ToString form, so a DWORD 5 reads as 5, while a
        // missing value (an empty string) or non-numeric text gives 0.
        if (!int.TryParse(ReadValueSafe(RegistryHive.CurrentUser, keyPath, valueName)?.ToString(), out result)) { return 0; }
        return result;
    }
}
