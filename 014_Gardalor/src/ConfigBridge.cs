using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The server-wide parts the server hands over once it is constructed (ServerHost.Construct), for the
/// parts of the program that are not given them by the service registry: the archive events reader and
/// the mobile push service, the channel bindings, the real-time channels, the common configuration (also for the action
/// host), who serves which channel, and the authorization with its general parameters.
/// </summary>
internal static class ConfigBridge
{
    public static IArchiveEventsReader ArchiveEventsReader { get; private set; }

    public static Gardalor.MobilePush.IMobilePushService ArchiveTracker { get; private set; }

    public static IChannelBindingSource ChannelBindingSource { get; private set; }

    public static IRtChannelsProvider RtChannelsProvider { get; set; }

    public static ICommonConfigReader CommonConfigReader { get; set; }

    public static ICommonConfigReader ActionHostConfigReader { get; set; }

    public static IServerForChannelResolver ServerForChannelResolver { get; set; }

    public static IAuthorizator Authorizator { get; private set; }

    public static IGeneralConfigParamsReader GeneralConfigParamsReader { get; private set; }

    public static void RegisterArchiveEventsReader(IArchiveEventsReader reader)
    {
        ArchiveEventsReader = reader;
    }

    public static void RegisterArchiveTracker(Gardalor.MobilePush.IMobilePushService tracker)
    {
        ArchiveTracker = tracker;
    }

    public static void RegisterChannelBindingSource(IChannelBindingSource source)
    {
        ChannelBindingSource = source;
    }

    public static void SetAuthorizationDependencies(IAuthorizator authorizator, IGeneralConfigParamsReader paramsReader)
    {
        Authorizator = authorizator;
        GeneralConfigParamsReader = paramsReader;
    }
}
