/*
 * Static one-line helpers that pass their arguments straight to archive, channel, push, multicast,
 * license and dongle, configuration, session, RTSP and shutdown APIs, and to framework calls such
 * as Path.Combine, string.Format, Convert, BinaryReader and Thread. They keep no fields of their
 * own. Nearly every helper works only on what it is given. StopEventProcessorThreads instead reads
 * the shared Instance, and a few others call static services such as ServerProblemReporter,
 * CryptoHelper and IssueNotifierFactory. The caller decides the order of calls. The code implies
 * some pairings: create an RTSP host, start it and later dispose it; subscribe a handler and later
 * remove an equal delegate; check a thread and then join it.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.Common;
using Gardalor.ConfigProviding;
using Gardalor.Protection;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;
using Gardalor.Util;
using Guardant;
using Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
public partial class ServerHost : IServerConfigSource, IChannelConfigSource, IArchiveConfigSource, IStatusLogger
{
    /// <summary>
    /// Builds a new sender from the archive context and the server config reader;
    /// StopArchiveSubsystem later calls Stop on an object of this type.
    /// </summary>
    internal static ArchiveInfoToStorageSender CreateArchiveInfoSender(IArchiveContext context, ISingleServerConfigReader configReader)
    {
        return new ArchiveInfoToStorageSender(context, configReader);
    }
    /// <summary>
    /// Nothing is caught here, so any exception thrown by Shutdown goes straight to the caller.
    /// </summary>
    internal static void ShutdownArchive(ArchiveProcessor processor)
    {
        processor.Shutdown();
    }
    /// <summary>
    /// The plan comes from the channel and the queue together, through ThinningPlan's static
    /// factory; CreateEmptyThinningPlan is the form that starts with no rules.
    /// </summary>
    internal static ThinningPlan CreateThinningPlan(SecChannel channel, ArchiveQueue queue)
    {
        return ThinningPlan.GetThinningsPlanForChannel(channel, queue);
    }
    internal static Guid GetChannelId(SecChannel channel)
    {
        return channel.Id;
    }
    internal static string GetChannelName(SecChannel channel)
    {
        return channel.Name;
    }
    /// <summary>
    /// Returns whatever RegisterArchiveChannel reports, with the plan passed as registration
    /// forwarded together with the server id, channel id, name and channel type in that order.
    /// </summary>
    internal static bool AddArchiveChannel(ArchiveManager2 channelSet, Guid serverId, Guid channelId, string name, ArchiveChannelType channelType, ThinningPlan registration)
    {
        return channelSet.RegisterArchiveChannel(serverId, channelId, name, channelType, registration);
    }
    /// <summary>
    /// A plan made here gets its rules one at a time through ApplyThinningSettings, which calls
    /// AddRule once per ReplicationOptions.
    /// </summary>
    internal static ThinningPlan CreateEmptyThinningPlan()
    {
        return new ThinningPlan();
    }
    internal static void ApplyThinningSettings(ThinningPlan registration, ReplicationOptions options)
    {
        registration.AddRule(options);
    }
    /// <summary>
    /// Calls Start on the archive manager; IsIndexInRange and ReleasePollerResources act on the
    /// same ArchiveManager2 type.
    /// </summary>
    internal static void StartArchiveCheck(ArchiveManager2 channelSet)
    {
        channelSet.Start();
    }
    /// <summary>
    /// The global:: prefix makes the lookup start from the root namespace, so a nested namespace or
    /// type named Localization cannot hide the resource class.
    /// </summary>
    internal static string GetArchiveCriticalProblemText()
    {
        return global::Localization.Strings.GardalorServer.ArchiveCriticalProblemFound;
    }
    /// <summary>
    /// Asks for the machine to be restarted after delaySeconds, with the message for its users; true
    /// once the request has been made.
    /// </summary>
    internal static bool CheckNetworkAccess(int delaySeconds, string message, bool force)
    {
        return MachineRestarter.Restart(delaySeconds, message, force);
    }
    internal static bool IsChannelDisabled(SecChannel channel)
    {
        return channel.IsDisabled;
    }
    /// <summary>
    /// Looks the channel up by id through the reader; GetChannelDefinition then takes ChDef from
    /// the result to reach its SecChannel.
    /// </summary>
    internal static ChannelFullConfig FindChannelFullConfig(IChannelsConfigReader reader, Guid channelId)
    {
        return reader.FindChannelConfig(channelId);
    }
    internal static SecChannel GetChannelDefinition(ChannelFullConfig config)
    {
        return config.ChDef;
    }
    internal static bool IsPushToCloud(SecChannel channel)
    {
        return channel.PushToCloud;
    }
    /// <summary>
    /// Forwards the id to the manager's StartChannel method.
    /// </summary>
    internal static void DetachChannel(PushAgentManager manager, Guid channelId)
    {
        manager.StartChannel(channelId);
    }
    /// <summary>
    /// Forwards the id to the manager's StopChannel method on the same PushAgentManager type.
    /// </summary>
    internal static void AttachChannel(PushAgentManager manager, Guid channelId)
    {
        manager.StopChannel(channelId);
    }
    internal static bool IsMulticastEnabled(SecChannel channel)
    {
        return channel.MulticastEnabled;
    }
    /// <summary>
    /// Each element of the returned array carries a StreamType that GetStreamType reads.
    /// </summary>
    internal static SubStreamParameters[] GetSubStreamParameters(SecChannel channel)
    {
        return channel.ExtractSubStreamParameters();
    }
    internal static StreamTypes GetStreamType(SubStreamParameters parameters)
    {
        return parameters.StreamType;
    }
    /// <summary>
    /// Drops the channel's stream of that type from the multicast sender (its next refresh stops
    /// the old transmission); the caller picks the type, for example from GetStreamType on one
    /// element of GetSubStreamParameters.
    /// </summary>
    internal static void SetChannelStreamType(MulticastServer source, Guid channelId, StreamTypes streamType)
    {
        source.Unsubscribe(channelId, streamType);
    }
    /// <summary>
    /// Hands the problem set to the static reporter; GetServerProblems reads problems back from the
    /// same reporter.
    /// </summary>
    internal static void ReportServerProblem(ServerProblems problems)
    {
        ServerProblemReporter.Report(problems);
    }
    internal static ServerRealTimeSystemEventsChannel CreateRealTimeSystemEventsChannel()
    {
        return new ServerRealTimeSystemEventsChannel();
    }
    /// <summary>
    /// Builds the arguments through the static Create factory, whereas CreateDefaultCommandLineArgs
    /// uses the parameterless constructor; GetServerPort reads ServerPort from either result.
    /// </summary>
    internal static CommandLineArgs CreateCommandLineArgs()
    {
        return CommandLineArgs.Create();
    }
    internal static CommandLineArgs CreateDefaultCommandLineArgs()
    {
        return new CommandLineArgs();
    }
    /// <summary>
    /// Frame path: the connection opens a source, GetFrameChannel takes a channel from it, and
    /// CloseFrameChannel or ReleaseWorkerResources ends that channel.
    /// </summary>
    internal static FrameSource OpenFrameSource(DaemonConnectionInfo connection)
    {
        return connection.OpenFrameSource();
    }
    internal static FrameChannel GetFrameChannel(FrameSource source)
    {
        return source.GetChannel();
    }
    internal static void CloseFrameChannel(FrameChannel channel)
    {
        channel.Close();
    }
    internal static ArchiveEventSink CreateEventSink(NotificationTarget target)
    {
        return new ArchiveEventSink(target);
    }
    /// <summary>
    /// These notifiers all come from IssueNotifierFactory; CreateIssueTrackerFor takes a
    /// NotificationTarget, and the two device notifiers take configuration objects.
    /// </summary>
    internal static IssueNotifier CreateIssueTracker()
    {
        return IssueNotifierFactory.CreateIssueTracker();
    }
    internal static IssueNotifier CreateIssueRecorder()
    {
        return IssueNotifierFactory.CreateIssueRecorder();
    }
    internal static IssueNotifier CreateIssueMonitor()
    {
        return IssueNotifierFactory.CreateIssueMonitor();
    }
    internal static IssueNotifier CreateIssueTrackerFor(NotificationTarget target)
    {
        return IssueNotifierFactory.CreateIssueTrackerFor(target);
    }
    internal static IssueNotifier CreateIssueObserver()
    {
        return IssueNotifierFactory.CreateIssueObserver();
    }
    /// <summary>
    /// The channels reader, common reader and config watcher are forwarded in that order; the
    /// lost-connection notifier below takes the same three.
    /// </summary>
    internal static IssueNotifier CreateServerDeviceUnauthorizedNotifier(IChannelsConfigReader channelsReader, ICommonConfigReader commonReader, ConfigWatcher watcher)
    {
        return IssueNotifierFactory.CreateServerDeviceUnauthorizedIssueNotifier(channelsReader, commonReader, watcher);
    }
    internal static IssueNotifier CreateServerDeviceLostConnectionNotifier(IChannelsConfigReader channelsReader, ICommonConfigReader commonReader, ConfigWatcher watcher)
    {
        return IssueNotifierFactory.CreateServerDeviceLostConnectionIssueNotifier(channelsReader, commonReader, watcher);
    }
    /// <summary>
    /// Performance path: the connection yields a monitor, GetPerformanceSample takes one sample
    /// from it, and ToPerformanceServerInfo maps that sample through PerformanceMapper.
    /// </summary>
    internal static PerformanceMonitor GetPerformanceMonitor(DaemonConnectionInfo connection)
    {
        return connection.GetPerformanceMonitor();
    }
    internal static PerformanceSample GetPerformanceSample(PerformanceMonitor monitor)
    {
        return monitor.GetSample();
    }
    internal static PerformanceServerInfo ToPerformanceServerInfo(PerformanceSample sample)
    {
        return PerformanceMapper.ToPerformanceServerInfo(sample);
    }
    internal static void NotifyChannelRemoved(Guid channelId)
    {
        ChannelCleaner.NotifyChannelRemoved(channelId);
    }
    internal static ServerStartedEvent CreateServerStartedEvent()
    {
        return new ServerStartedEvent();
    }
    /// <summary>
    /// Passes the int to PersistIfIntervalElapsed; ReleaseBuffers instead calls PersistState on the
    /// same holder type with no argument.
    /// </summary>
    internal static void SetSessionLimit(ServerStateHolder holder, int limit)
    {
        holder.PersistIfIntervalElapsed(limit);
    }
    /// <summary>
    /// Path.Combine throws ArgumentNullException for a null part, and a rooted second part such as
    /// "D:\data" replaces first entirely.
    /// </summary>
    internal static string CombinePath(string first, string second)
    {
        return Path.Combine(first, second);
    }
    /// <summary>
    /// Only two arguments are supplied, so a placeholder above {1} throws FormatException;
    /// "{0}-{1}" with 3 and "a" gives "3-a".
    /// </summary>
    internal static string FormatText(string format, object first, object second)
    {
        return string.Format(format, first, second);
    }
    internal static string GetHostIdentifier()
    {
        return AppPaths.GetHostIdentifier();
    }
    /// <summary>
    /// The same rooting rule applies: a rooted later part discards every part before it.
    /// </summary>
    internal static string CombinePathThree(string first, string second, string third)
    {
        return Path.Combine(first, second, third);
    }
    /// <summary>
    /// Plain concatenation, where a null part adds nothing; "a", null, "b", "c" gives "abc".
    /// </summary>
    internal static string ConcatFourParts(string first, string second, string third, string fourth)
    {
        return first + second + third + fourth;
    }
    internal static int GetServerPort(CommandLineArgs args)
    {
        return args.ServerPort;
    }
    /// <summary>
    /// Reads the port from the server config, while GetServerPort reads it from the command line;
    /// choosing between the two is left to the caller.
    /// </summary>
    internal static int GetConfiguredServerPort(ISingleServerConfigReader reader)
    {
        return reader.GetServerPort();
    }
    /// <summary>
    /// Reads the id through the config reader's TryGetServerId; GetStoredServerId reads it from the
    /// fallback settings reader instead.
    /// </summary>
    internal static Guid GetServerId(ISingleServerConfigReader reader)
    {
        return reader.TryGetServerId();
    }
    internal static Guid GetStoredServerId(FallbackSettingsReader reader)
    {
        return reader.GetServerId();
    }
    /// <summary>
    /// Creates the store for the given index through the plugin's Create; the four subscription
    /// helpers below attach handlers to a store like this.
    /// </summary>
    internal static ILicenseStore GetChannelByIndex(ConfigStoragePlugin collection, int index)
    {
        return collection.Create(index);
    }
    /// <summary>
    /// Subscribes with +=, so removal needs a delegate equal to this one, meaning the same method
    /// and target.
    /// </summary>
    internal static void AddSingleServerConfigListener(ILicenseStore store, Action<SingleServerConfig> handler)
    {
        store.SingleServerConfigChanged += handler;
    }
    internal static void SubscribeAvailabilityChanged(ILicenseStore store, Action<AvailabilityStatus> handler)
    {
        store.AddAvailabilityStatusChanged(handler);
    }
    /// <summary>
    /// Registers the handler through AddChannelStarted, which calls it with a Guid.
    /// </summary>
    internal static void AddServerIdListener(ILicenseStore store, Action<Guid> handler)
    {
        store.AddChannelStarted(handler);
    }
    /// <summary>
    /// Registers the handler through AddChannelStopped, the counterpart of AddChannelStarted above.
    /// </summary>
    internal static void AddServerIdWatcher(ILicenseStore store, Action<Guid> handler)
    {
        store.AddChannelStopped(handler);
    }
    internal static SingleServerConfig GetSingleServerConfig(ISingleServerConfigReader reader)
    {
        return reader.TryGetSingleServerConfig();
    }
    internal static CommonConfig CloneCommonConfig(CommonConfig config)
    {
        return config.GetDeepCopy();
    }
    internal static Guid GetRevisionId(CommonConfig config)
    {
        return config.RevId;
    }
    internal static int GetSecChannelsCount(ChannelsConfig config)
    {
        return config.SecChannelsCount;
    }
    internal static string ConcatTwoParts(string first, string second)
    {
        return first + second;
    }
    internal static void RaiseConfigChanged(ICommonConfigController controller)
    {
        controller.OnConfigChanged();
    }
    /// <summary>
    /// Passes the config to the controller; RaiseConfigChanged calls OnConfigChanged separately,
    /// with no argument.
    /// </summary>
    internal static void SetCommonConfig(ICommonConfigController controller, CommonConfig config)
    {
        controller.SetCommonConfig(config);
    }
    /// <summary>
    /// The finder goes to the monitor's OpenStorageSession, and the EventDispatcher it gives back
    /// is returned unchanged.
    /// </summary>
    internal static EventDispatcher OpenStorageSession(NetworkMonitor monitor, FrameProviderFinderBase finder)
    {
        return monitor.OpenStorageSession(finder);
    }
    internal static bool IsStreamStatisticDisabled(DebugServerParams debugParams)
    {
        return debugParams.DisableStreamStatistic;
    }
    internal static void TerminateStatisticsUpdater(StreamStatisticsUpdater updater)
    {
        updater.Terminate();
    }
    /// <summary>
    /// The updater gets a config provider delegate rather than one fixed CommonConfig value;
    /// TerminateStatisticsUpdater ends it with Terminate.
    /// </summary>
    internal static StreamStatisticsUpdater CreateStatisticsUpdater(IChannelBindingSource bindingSource, Guid serverId, Func<CommonConfig> configProvider)
    {
        return new StreamStatisticsUpdater(bindingSource, serverId, configProvider);
    }
    internal static ServerProblems GetServerProblems()
    {
        return ServerProblemReporter.GetProblems();
    }
    internal static ServerSettings GetServerSettings(ISingleServerConfigReader reader)
    {
        return reader.TryGetServerSettings();
    }
    /// <summary>
    /// Unlike GetServerSettings, which asks the config reader through TryGetServerSettings, this
    /// has the fallback reader generate new settings.
    /// </summary>
    internal static ServerSettings GenerateServerSettings(FallbackSettingsReader reader)
    {
        return reader.GenerateNewServerSettings();
    }
    internal static LicenseSession GetLicenseSession(DaemonConnectionInfo connection)
    {
        return connection.GetLicenseSession();
    }
    /// <summary>
    /// Returns the session's own Validate result for the code and key pair.
    /// </summary>
    internal static bool ValidateLicenseSession(LicenseSession session, int code, string key)
    {
        return session.Validate(code, key);
    }
    /// <summary>
    /// The authorizator is cast to IAuthenticator; an object that does not implement that interface
    /// throws InvalidCastException before any session is built.
    /// </summary>
    internal static AuthSession CreateAuthenticatedSession(int sessionId, int timeout, string login, IAuthorizator authenticator)
    {
        return new AuthSession(sessionId, timeout, login, (IAuthenticator)authenticator);
    }
    /// <summary>
    /// Auth flow: the store gives an AuthResult, StoreAuthResult puts it on a session, and
    /// IsSessionOpen asks that session for its state.
    /// </summary>
    internal static AuthResult GetAuthResult(ILicenseStore store)
    {
        return store.GetAuthResult();
    }
    internal static void StoreAuthResult(AuthSession session, AuthResult result)
    {
        session.StoreAuthResult(result);
    }
    internal static bool IsSessionOpen(AuthSession session)
    {
        return session.IsOpen();
    }
    internal static string GetBrirarelEdition()
    {
        return BrirarelEditionCapabilities.GetCurrentServerEdition();
    }
    /// <summary>
    /// Takes an edition string, such as the one GetBrirarelEdition returns.
    /// </summary>
    internal static bool IsUpnpSupported(string edition)
    {
        return BrirarelEditionCapabilities.IsSupportUpnp(edition);
    }
    internal static string GetPushServerPassword(ServerSettings settings)
    {
        return settings.PushServerPassword;
    }
    /// <summary>
    /// Builds a PushAgentManager from the reader and the three strings, passed in the same order.
    /// </summary>
    internal static PushAgentManager CreateChannelReader(IChannelsConfigReader reader, string first, string second, string third)
    {
        return new PushAgentManager(reader, first, second, third);
    }
    internal static IEnumerable<SecChannel> GetSecChannels(ChannelsConfig config)
    {
        return config.SecChannels;
    }
    internal static bool IsGatewayForbidden(GatewaySettings settings)
    {
        return settings.ForbidGateway;
    }
    internal static bool IsHandlerReady(IGatewayClient state)
    {
        return state.IsReady();
    }
    internal static void StopHandler(ConnectionHandler handler)
    {
        handler.Stop();
    }
    internal static string GetDescription(ConnectionHandler handler)
    {
        return handler.GetDescription();
    }
    /// <summary>
    /// The format is filled with the single value, so only {0} may appear in it; any higher index
    /// throws FormatException.
    /// </summary>
    internal static void WriteConsoleLine(string format, object value)
    {
        Console.WriteLine(format, value);
    }
    internal static ActiveSettings GetActiveSettings()
    {
        return ActiveSettings.Provider.GetSettings();
    }
    internal static void RegisterSettings(ActiveSettings settings)
    {
        SettingsRegistrar.Register(settings);
    }
    /// <summary>
    /// Encoding.ASCII turns every character above U+007F into '?' when encoding, so non-ASCII text
    /// does not survive a round trip.
    /// </summary>
    internal static Encoding GetAsciiEncoding()
    {
        return Encoding.ASCII;
    }
    internal static void ResetStatusBuffer(StatusBuffer buffer)
    {
        buffer.Reset();
    }
    internal static ScheduledTaskFactory GetCurrentStatus(DaemonConnectionInfo connection)
    {
        return connection.GetCurrentStatus();
    }
    internal static bool IsLicenseParamsIncorrect(ILicenseStore store, LicParams licParams)
    {
        return store.IsLicenseParamsIncorrect(licParams);
    }
    /// <summary>
    /// Gives a map keyed by channel Guid, built by LicenseCheckHelper from the license params,
    /// config and server id; each key has the type RemoveSecChannel takes.
    /// </summary>
    internal static Dictionary<Guid, string> GetExcessChannels(LicParams licParams, CommonConfig config, Guid serverId)
    {
        return LicenseCheckHelper.GetExcessChannels(licParams, config, serverId);
    }
    internal static SecChannel GetChannelById(ChannelsConfig config, Guid channelId)
    {
        return config.GetChannel(channelId);
    }
    /// <summary>
    /// One format and three arguments, so placeholders {0} through {2} are valid and {3} throws
    /// FormatException.
    /// </summary>
    internal static string FormatFourValues(string format, object first, object second, object third)
    {
        return string.Format(format, first, second, third);
    }
    internal static void RemoveSecChannel(ChannelsConfig config, Guid channelId)
    {
        config.RemoveSecChannel(channelId);
    }
    internal static string ComputeFileMd5(string path)
    {
        return MD5Helper.MD5HashFromFile(path);
    }
    /// <summary>
    /// Reads the RTSP settings block from the server settings; IsRtspEnabled, GetRtspPort and
    /// IsMjpegEnabled each read one value from it.
    /// </summary>
    internal static RTSPServerSettings GetRtspSettings(ServerSettings settings)
    {
        return settings.RtspServerSettings;
    }
    internal static bool IsRtspEnabled(RTSPServerSettings settings)
    {
        return settings.IsEnabled;
    }
    internal static int GetRtspPort(RTSPServerSettings settings)
    {
        return settings.Port;
    }
    internal static bool IsMjpegEnabled(RTSPServerSettings settings)
    {
        return settings.IsMjpegEnabled;
    }
    /// <summary>
    /// The RTSP server host built here is made from the RTSP settings values,
    /// such as port and MJPEG flag, and started with StartStreamServer.
    /// </summary>
    internal static RtspServerHost CreateStreamServer(ArchiveScheduler scheduler, IChannelBindingSource bindingSource, IAuthorizator authorizator, IChannelsConfigReader channelsReader, bool mjpegEnabled, int port, int maxConnections)
    {
        return new RtspServerHost(scheduler, bindingSource, authorizator, channelsReader, mjpegEnabled, port, maxConnections);
    }
    /// <summary>
    /// Calls Start on a host from CreateStreamServer; DisposeStreamServer later calls Dispose on
    /// it.
    /// </summary>
    internal static void StartStreamServer(RtspServerHost server)
    {
        server.Start();
    }
    /// <summary>
    /// The limit is a nullable DateTime, so callers must handle a missing value; GetTimeLimitText
    /// reads the string form from the same params.
    /// </summary>
    internal static DateTime? GetTimeLimit(LicParams licParams)
    {
        return licParams.TimeLimit;
    }
    internal static string GetTimeLimitText(LicParams licParams)
    {
        return licParams.TimeLimitStringValue;
    }
    internal static bool HasValidLicense()
    {
        return CryptoHelper.HasValidLicense();
    }
    /// <summary>
    /// success is passed by ref so DongleValidator.ReadData can set it, and the caller's variable
    /// holds that value after the call.
    /// </summary>
    internal static int ReadGuardantData(Handle handle, int address, ref bool success)
    {
        return DongleValidator.ReadData(handle, address, ref success);
    }
    internal static IEnumerable<int> EnumerateNumbers()
    {
        return HaspValidator.EnumerateNumbers();
    }
    /// <summary>
    /// Shutdown and the finalized check both go to the static CryptoHelper, as does
    /// HasValidLicense.
    /// </summary>
    internal static void ShutdownLicenseService()
    {
        CryptoHelper.Shutdown();
    }
    internal static bool IsLicenseFinalized()
    {
        return CryptoHelper.IsFinalized();
    }
    internal static uint GetGuardantFlags()
    {
        return DongleValidator.GetFlags();
    }
    internal static LicParams CreateLicParams(IList<int> values)
    {
        return new LicParams(values);
    }
    internal static string GetLicLogString(LicParams licParams)
    {
        return LicenseCheckHelper.GetLicLogStr(licParams);
    }
    /// <summary>
    /// Throws FormatException for a length not a multiple of four or a character outside the Base64
    /// alphabet; "AQID" decodes to bytes 1, 2, 3.
    /// </summary>
    internal static byte[] DecodeBase64(string text)
    {
        return Convert.FromBase64String(text);
    }
    /// <summary>
    /// With this constructor, disposing the reader also closes the stream beneath it.
    /// </summary>
    internal static BinaryReader CreateBinaryReader(Stream stream)
    {
        return new BinaryReader(stream);
    }
    /// <summary>
    /// Reads four bytes little-endian, so 01 00 00 00 gives 1; it throws EndOfStreamException when
    /// fewer than four bytes remain.
    /// </summary>
    internal static uint ReadUInt32Value(BinaryReader reader)
    {
        return reader.ReadUInt32();
    }
    /// <summary>
    /// Read may place fewer than count bytes into buffer from offset onward, and returns 0 at end
    /// of stream, so the return value is the actual count.
    /// </summary>
    internal static int ReadStreamBytes(Stream stream, byte[] buffer, int offset, int count)
    {
        return stream.Read(buffer, offset, count);
    }
    /// <summary>
    /// Reads eight bytes little-endian and throws EndOfStreamException if fewer remain.
    /// </summary>
    internal static long ReadInt64Value(BinaryReader reader)
    {
        return reader.ReadInt64();
    }
    /// <summary>
    /// The cast does no range check, so any uint becomes a GrdAlgNum even if no named member has
    /// that value.
    /// </summary>
    internal static GrdAlgNum ToGrdAlgNum(uint value)
    {
        return (GrdAlgNum)value;
    }
    /// <summary>
    /// Adds second's underlying int to first, so underlying values 2 and 4 give 6; the sum need not
    /// be a named member, and in an unchecked context it wraps on overflow.
    /// </summary>
    internal static GrdAM AddGrdAm(GrdAM first, GrdAM second)
    {
        return first + (int)second;
    }
    internal static ProductTypes GetProductType(LicParams licParams)
    {
        return licParams.ProductType;
    }
    internal static bool IsProductEnabled()
    {
        return IsServerFeatureEnabled();
    }
    /// <summary>
    /// The edition is derived from the params here, and GetProductEditionText turns that edition
    /// into a string.
    /// </summary>
    internal static ProductEditions GetProductEdition(LicParams licParams)
    {
        return LicenseCheckHelper.DetermineProductEdition(licParams);
    }
    internal static string GetProductEditionText(ProductEditions edition)
    {
        return LicenseCheckHelper.GetProductEditionString(edition);
    }
    internal static LicenseStatus GetLicenseStatus()
    {
        return LicenseStatusFactory.GetStatus();
    }
    internal static string GetLicenseStatusText(LicenseStatus status)
    {
        return status.GetDescription();
    }
    /// <summary>
    /// Returns negative, zero or positive; a null string sorts before any other string, and two
    /// nulls compare equal.
    /// </summary>
    internal static int CompareStrings(string first, string second, StringComparison comparison)
    {
        return string.Compare(first, second, comparison);
    }
    internal static DaemonServiceHandle GetSessionInfo(DaemonConnectionInfo connection)
    {
        return connection.GetSessionInfo();
    }
    internal static string GetDisplayName(DaemonSettings source)
    {
        return source.GetDisplayName();
    }
    /// <summary>
    /// Asks the session handle for the named service's ServiceControllerStatus, such as Running or
    /// Stopped.
    /// </summary>
    internal static ServiceControllerStatus GetServiceStatus(DaemonServiceHandle service, string serviceName)
    {
        return service.GetServiceStatus(serviceName);
    }
    internal static void LogException(IStatusLogger logger, Exception exception, string message)
    {
        ErrorLogWriter.LogException(logger, exception, message);
    }
    internal static LicFileTypes GetLicFileType(byte[] data)
    {
        return CryptoHelper.GetLicFileType(data);
    }
    /// <summary>
    /// Returns eight bytes in the machine's byte order; on a little-endian machine, 1 gives 01
    /// followed by seven zero bytes.
    /// </summary>
    internal static byte[] ConvertUlongToBytes(ulong value)
    {
        return BitConverter.GetBytes(value);
    }
    internal static Guid GetLicFileGuid(LicFileTypes fileType)
    {
        return CryptoHelper.GetLicFileGuid(fileType);
    }
    /// <summary>
    /// Shutdown side: this stopping event and the Stop, Release and Dispose helpers below act on
    /// the sender, RTSP host, snapshot, session, archive manager and frame channel, in whatever
    /// order the caller uses.
    /// </summary>
    internal static ServerStoppingEvent CreateServerStoppingEvent()
    {
        return new ServerStoppingEvent();
    }
    internal static void StopArchiveSubsystem(ArchiveInfoToStorageSender sender)
    {
        sender.Stop();
    }
    internal static void ReleaseOwnedResources(IArchiveServerInfoSource source)
    {
        source.Release();
    }
    internal static void DisposeStreamServer(RtspServerHost server)
    {
        server.Dispose();
    }
    internal static void ReleaseAuxiliaryResources(ConfigSnapshot snapshot)
    {
        snapshot.Release();
    }
    internal static void ReleaseSessionResources(AuthSession session)
    {
        session.Release();
    }
    internal static void ReleasePollerResources(ArchiveManager2 channelSet)
    {
        channelSet.Release();
    }
    internal static void ReleaseWorkerResources(FrameChannel channel)
    {
        channel.Release();
    }
    /// <summary>
    /// Reads the registry through the shared Instance rather than an argument and calls
    /// StopEventsProcessing on each real-time camera channel it returns.
    /// </summary>
    internal static void StopEventProcessorThreads()
    {
        foreach (RealTimeCameraChannel channel in Instance.RealTimeChannelRegistry.GetAllRealTimeCameraChannels())
            channel.StopEventsProcessing();
    }
    /// <summary>
    /// For a standard event, removal only detaches a delegate equal to one that was added; a
    /// different delegate leaves the handler in place.
    /// </summary>
    internal static void RemoveConfigCriticalListener(ICommonConfigController reader, Action handler)
    {
        reader.ConfigOnServerChangedCritical -= handler;
    }
    internal static void RemoveConfigChangedListener(ICommonConfigController reader, Action handler)
    {
        reader.ConfigOnServerChanged -= handler;
    }
    internal static void RemoveCommonConfigChangingListener(ICommonConfigController controller, Action<CommonConfigChangingEventArgs> handler)
    {
        controller.CommonConfigChanging -= handler;
    }
    /// <summary>
    /// Returns the result of WaitWorkerStop for the given worker index.
    /// </summary>
    internal static bool IsIndexInRange(ArchiveManager2 channelSet, int index)
    {
        return channelSet.WaitWorkerStop(index);
    }
    internal static void ReleaseBuffers(ServerStateHolder holder)
    {
        holder.PersistState();
    }
    internal static void SetGuardantFlag(Handle handle, bool value)
    {
        DongleValidator.SetFlag(handle, value);
    }
    internal static void ReleaseSharedObject(object value)
    {
        HaspValidator.Release(value);
    }
    internal static void ExecuteCleanup(IDisposableService task)
    {
        task.Execute();
    }
    internal static void StopNotifications(Gardalor.MobilePush.IMobilePushService tracker)
    {
        tracker.StopSendingNotifications();
    }
    /// <summary>
    /// A false result means Join would return at once; the thread can still end between this check
    /// and a later Join.
    /// </summary>
    internal static bool IsThreadAlive(Thread thread)
    {
        return thread.IsAlive;
    }
    /// <summary>
    /// Join blocks with no timeout until the thread ends, and throws ThreadStateException if the
    /// thread was never started.
    /// </summary>
    internal static void JoinThread(Thread thread)
    {
        thread.Join();
    }
    /// <summary>
    /// Session path: this dictionary maps Guids to sessions, GetSessionHandle takes a session's
    /// AnalyserHandle, and SetSessionGuids gives that handle a set of ids.
    /// </summary>
    internal static Dictionary<Guid, AuthSession> GetSessionsByGuid()
    {
        return AuthSession.GetSessionsByGuid();
    }
    internal static AnalyserHandle GetSessionHandle(AuthSession state)
    {
        return state.GetHandle();
    }
    internal static void SetSessionGuids(AnalyserHandle handle, IEnumerable<Guid> sessionIds)
    {
        handle.SetMembers(sessionIds);
    }
    /// <summary>
    /// Returns plugin settings as byte arrays keyed by Guid; AreBytesEqual compares two such arrays
    /// through EqualityHelper, not with ==.
    /// </summary>
    internal static Dictionary<Guid, byte[]> GetPluginSettings(CommonConfig config)
    {
        return config.PluginSettings;
    }
    internal static bool AreBytesEqual(byte[] first, byte[] second)
    {
        return EqualityHelper.AreBytesEquals(first, second);
    }
    internal static List<Guid> GetAttachedAnalysts(SecChannel channel)
    {
        return channel.AnalyticModules;
    }
    internal static void ReleaseSubscriber(ChannelAnalyser analyser)
    {
        analyser.Release();
    }
    /// <summary>
    /// StopEventsProcessing, FullStopReceivingFrames and DisposeChannel each forward one call to a
    /// RealTimeCameraChannel; Dispose is the final one among them.
    /// </summary>
    internal static void StopEventsProcessing(RealTimeCameraChannel channel)
    {
        channel.StopEventsProcessing();
    }
    internal static void FullStopReceivingFrames(RealTimeCameraChannel channel)
    {
        channel.FullStopReceivingFrames();
    }
    internal static void DisposeChannel(RealTimeCameraChannel channel)
    {
        channel.Dispose();
    }
    internal static bool IsSlotAvailable(ChannelAnalyser analyser, int slot)
    {
        return analyser.IsSlotAvailable(slot);
    }
    internal static bool IsDeviceAvailable(ChannelAnalyser analyser)
    {
        return analyser.IsDeviceAvailable();
    }
    /// <summary>
    /// WindowsIdentity.IsSystem is true only for the LocalSystem account; SetRunAsNonSystem stores
    /// a bool of that kind on the settings.
    /// </summary>
    internal static bool IsSystemIdentity(WindowsIdentity identity)
    {
        return identity.IsSystem;
    }
    internal static void SetRunAsNonSystem(ServerSettings settings, bool value)
    {
        settings.IsServerRunNotAsSystem = value;
    }
    internal static void SetVersionId(ServerSettings settings, Guid versionId)
    {
        settings.VersionId = versionId;
    }
    internal static Guid GetChannelIdFromRealTime(RealTimeCameraChannel channel)
    {
        return channel.ChannelId;
    }
    /// <summary>
    /// Makes a fresh states object; the three setters below set its analyse, archive and
    /// client-server overload flags.
    /// </summary>
    internal static SubSystemStates CreateSubSystemStates()
    {
        return new SubSystemStates();
    }
    internal static void SetAnalyseOverload(SubSystemStates states, bool value)
    {
        states.AnalyseSystemOverload = value;
    }
    internal static void SetArchiveOverload(SubSystemStates states, bool value)
    {
        states.ArchiveOverload = value;
    }
    internal static void SetClientServerOverload(SubSystemStates states, bool value)
    {
        states.ClientServerOverload = value;
    }
    /// <summary>
    /// Returns the DebugFlags.TraceEnabled value.
    /// </summary>
    internal static bool IsServerInitialized()
    {
        return DebugFlags.TraceEnabled;
    }
    /// <summary>
    /// Looks up the server with that id in the given common config.
    /// </summary>
    internal static SecServer GetServer(CommonConfig config, Guid serverId)
    {
        return config.GetServer(serverId);
    }
}
