using System;

/// <summary>
/// The running program's version as the update processors compare it with a client's: its version string and
/// product type name are the product info's build version and edition (ProductVersionInfo); the operating system
/// version an update requires is the one this server runs on (no file names another).
/// </summary>
public class AppVersion
{
    private static readonly AppVersion Current = new AppVersion();

    public static AppVersion GetCurrent()
    {
        return Current;
    }

    public static AppVersion GetInstance()
    {
        return Current;
    }

    public static AppVersion GetCurrentProduct()
    {
        return Current;
    }

    public string GetVersionString()
    {
        return new ProductVersionInfo().BuildVersion;
    }

    public string GetProductTypeName()
    {
        return new ProductVersionInfo().Edition;
    }

    public string GetRequieredOsVersion()
    {
        return Environment.OSVersion.Version.ToString();
    }
}
