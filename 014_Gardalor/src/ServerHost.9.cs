/*
 * Gives the rest of ServerHost one internal, static surface for reaching channel, license,
 * configuration, session, service and string helpers. Each method has a one-expression body: a
 * single call, a property read or write, a constructor call or a string operation, with the target
 * passed in as a parameter. No state is kept here, so call order and side effects are whatever the
 * called objects impose. A null target parameter makes an instance-member access throw
 * NullReferenceException. ResetLifecycle and CompleteLifecycle write the one shared flag,
 * IpDevicesCommon.SystemStarted, one clearing it and the other setting it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices;
using Gardalor.Protection;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;
using Guardant;

public partial class ServerHost : IChannelControl, IApplicationHost, IArchiveOwner, IChannelEvents, IChannelComponent
{
	/// <summary>
	/// Both channel start-up wrappers forward the caller's ChannelStreamTypes value unchanged, to
	/// EnableAutoStart here and to StartReceivingFrames below, so the same stream selection can
	/// drive either call.
	/// </summary>
	internal static void EnableChannelAutoStart(RealTimeCameraChannel channel, ChannelStreamTypes streamTypes)
	{
		channel.EnableAutoStart(streamTypes);
	}

	internal static void StartChannelFrameReceiving(RealTimeCameraChannel channel, ChannelStreamTypes streamTypes)
	{
		channel.StartReceivingFrames(streamTypes);
	}

	internal static bool IsPushToCloudEnabled(SecChannel channel)
	{
		return channel.PushToCloud;
	}

	/// <summary>
	/// Forwards id to the push agent manager's StartChannel, so the effect of this call is a
	/// channel start on that manager.
	/// </summary>
	internal static void UnregisterSession(PushAgentManager session, Guid id)
	{
		session.StartChannel(id);
	}

	/// <summary>
	/// Forwards id to StopChannel on the push agent manager, the counterpart of the StartChannel
	/// wrapper above.
	/// </summary>
	internal static void CloseSession(PushAgentManager session, Guid id)
	{
		session.StopChannel(id);
	}

	internal static void StopChannelEventProcessing(RealTimeCameraChannel channel)
	{
		channel.StopEventsProcessing();
	}

	/// <summary>
	/// Calls FullStopReceivingFrames, which takes no stream-type selection and so acts on the
	/// channel as a whole, unlike the frame-start wrapper that takes ChannelStreamTypes.
	/// </summary>
	internal static void FullyStopChannelFrames(RealTimeCameraChannel channel)
	{
		channel.FullStopReceivingFrames();
	}

	internal static void InitializeChannelSet(ChannelAnalyser analyser)
	{
		analyser.Initialize();
	}

	internal static void ReleaseChannelSet(ChannelAnalyser analyser)
	{
		analyser.Stop();
	}

	internal static SecChannel GetChannelDefinition(RealTimeCameraChannel channel)
	{
		return channel.ChDef;
	}

	internal static Guid GetChannelId(RealTimeCameraChannel channel)
	{
		return channel.ChannelId;
	}

	internal static StreamTypes GetSubStreamType(SubStreamParameters parameters)
	{
		return parameters.StreamType;
	}

	/// <summary>
	/// Calls Unsubscribe on the multicast server for this channel id and stream type, so invoking
	/// it removes that subscription.
	/// </summary>
	internal static void RegisterStreamType(MulticastServer sender, Guid channelId, StreamTypes streamType)
	{
		sender.Unsubscribe(channelId, streamType);
	}

	/// <summary>
	/// The analyser's result comes back typed as object, so callers have to cast it according to
	/// requestType before using it.
	/// </summary>
	internal static object ProcessChannelRequest(ChannelAnalyser analyser, int requestType, Guid channelId, object data)
	{
		return analyser.ProcessRequest(requestType, channelId, data);
	}

	internal static bool CheckLicenseValidity()
	{
		return CryptoHelper.IsSecureModeEnabled();
	}

	internal static byte[] ReadLicenseBytes()
	{
		return CryptoHelper.LoadLicenseData();
	}

	/// <summary>
	/// Buffer.BlockCopy counts offsets and count in bytes, not elements, and accepts only
	/// primitive-typed arrays. Copying 4 ints therefore needs count 16, and a range past either
	/// array's end throws an argument exception.
	/// </summary>
	internal static void CopyBytes(Array source, int sourceOffset, Array destination, int destinationOffset, int count)
	{
		Buffer.BlockCopy(source, sourceOffset, destination, destinationOffset, count);
	}

	internal static int GetLicenseVersion()
	{
		return CryptoHelper.GetBlockCount();
	}

	internal static void SaveLicenseParameters(ILicenseStore provider, LicParams licParams)
	{
		provider.SaveLicenseParams(licParams);
	}

	internal static EventArgs CreateEmptyEventArgs()
	{
		return new EventArgs();
	}

	internal static void WriteLogMessage(string message)
	{
		LogWriter.Write(message);
	}

	/// <summary>
	/// Casts owner to IChannelConfigSource before registering it. An owner that does not implement
	/// that interface throws InvalidCastException here rather than being registered.
	/// </summary>
	internal static void RegisterServiceComponent(IArchiveOwner owner)
	{
		ServerContext.RegisterSubscriber((IChannelConfigSource)owner);
	}

	/// <summary>
	/// The ArchiveDatabaseSession returned here is what the scope, license-session, diagnostics and
	/// service-manager wrappers further down take as their input.
	/// </summary>
	internal static ArchiveDatabaseSession GetServerContext()
	{
		return DebugFlags.GetContext();
	}

	internal static ServerRealTimeSystemEventsChannel CreateServerRealTimeSystemEventsChannel()
	{
		return new ServerRealTimeSystemEventsChannel();
	}

	internal static IMcLogger GetMcLogger()
	{
		return LoggerFactory.GetLogger();
	}

	internal static CommandLineArgs NewCommandLineArgs()
	{
		return new CommandLineArgs();
	}

	internal static bool IsPerformanceCountersDisabled(DebugServerParams parameters)
	{
		return parameters.DisablePerformanceCounters;
	}

	/// <summary>
	/// SystemStarted is a static, process-wide flag, so clearing it here (and setting it in
	/// CompleteLifecycle) is seen by every reader of IpDevicesCommon.
	/// </summary>
	internal static void ResetLifecycle()
	{
		Gardalor.IpDevices.IpDevicesCommon.SystemStarted = false;
	}

	/// <summary>
	/// Scope handling chains session to scope to handle: GetContextScope, then GetHandle. A handle
	/// is ended either with Complete (DisposeScopeHandle) or with Stop (FinishScopeHandle).
	/// </summary>
	internal static ContextScope GetContextScope(ArchiveDatabaseSession session)
	{
		return session.GetContextScope();
	}

	internal static ScopeHandle GetScopeHandle(ContextScope scope)
	{
		return scope.GetHandle();
	}

	internal static void DisposeScopeHandle(ScopeHandle handle)
	{
		handle.Complete();
	}

	internal static void CompleteLifecycle()
	{
		Gardalor.IpDevices.IpDevicesCommon.SystemStarted = true;
	}

	internal static void NotifyEventSystem(Guid id)
	{
		NotifyChannelRemoved(id);
	}

	internal static EventInitiator GetEventInitiator(SystemInitiatorTypes initiatorType)
	{
		return GetInitiator(initiatorType);
	}

	internal static CoreEvent CreateCoreEvent(RawEvent rawEvent, EventInitiator initiator, EventCategories categories)
	{
		return CoreEvent.CreateSystemEvent(rawEvent, initiator, categories);
	}

	internal static bool FileExists(string path)
	{
		return File.Exists(path);
	}

	/// <summary>
	/// string.Format throws FormatException when the format names an index beyond the supplied
	/// arguments; for example "{2}" with only two arguments fails.
	/// </summary>
	internal static string FormatTextTwo(string format, object arg0, object arg1)
	{
		return string.Format(format, arg0, arg1);
	}

	internal static string GetAppVersion()
	{
		return AppPaths.GetHostIdentifier();
	}

	/// <summary>
	/// The + operator treats a null piece as empty, so ("a", null, "b", "c") gives "abc" rather
	/// than throwing.
	/// </summary>
	internal static string ConcatFourStrings(string first, string second, string third, string fourth)
	{
		return first + second + third + fourth;
	}

	/// <summary>
	/// The server port can be read from two sources: parsed command-line arguments here, or the
	/// single-server config reader in the next wrapper.
	/// </summary>
	internal static int GetCommandLineServerPort(CommandLineArgs args)
	{
		return args.ServerPort;
	}

	internal static int ReadServerPort(ISingleServerConfigReader reader)
	{
		return reader.GetServerPort();
	}

	/// <summary>
	/// The reader only tries to fetch a stored server id. GenerateServerId below is the separate
	/// path that asks the writer to create a new one.
	/// </summary>
	internal static Guid ReadServerId(ISingleServerConfigReader reader)
	{
		return reader.TryGetServerId();
	}

	internal static Guid GenerateServerId(ISingleServerConfigWriter writer)
	{
		return writer.GenerateNewServerId();
	}

	internal static ILicenseStore GetChannelLicense(LicenseStore store, int index)
	{
		return store.GetChannelLicense(index);
	}

	/// <summary>
	/// Uses += on the event, so subscribing the same handler twice makes it run twice for each
	/// config change.
	/// </summary>
	internal static void SubscribeSingleServerConfigChanged(ILicenseStore provider, Action<SingleServerConfig> handler)
	{
		provider.SingleServerConfigChanged += handler;
	}

	internal static void SubscribeRevisionChanged(ILicenseStore provider, Action<Guid> handler)
	{
		provider.AddChannelStarted(handler);
	}

	internal static void SubscribeServerChanged(ILicenseStore provider, Action<Guid> handler)
	{
		provider.AddChannelStopped(handler);
	}

	internal static SingleServerConfig ReadSingleServerConfig(ISingleServerConfigReader reader)
	{
		return reader.TryGetSingleServerConfig();
	}

	internal static string ConcatStrings(string first, string second)
	{
		return first + second;
	}

	internal static EventDispatcher GetChannelEntry(NetworkMonitor registry, FrameProviderFinderBase key)
	{
		return registry.OpenStorageSession(key);
	}

	internal static StreamStatisticsUpdater CreateStatisticsUpdater(Guid serverId, Func<CommonConfig> configProvider)
	{
		return new StreamStatisticsUpdater(serverId, configProvider);
	}

	internal static ServerSettings ReadServerSettings(ISingleServerConfigReader reader)
	{
		return reader.TryGetServerSettings();
	}

	internal static ServerSettings GenerateServerSettings(ISingleServerConfigWriter writer)
	{
		return writer.GenerateNewServerSettings();
	}

	/// <summary>
	/// The setting is a nullable bool, so null is a third state distinct from false. Test it with
	/// == true rather than casting it to bool.
	/// </summary>
	internal static bool? GetPortOpeningEnabled(ServerSettings settings)
	{
		return settings.IsPortOpeningEnable;
	}

	internal static LicenseSession GetPortMappingService(ArchiveDatabaseSession session)
	{
		return session.GetLicenseSession();
	}

	internal static bool IsPortMapped(LicenseSession builder, int port, string protocol)
	{
		return builder.Validate(port, protocol);
	}

	/// <summary>
	/// The AuthSession wrappers cover construction from two ports, an address and an authenticator;
	/// storing the provider's AuthResult; querying IsOpen; and Release.
	/// </summary>
	internal static AuthSession CreateServerSession(int port, int secondPort, string address, IAuthenticator authenticator)
	{
		return new AuthSession(port, secondPort, address, authenticator);
	}

	internal static AuthResult GetConfigSnapshot(ILicenseStore provider)
	{
		return provider.GetAuthResult();
	}

	internal static void ApplyConfigSnapshot(AuthSession server, AuthResult snapshot)
	{
		server.StoreAuthResult(snapshot);
	}

	internal static bool CompleteServerSession(AuthSession server)
	{
		return server.IsOpen();
	}

	internal static void SendServerCommand(ApplicationTerminator reporter, int command, string text)
	{
		reporter.Terminate(command, text);
	}

	internal static string GetCurrentServerEdition()
	{
		return BrirarelEditionCapabilities.GetCurrentServerEdition();
	}

	internal static bool? GetUseUpnp(ServerSettings settings)
	{
		return settings.IsUseUpnp;
	}

	internal static PushAgentManager CreateClientSession(IChannelsConfigReader reader, string address, string login, string password)
	{
		return new PushAgentManager(reader, address, login, password);
	}

	/// <summary>
	/// Returns controller.IsReady(); no task or maintenance work is started here.
	/// </summary>
	internal static bool RunMaintenanceTask(IGatewayClient controller)
	{
		return controller.IsReady();
	}

	internal static void StartServiceReport(ConnectionHandler definition)
	{
		definition.Start();
	}

	internal static string GetServiceReportText(ConnectionHandler definition)
	{
		return definition.GetDescription();
	}

	internal static ActiveSettings CreateProcessInfo()
	{
		return ActiveSettings.Provider.GetSettings();
	}

	internal static void MonitorProcess(ActiveSettings info)
	{
		SettingsRegistrar.Register(info);
	}

	internal static void RunShutdownHandler(StatusBuffer handler)
	{
		handler.Reset();
	}

	internal static DiagnosticsState GetDiagnosticsState(ArchiveDatabaseSession session)
	{
		return session.GetDiagnosticsState();
	}

	internal static bool HasIncorrectLicense(ILicenseStore provider, LicParams licParams)
	{
		return provider.IsLicenseParamsIncorrect(licParams);
	}

	internal static string FormatTextThree(string format, object arg0, object arg1, object arg2)
	{
		return string.Format(format, arg0, arg1, arg2);
	}

	/// <summary>
	/// String == compares by value, ordinally, so two nulls are equal, while null and "" are not.
	/// </summary>
	internal static bool AreStringsEqual(string first, string second)
	{
		return first == second;
	}

	internal static RTSPServerSettings GetRtspServerSettings(ServerSettings settings)
	{
		return settings.RtspServerSettings;
	}

	/// <summary>
	/// All seven arguments go to the RtspServerHost constructor in the same order, so flag,
	/// firstValue and secondValue bind by position to its last three parameters.
	/// </summary>
	internal static RtspServerHost CreateChannelMonitor(ConnectionSource source, ArchiveWriterFactory writerFactory, IAuthorizator authorizator, IChannelsConfigReader configReader, bool flag, int firstValue, int secondValue)
	{
		return new RtspServerHost(source, writerFactory, authorizator, configReader, flag, firstValue, secondValue);
	}

	/// <summary>
	/// This wrapper and DisposeMonitor both simply call Dispose on the host.
	/// </summary>
	internal static void StopChannelMonitor(RtspServerHost monitor)
	{
		monitor.Dispose();
	}

	internal static bool CheckHardwareKey()
	{
		return CryptoHelper.HasValidLicense();
	}

	/// <summary>
	/// Because success is passed by ref, the caller's variable holds whatever ReadData writes into
	/// it.
	/// </summary>
	internal static int ReadHardwareKeyData(Handle handle, int address, ref bool success)
	{
		return DongleValidator.ReadData(handle, address, ref success);
	}

	/// <summary>
	/// The validator's sequence is returned as is; this wrapper neither copies nor materializes it.
	/// </summary>
	internal static IEnumerable<int> EnumerateBinaryValues()
	{
		return HaspValidator.EnumerateNumbers();
	}

	internal static void ResetLicenseState()
	{
		CryptoHelper.Shutdown();
	}

	internal static bool IsLicenseTrial()
	{
		return CryptoHelper.IsFinalized();
	}

	internal static uint GetHardwareKeyVersion()
	{
		return DongleValidator.GetFlags();
	}

	internal static string GetLicenseLogString(LicParams licParams)
	{
		return LicenseCheckHelper.GetLicLogStr(licParams);
	}

	internal static string CreateStringFromChars(char[] chars)
	{
		return new string(chars);
	}

	/// <summary>
	/// Stream.Seek returns the new absolute position; for example, Seek(-4, SeekOrigin.End) on a
	/// 100-byte stream returns 96. A stream that cannot seek throws NotSupportedException.
	/// </summary>
	internal static long SeekStream(Stream stream, long offset, SeekOrigin origin)
	{
		return stream.Seek(offset, origin);
	}

	internal static bool IsServerFeatureEnabled()
	{
		return DebugFlags.IsServerFeatureEnabled();
	}

	internal static ProductEditions DetermineProductEdition(LicParams licParams)
	{
		return LicenseCheckHelper.DetermineProductEdition(licParams);
	}

	internal static ServiceInfo CreateServiceInfo()
	{
		return ServiceInfoFactory.Create();
	}

	internal static string GetServiceInfoText(ServiceInfo info)
	{
		return info.GetText();
	}

	internal static ServiceManager GetServiceManager(ArchiveDatabaseSession session)
	{
		return session.GetServiceManager();
	}

	internal static string GetServiceName(DaemonSettings provider)
	{
		return provider.GetServiceName();
	}

	internal static DaemonSettings GetServiceSettings(DaemonConnectionInfo connection)
	{
		return connection.GetServiceSettings();
	}

	/// <summary>
	/// ServiceControllerStatus is the platform enum, with values such as Running and Stopped, for
	/// the named service.
	/// </summary>
	internal static ServiceControllerStatus GetServiceStatus(ServiceManager manager, string serviceName)
	{
		return manager.GetStatus(serviceName);
	}

	internal static void ReportError(IChannelComponent component, Exception exception, string message)
	{
		ClientNotifier.ReportError(component, exception, message);
	}

	internal static void StopArchiveSender(ArchiveInfoToStorageSender sender)
	{
		sender.Stop();
	}

	internal static void FinishShutdownTask(ShutdownTask task)
	{
		task.Stop();
	}

	internal static void DisposeMonitor(RtspServerHost monitor)
	{
		monitor.Dispose();
	}

	internal static void StopDispatcherTimer(DispatcherTimer timer)
	{
		timer.Stop();
	}

	internal static void FinishWorkerLoop(RefreshableComponent component)
	{
		component.Stop();
	}

	internal static void FinishServerSession(AuthSession server)
	{
		server.Release();
	}

	internal static void FinishPollingWorker(ArchiveChannelManager manager)
	{
		manager.RequestStop();
	}

	internal static void FinishScopeHandle(ScopeHandle handle)
	{
		handle.Stop();
	}

	internal static void DisposeCameraChannel(RealTimeCameraChannel channel)
	{
		channel.Dispose();
	}

	/// <summary>
	/// The bool is the result of WaitWorkerStop(index), so this call waits on the worker rather
	/// than simply probing its state.
	/// </summary>
	internal static bool IsPollingWorkerActive(ArchiveChannelManager manager, int index)
	{
		return manager.WaitWorkerStop(index);
	}

	internal static bool HasChannelSetItem(ChannelAnalyser analyser, int index)
	{
		return analyser.Has(index);
	}

	internal static void SetHardwareKeyFlag(Handle handle, bool value)
	{
		DongleValidator.SetFlag(handle, value);
	}

	internal static void ReleaseObject(object value)
	{
		HaspValidator.Release(value);
	}

	internal static void RunScheduledWork(ScheduledWork work)
	{
		work.Run();
	}

	internal static List<SecChannel> GetServerChannels(CommonConfig config, Guid serverId)
	{
		return config.GetServerChannels(serverId);
	}

	internal static List<SecChannel> GetServerReservedChannels(CommonConfig config, Guid serverId)
	{
		return config.GetServerReservedChannels(serverId);
	}

	internal static List<SecChannel> GetReplicationChannels(CommonConfig config, Guid serverId)
	{
		return config.GetReplicationChannels(serverId);
	}

	internal static Dictionary<Guid, AuthSession> GetReplicationGroups()
	{
		return AuthSession.GetSessionsByGuid();
	}

	internal static AnalyserHandle GetReplicationGroupMembers(AuthSession entry)
	{
		return entry.GetHandle();
	}

	/// <summary>
	/// members is handed over as is, so a lazy query is not evaluated here; it is enumerated only
	/// when SetMembers enumerates it.
	/// </summary>
	internal static void SetReplicationGroupMembers(AnalyserHandle handle, IEnumerable<Guid> members)
	{
		handle.SetMembers(members);
	}

	/// <summary>
	/// How long, in milliseconds, an analyser is waited for to stop before it is forced down (one
	/// minute, as ChannelAnalyserRegistry waits).
	/// </summary>
	internal static int GetLicenseCapacity()
	{
		return 60000;
	}

	internal static bool IsChannelSetEmpty(ChannelAnalyser analyser)
	{
		return analyser.IsEmpty();
	}

	/// <summary>
	/// Writes the flag straight onto the passed ServerSettings instance, so every holder of that
	/// same instance sees the new value.
	/// </summary>
	internal static void SetServerRunNotAsSystem(ServerSettings settings, bool value)
	{
		settings.IsServerRunNotAsSystem = value;
	}

	/// <summary>
	/// Returns the exception without throwing it; the caller has to throw it for it to take effect.
	/// </summary>
	internal static NotImplementedException CreateNotImplementedException()
	{
		return new NotImplementedException();
	}

	internal static void SetServerState(ILicenseStore provider, ServerStates state)
	{
		provider.NotifyServerStateChanged(state);
	}

	internal static void SetAnalyseSystemOverload(SubSystemStates states, bool value)
	{
		states.AnalyseSystemOverload = value;
	}

	internal static bool HasAdminRights()
	{
		return LoggerFactory.HasAdminRights();
	}

	internal static SecServer GetSecServer(CommonConfig config, Guid serverId)
	{
		return config.GetServer(serverId);
	}

	internal static Guid GetConfigId(CommonConfig config)
	{
		return config.Id;
	}

	internal static Guid GetCriticalRevId(CommonConfig config)
	{
		return config.CriticalRevId;
	}

	internal static string GetConfigName(CommonConfig config)
	{
		return config.Name;
	}

	internal static bool IsReplicationSecServer(SecServer server)
	{
		return server.IsReplicationServer;
	}

	internal static bool UsesFastReservation(SecServer server)
	{
		return server.UseFastReservation;
	}

	/// <summary>
	/// A ChannelBindings object carries three server ids (primary, reserved and replication), and
	/// this wrapper and the two after it each read one.
	/// </summary>
	internal static Guid GetBindingServerId(ChannelBindings bindings)
	{
		return bindings.ServerId;
	}

	internal static Guid GetBindingReservedServerId(ChannelBindings bindings)
	{
		return bindings.ReservedServerId;
	}

	internal static Guid GetBindingReplicationServerId(ChannelBindings bindings)
	{
		return bindings.ReplicationServerId;
	}

	internal static IEnumerable<User> GetUsers(CommonConfig config)
	{
		return config.Users;
	}

	internal static bool CanUserConfigure(UserGroup group)
	{
		return group.CanConfigure;
	}

	internal static List<string> GetLicenseErrorsForServer(LicParams licParams, CommonConfig config, Guid serverId)
	{
		return LicenseCheckHelper.GetLicErrorsForServer(licParams, config, serverId);
	}

	/// <summary>
	/// string.Join returns an empty string for an empty sequence and treats null elements as empty;
	/// for example, (", ", ["a", null, "b"]) gives "a, , b".
	/// </summary>
	internal static string JoinStrings(string separator, IEnumerable<string> values)
	{
		return string.Join(separator, values);
	}
}
