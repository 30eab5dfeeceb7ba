namespace CommonTools.RegistryKey
{
    /// <summary>Where a key lies under the hive the caller opens (the machine's or the user's).</summary>
    public static class RegistryKeyLocator
    {
        private const string Software = "SOFTWARE\\";
        private const string Uninstall = "Microsoft\\Windows\\CurrentVersion\\Uninstall";

        /// <summary>A key under the software key.</summary>
        public static string GetLocation(string subKey, RegistryKeyLocation location)
        {
            return Software + subKey;
        }

        /// <summary>The uninstall entries' key, in the system's own view or the 32-bit programs' view (Wow6432Node).</summary>
        public static string GetLocation(RegistryKeyLocation location, RegistryWowVersion wowVersion)
        {
            return wowVersion == RegistryWowVersion.Version32 ? Software + "WOW6432Node\\" + Uninstall : Software + Uninstall;
        }
    }
}
