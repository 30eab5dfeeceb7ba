namespace Gardalor.IpDevices
{
    /// <summary>
    /// State the camera streams share with the server: the server sets SystemStarted once it has started, and the
    /// streams wait for it before they connect.
    /// </summary>
    public static class IpDevicesCommon
    {
        public static volatile bool SystemStarted;
    }
}
