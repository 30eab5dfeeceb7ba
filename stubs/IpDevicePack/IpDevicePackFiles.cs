// Stand-in for the file list of the IP device pack (the separately installed package of camera libraries the
// server reports the version of): the names of its two libraries that carry the pack's version.
public static class IpDevicePackFiles
{
    public static class Names
    {
        public static string PrimaryLibrary()
        {
            return "IpDevicePack.dll";
        }

        public static string SecondaryLibrary()
        {
            return "IpDevicePack.Devices.dll";
        }
    }
}
