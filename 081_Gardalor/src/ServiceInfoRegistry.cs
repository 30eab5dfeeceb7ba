// ReSharper disable once CheckNamespace
internal static class ServiceInfoRegistry
{
    #region Public Static Properties

    /// <summary>
    /// Each property returns the same static instance on every call, so all callers in the process
    /// share one descriptor per service. The properties read the fields only when called, after
    /// type initialization has created them, so declaring the fields below the properties is
    /// harmless.
    /// </summary>
    public static Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.DeviceServiceImplementationInfo DeviceService => DeviceServiceInfo;

    public static Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.MediaServiceImplementationInfo MediaService => MediaServiceInfo;

    public static Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.Media2ServiceImplementationInfo Media2Service => Media2ServiceInfo;

    public static Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.EventServiceImplementationInfo EventService => EventServiceInfo;

    public static Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.AnalyticsServiceImplementationInfo AnalyticsService => AnalyticsServiceInfo;

    public static Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.AnalyticsDeviceServiceImplementationInfo AnalyticsDeviceService => AnalyticsDeviceServiceInfo;

    public static Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.ReceiverServiceImplementationInfo ReceiverService => ReceiverServiceInfo;
    #endregion

    #region Private Static Fields

    /// <summary>
    /// Created once by the static initializer in declaration order. The media, Media2 and receiver
    /// descriptors declare no fields of their own and build a fresh result on every call, so
    /// sharing them across requests leaves no state to coordinate. Replacing one of these with a
    /// stateful descriptor would make that state global, because nothing here creates per-request
    /// copies.
    /// </summary>
    private static readonly Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.DeviceServiceImplementationInfo DeviceServiceInfo = new Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.DeviceServiceImplementationInfo();
    private static readonly Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.MediaServiceImplementationInfo MediaServiceInfo = new Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.MediaServiceImplementationInfo();
    private static readonly Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.Media2ServiceImplementationInfo Media2ServiceInfo = new Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.Media2ServiceImplementationInfo();
    private static readonly Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.EventServiceImplementationInfo EventServiceInfo = new Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.EventServiceImplementationInfo();
    private static readonly Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.AnalyticsServiceImplementationInfo AnalyticsServiceInfo = new Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.AnalyticsServiceImplementationInfo();
    private static readonly Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.AnalyticsDeviceServiceImplementationInfo AnalyticsDeviceServiceInfo = new Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.AnalyticsDeviceServiceImplementationInfo();
    private static readonly Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.ReceiverServiceImplementationInfo ReceiverServiceInfo = new Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos.ReceiverServiceImplementationInfo();
    #endregion
}
