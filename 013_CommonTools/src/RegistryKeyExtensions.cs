/*
 * Turns the registry enums into path text: a location plus a mode becomes a key path such as
 * HKLM\Software, and a view value becomes an optional Wow6432Node\ prefix. ToKeyPath builds its
 * tail with ToModeName, and every switch throws ArgumentOutOfRangeException for an unlisted value.
 */
using System;
using CommonTools.RegistryKey;

public static class RegistryKeyExtensions
{
    public static string ToKeyPath(this RegistryKeyLocation registryKeyLocation, RegistryKeyLocationMode registryKeyLocationMode = RegistryKeyLocationMode.Software)
    {
        switch (registryKeyLocation)
        {
            case RegistryKeyLocation.Default:
                // Default gives only the mode name, with no hive prefix, for example Software.
                return $"{registryKeyLocationMode.ToModeName()}";

            case RegistryKeyLocation.Hkcu:
                return $@"HKCU\{registryKeyLocationMode.ToModeName()}";

            case RegistryKeyLocation.Hklm:
                return $@"HKLM\{registryKeyLocationMode.ToModeName()}";

            default:
                throw new ArgumentOutOfRangeException(nameof(registryKeyLocation), registryKeyLocation, null);
        }
    }

    public static string ToModeName(this RegistryKeyLocationMode registryKeyLocationMode)
    {
        switch (registryKeyLocationMode)
        {
            case RegistryKeyLocationMode.Software:
                return @"Software";

            case RegistryKeyLocationMode.System:
                return @"System";

            default:
                throw new ArgumentOutOfRangeException(nameof(registryKeyLocationMode), registryKeyLocationMode, null);
        }
    }

    public static string ToWowPrefix(this RegistryWowVersion registryWowVersion)
    {
        switch (registryWowVersion)
        {
            case RegistryWowVersion.Default:
                return string.Empty;

            case RegistryWowVersion.Wow:
                // The trailing backslash lets this be joined directly before the next key name,
                // and Default's empty string leaves that same join unchanged.
                return @"Wow6432Node\";

            default:
                throw new ArgumentOutOfRangeException(nameof(registryWowVersion), registryWowVersion, null);
        }
    }
}
