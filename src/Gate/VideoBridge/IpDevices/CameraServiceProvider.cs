namespace Gate.VideoBridge.IpDevices
{
    /// <summary>The device registry that builds a channel's camera service from the installed device plug-ins.</summary>
    internal static class CameraServiceProvider
    {
        public static Gardalor.ServerPluginHost GetInstance()
        {
            return PluginFactory.GetDeviceRegistry();
        }
    }
}
