using System;
using System.IO;
using Microsoft.Win32;

/// <summary>
/// The machine the server runs on, as its firmware names it: the vendor an OEM edition's key must
/// match.
/// </summary>
public class ServiceInfo
{
    private readonly string _manufacturer;

    public ServiceInfo(string manufacturer)
    {
        _manufacturer = manufacturer ?? string.Empty;
    }

    /// <summary>The machine's manufacturer; empty when the firmware names none.</summary>
    public string GetText()
    {
        return _manufacturer;
    }
}

public static class ServiceInfoFactory
{
    private const string BiosKey = @"HARDWARE\DESCRIPTION\System\BIOS";
    private const string DmiVendorFile = "/sys/class/dmi/id/sys_vendor";

    /// <summary>
    /// Reads the manufacturer from the BIOS description in the registry on Windows, from the DMI
    /// tables elsewhere; a failed read gives an empty name and is logged.
    /// </summary>
    public static ServiceInfo Create()
    {
        string manufacturer = null;
        try
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                using (var key = Registry.LocalMachine.OpenSubKey(BiosKey))
                    manufacturer = key == null ? null : key.GetValue("SystemManufacturer") as string;
            }
            else if (File.Exists(DmiVendorFile))
            {
                manufacturer = File.ReadAllText(DmiVendorFile);
            }
        }
        catch (Exception e)
        {
            LoggerFactory.LogException(e, "");
        }
        return new ServiceInfo(manufacturer == null ? null : manufacturer.Trim());
    }
}
