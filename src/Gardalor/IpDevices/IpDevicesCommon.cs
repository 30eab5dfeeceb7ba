namespace Gardalor.IpDevices
{
    /// <summary>
    /// State the camera streams share with the server: the server sets SystemStarted once it has started, and the
    /// streams wait for it before they connect.
    /// </summary>
    public static class IpDevicesCommon
    {
        public static volatile bool SystemStarted;

        /// <summary>The folder the assembly was loaded from (where its Externals folder lies).</summary>
        public static string GetAssemblyDirectory(System.Reflection.Assembly assembly)
        {
            return System.IO.Path.GetDirectoryName(assembly.Location);
        }
    }
}
