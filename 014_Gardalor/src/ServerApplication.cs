/*
 * Gathers five startup steps and a long set of one-line static helpers inside the partial
 * ServerHost class. Each step method writes a label when debug logging is on, calls StartAll on
 * the shared serviceHost field, and sends any exception to ErrorLogger so that it never reaches
 * the caller. The static helpers hold no state of their own: each forwards to a single framework
 * or project call, covering delegates, monitor locking, config and archive access, process setup,
 * streams, files and logging. Several of them touch the file system, so a maintainer should read
 * each body, not its name, before reusing one.
 */
using Gardalor;
using Gardalor.Action_;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.ConfigProviding;
using Gardalor.Frozen.ConfigStorage;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Aladdin.HASP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


public partial class ServerHost
	:
	IServerConfigSource,
	IChannelConfigSource,
	IArchiveConfigSource,
	IStatusLogger
{
	/// <summary>
	/// Startup step: with debug logging on, it logs a label through WriteToLog and then calls
	/// serviceHost.StartAll. A thrown exception is logged and swallowed, so the caller carries on
	/// whether or not the start succeeded.
	/// </summary>
	private void ExecuteStepOne()
	{
		try
		{
			if (LogSettings.IsDebugLogging)
			{
				// Passes this as the IStatusLogger, which ServerHost implements, so the entry is
				// tied to this host instance.
				WriteToLog(this, "_ExecuteNetworkDrivesControllerActions");
			}
			serviceHost.StartAll();
		}
		catch (Exception ex)
		{
			LogException(ex, "_ExecuteNetworkDrivesControllerActions");
		}
	}
	/// <summary>
	/// Same shape as ExecuteStepOne: the work is the same serviceHost.StartAll call, and only the
	/// logged labels differ.
	/// </summary>
	private void ExecuteStepTwo()
	{
		try
		{
			if (LogSettings.IsDebugLogging)
			{
				WriteToLog(this, "_ExecuteReplLogicBrirarelNetClientActions");
			}
			serviceHost.StartAll();
		}
		catch (Exception ex)
		{
			LogException(ex, "_ExecuteReplLogicBrirarelNetClientActions");
		}
	}
	/// <summary>
	/// Same StartAll call again. Every step shares the one serviceHost field, so running several
	/// steps calls StartAll once per step.
	/// </summary>
	private void ExecuteStepThree()
	{
		try
		{
			if (LogSettings.IsDebugLogging)
			{
				WriteToLog(this, "_ExecuteLogicDrivesControllerActions");
			}
			serviceHost.StartAll();
		}
		catch (Exception ex)
		{
			LogException(ex, "_ExecuteLogicDrivesControllerActions");
		}
	}
	/// <summary>
	/// The debug label and the exception label here are different strings, so a log search for this
	/// step needs both.
	/// </summary>
	private void ExecuteStepFour()
	{
		try
		{
			if (LogSettings.IsDebugLogging)
			{
				WriteToLog(this, "_ExecuteLogicDrivesControllerActions");
			}
			serviceHost.StartAll();
		}
		catch (Exception ex)
		{
			LogException(ex, "_ExecuteNetworkDrivesControllerActions");
		}
	}
	/// <summary>
	/// The debug label and the exception label differ here as well; search the log for both to find
	/// every entry of this step.
	/// </summary>
	private void ExecuteStepFive()
	{
		try
		{
			if (LogSettings.IsDebugLogging)
			{
				WriteToLog(this, "_ExecuteNetworkDrivesControllerActions");
			}
			serviceHost.StartAll();
		}
		catch (Exception ex)
		{
			LogException(ex, "_ExecuteReplLogicBrirarelNetClientActions");
		}
	}
	/// <summary>
	/// Delegate.Combine builds a new invocation list and leaves both inputs unchanged. If either
	/// argument is null it returns the other, and two nulls give null.
	/// </summary>
	internal static Delegate CombineDelegates(Delegate first, Delegate second)
	{
		return Delegate.Combine(first, second);
	}
	/// <summary>
	/// Delegate.Remove drops the last occurrence of value's invocation list from source. It returns
	/// source unchanged when value is not present, and null when nothing is left.
	/// </summary>
	internal static Delegate RemoveDelegate(Delegate source, Delegate value)
	{
		return Delegate.Remove(source, value);
	}
	/// <summary>
	/// lockTaken must be false on entry, or Monitor.Enter throws ArgumentException. It becomes true
	/// only once the lock is held, so a finally block should call ExitMonitor only when the flag is
	/// true.
	/// </summary>
	internal static void EnterMonitor(object lockObject, ref bool lockTaken)
	{
		Monitor.Enter(lockObject, ref lockTaken);
	}
	/// <summary>
	/// Monitor.Exit must run on the thread that holds the lock, otherwise it throws
	/// SynchronizationLockException.
	/// </summary>
	internal static void ExitMonitor(object lockObject)
	{
		Monitor.Exit(lockObject);
	}
	internal static ArchiveReplicationConfig CreateArchiveReplicationConfig()
	{
		return new ArchiveReplicationConfig();
	}
	/// <summary>
	/// Returns the replication config file path from AppPaths, not the text of any file.
	/// </summary>
	internal static string LoadResourceText()
	{
		return AppPaths.GetArchiveReplicationConfigFilePath();
	}
	/// <summary>
	/// Writes the config to the given path and passes Serialize's bool result back unchanged.
	/// </summary>
	internal static bool SerializeArchiveReplicationConfig(ArchiveReplicationConfig config, string path)
	{
		return config.Serialize(path);
	}
	internal static void LogException(Exception exception, string message)
	{
		ErrorLogger.LogException(exception, message);
	}
	/// <summary>
	/// The value stays nullable, so callers must handle null separately from false.
	/// </summary>
	internal static bool? GetPushAgentEnabled(ServerSettings settings)
	{
		return settings.PushAgentEnabled;
	}
	internal static string GetPushServerAddress(ServerSettings settings)
	{
		return settings.PushServerAddress;
	}
	internal static bool IsNullOrEmptyText(string text)
	{
		return String.IsNullOrEmpty(text);
	}
	internal static string GetPushServerLogin(ServerSettings settings)
	{
		return settings.PushServerLogin;
	}
	/// <summary>
	/// Also nullable; a null value has to be handled apart from false.
	/// </summary>
	internal static bool? GetMulticastAllowed(ServerSettings settings)
	{
		return settings.MulticastAllowed;
	}
	/// <summary>
	/// One operand is typed object, so C# uses reference equality here and ignores any == overload
	/// declared on Hasp.
	/// </summary>
	internal static bool IsSameHasp(Hasp hasp, object other)
	{
		return hasp == other;
	}
	internal static Hasp WrapHasp(Hasp hasp)
	{
		return HaspValidator.Wrap(hasp);
	}
	internal static ServerStates GetServerState(ServerStateHolder holder)
	{
		return holder.GetServerState();
	}
	internal static IMcLogger CreateLogger(string name)
	{
		return ErrorLogger.GetLogger(name);
	}
	/// <summary>
	/// Looks up a logger by source name on every call instead of keeping one.
	/// </summary>
	internal static void WriteLogEntry(string source, string message)
	{
		ErrorLogger.GetLogger(source).LogInfo(message);
	}
	internal static int ToTimeStamp(DateTime time)
	{
		return LogSettings.ToTimeStamp(time);
	}
	/// <summary>
	/// Two Random instances built from the same seed give the same sequence; for example, seed 5
	/// yields identical Next results in both.
	/// </summary>
	internal static Random CreateRandom(int seed)
	{
		return new Random(seed);
	}
	/// <summary>
	/// Next(maxValue) returns a number from 0 to maxValue minus 1. A maxValue of 0 returns 0, and a
	/// negative one throws ArgumentOutOfRangeException.
	/// </summary>
	internal static int NextRandom(Random random, int maxValue)
	{
		return random.Next(maxValue);
	}
	/// <summary>
	/// Each call returns a new object, so code that shares a lock must keep one returned instance
	/// and reuse it.
	/// </summary>
	internal static object CreateLockObject()
	{
		return new Object();
	}
	internal static DebugParams GetDebugParamsInstance()
	{
		return DebugParams.Instance;
	}
	internal static DebugServerParams GetDebugServerParams(DebugParams debugParams)
	{
		return debugParams.DebugServerParams;
	}
	internal static IArchiveEventsReader GetArchiveEventsReader(ClientNetworkSystemFabric factory)
	{
		return factory.CreateArchiveEventsReader();
	}
	/// <summary>
	/// Assigns a static ConfigBridge property, so the last assignment holds for the whole process.
	/// The other ConfigBridge setters below behave the same way.
	/// </summary>
	internal static void SetServerForChannelResolver(IServerForChannelResolver resolver)
	{
		ConfigBridge.ServerForChannelResolver = resolver;
	}
	internal static void SetAuthorizationDependencies(IAuthorizator authorizator, IGeneralConfigParamsReader paramsReader)
	{
		ConfigBridge.SetAuthorizationDependencies(authorizator, paramsReader);
	}
	internal static IDeviceRegistry GetPluginFactory()
	{
		return PluginFactory.GetDeviceRegistry();
	}
	internal static PluginConfigurator CreatePluginConfigurator(IDeviceRegistry registry)
	{
		return new PluginConfigurator(registry);
	}
	internal static void ConfigurePlugin(PluginConfigurator configurator, IPluginConfigDataService dataService, IPluginSettings settings)
	{
		configurator.Configure(dataService, settings);
	}
	internal static void RegisterArchiveEventsReader(IArchiveEventsReader reader)
	{
		ConfigBridge.RegisterArchiveEventsReader(reader);
	}
	internal static void RegisterArchiveTracker(Gardalor.MobilePush.IMobilePushService tracker)
	{
		ConfigBridge.RegisterArchiveTracker(tracker);
	}
	internal static void RegisterChannelBindingSource(IChannelBindingSource source)
	{
		ConfigBridge.RegisterChannelBindingSource(source);
	}
	internal static void SetRtChannelsProvider(IRtChannelsProvider provider)
	{
		ConfigBridge.RtChannelsProvider = provider;
	}
	internal static void SetCommonConfigReader(ICommonConfigReader reader)
	{
		ConfigBridge.CommonConfigReader = reader;
	}
	/// <summary>
	/// Only assigns ActionHostConfigReader on ConfigBridge; the same reader type can also be set as
	/// CommonConfigReader by the helper above.
	/// </summary>
	internal static void InitializeActionHost(ICommonConfigReader reader)
	{
		ConfigBridge.ActionHostConfigReader = reader;
	}
	/// <summary>
	/// Passes the five parts to ServerInfoFiller in the order given; CreateServerChannelsProxy then
	/// wraps the result in a ServerInfoProvider.
	/// </summary>
	internal static ServerInfoFiller CreateServerChannelsManager(ISingleServerConfigReader configReader, ServerStatusService channelsContext, IpDevicePackInfo channelsSource, DaemonConnectionInfo connectionInfo, IServerReserving reserving)
	{
		return new ServerInfoFiller(configReader, channelsContext, channelsSource, connectionInfo, reserving);
	}
	internal static ServerInfoProvider CreateServerChannelsProxy(ServerInfoFiller manager)
	{
		return new ServerInfoProvider(manager);
	}
	/// <summary>
	/// Subscribes with +=. Adding the same handler twice registers it twice, so it runs twice for
	/// each notification.
	/// </summary>
	internal static void AddConfigOnServerChanged(ICommonConfigController reader, Action handler)
	{
		reader.ConfigOnServerChanged += handler;
	}
	internal static void AddConfigOnServerChangedCritical(ICommonConfigController reader, Action handler)
	{
		reader.ConfigOnServerChangedCritical += handler;
	}
	internal static void AddCommonConfigChanging(ICommonConfigController controller, Action<CommonConfigChangingEventArgs> handler)
	{
		controller.CommonConfigChanging += handler;
	}
	internal static OnvifStreamStatisticsProvider CreateRtChannelsWatcher(IRtChannelsProvider provider)
	{
		return new OnvifStreamStatisticsProvider(provider);
	}
	internal static void SynchronizeRtChannels(RtChannelsSynchronizer synchronizer)
	{
		synchronizer.Synchronize();
	}
	internal static void StartAnalyser(ChannelAnalyser analyser)
	{
		analyser.StartAllProcessing();
	}
	internal static void StartChannelEventProcessing(RealTimeCameraChannel channel)
	{
		channel.StartEventsProcessing();
	}
	/// <summary>
	/// Passes the given stream types straight to DisableStreamType.
	/// </summary>
	internal static void StopChannelFrameReceiving(RealTimeCameraChannel channel, Gardalor.IpDevices.ChannelStreamTypes streamTypes)
	{
		channel.DisableStreamType(streamTypes);
	}
	/// <summary>
	/// Returns the channel's IsSoundOn flag. The two helpers below return IsCamMDEnabled and
	/// IsIOProcessingOn, three separate flags.
	/// </summary>
	internal static bool HasAdditionalStreams(SecChannel channel)
	{
		return channel.IsSoundOn;
	}
	internal static bool IsMetadata1Enabled(SecChannel channel)
	{
		return channel.IsCamMDEnabled;
	}
	internal static bool IsMetadata2Enabled(SecChannel channel)
	{
		return channel.IsIOProcessingOn;
	}
	internal static void WriteSysMessage(string message)
	{
		SysOutputFacade.WriteSysMessage(message);
	}
	internal static void RegisterSubscriber(IChannelConfigSource subscriber)
	{
		ServerContext.RegisterSubscriber(subscriber);
	}
	/// <summary>
	/// The task is created but not started. StartTask has to run it, and Task.Start throws
	/// InvalidOperationException if it is called a second time.
	/// </summary>
	internal static Task CreateTask(Action action, TaskCreationOptions options)
	{
		return new Task(action, options);
	}
	internal static void StartTask(Task task)
	{
		task.Start();
	}
	internal static ReplicationInfo CreateReplicationInfo()
	{
		return new ReplicationInfo();
	}
	internal static void SetReplicationServerId(ReplicationInfo info, Guid serverId)
	{
		info.ServerId = serverId;
	}
	internal static void SetManualReplicationEnabled(ReplicationInfo info, bool enabled)
	{
		info.IsEnableManualReplication = enabled;
	}
	internal static CommonConfig GetCommonConfig2(ICommonConfigReader reader)
	{
		return reader.GetCommonConfig();
	}
	/// <summary>
	/// Looks up the server on each call. Reading both the name and the schedule with
	/// GetReplicationSheduler therefore runs GetServer twice.
	/// </summary>
	internal static string GetServerName(CommonConfig config, Guid serverId)
	{
		return config.GetServer(serverId).Name;
	}
	internal static void SetReplicationServerName(ReplicationInfo info, string serverName)
	{
		info.ServerName = serverName;
	}
	internal static ReplicationSheduler GetReplicationSheduler(CommonConfig config, Guid serverId)
	{
		return config.GetServer(serverId).ReplicationSheduler;
	}
	internal static void SetReplicationSheduler(ReplicationInfo info, ReplicationSheduler sheduler)
	{
		info.ReplicationSheduler = sheduler;
	}
	/// <summary>
	/// Links the ref parameter to the callee's out parameter, so serviceInfo is always overwritten,
	/// whatever it held before.
	/// </summary>
	internal static bool TryGetArchiveServerInfo(ArchiveManager2 channelSet, bool flag, ArchiveChannelType channelType, ref ArchiveServerInfo serverInfo)
	{
		return channelSet.TryGetArchiveServerInfo(flag, channelType, out serverInfo);
	}
	/// <summary>
	/// Returns the context's GetWriteSpeed value.
	/// </summary>
	internal static long GetStorageUsage(IArchiveContext context)
	{
		return context.GetWriteSpeed();
	}
	internal static Dictionary<Guid, ArchiveServerInfo> GetArchiveServerInfos(IArchiveServerInfoSource source)
	{
		return source.GetArchiveServerInfos();
	}
	internal static Guid GetReplicationServerId(ReplicationInfo info)
	{
		return info.ServerId;
	}
	internal static Guid GetChannelBindingServerId(ChannelBindings bindings)
	{
		return bindings.ServerId;
	}
	internal static GatewaySettings GetGatewaySettings(ServerSettings settings)
	{
		return settings.GatewaySettings;
	}
	internal static IGatewayCredentials GetGatewayCredentials(DaemonConnectionInfo connectionInfo)
	{
		return connectionInfo.GetGatewayCredentials();
	}
	internal static GatewayClient CreateGatewayClient(GatewaySettings settings, IGatewayCredentials credentials)
	{
		return new GatewayClient(settings, credentials);
	}
	internal static bool IsSystemEvent(CoreEvent coreEvent)
	{
		return CoreEventExtension.IsSystemEvent(coreEvent);
	}
	internal static void DistributeSystemEvent(ServerRealTimeSystemEventsChannel channel, CoreEvent coreEvent)
	{
		channel.DistributeSystemEvent(coreEvent);
	}
	internal static Guid GetCoreEventChannelId(CoreEvent coreEvent)
	{
		return coreEvent.ChannelId;
	}
	internal static EventReceiver GetEventReceiver(RealTimeCameraChannel channel)
	{
		return channel.EventReceiver;
	}
	internal static void GenerateEvent(ServerEventReceiver receiver, CoreEvent coreEvent)
	{
		receiver.GenerateEvent(coreEvent);
	}
	/// <summary>
	/// Starts the thread at once and keeps no reference to it, so callers cannot join or check it
	/// afterwards.
	/// </summary>
	internal static void StartNamedThread(ThreadStart start, string name)
	{
		ThreadUtils.CreateThread(start, name).Start();
	}
	internal static object InvokePermissionCheck(ChannelAnalyser analyser, int code, Guid channelId, object argument)
	{
		return analyser.ProcessRequest(code, channelId, argument);
	}
	/// <summary>
	/// WindowsIdentity is IDisposable. The principal made from it checks role membership against
	/// that identity, and IsInRole tests one built-in role.
	/// </summary>
	internal static WindowsIdentity GetCurrentWindowsIdentity()
	{
		return WindowsIdentity.GetCurrent();
	}
	internal static WindowsPrincipal CreateWindowsPrincipal(WindowsIdentity identity)
	{
		return new WindowsPrincipal(identity);
	}
	internal static bool IsInRole(WindowsPrincipal principal, WindowsBuiltInRole role)
	{
		return principal.IsInRole(role);
	}
	internal static void DisposeResource(IDisposable resource)
	{
		resource.Dispose();
	}
	internal static GardalorException CreateGardalorException(string message)
	{
		return new GardalorException(message);
	}
	internal static void ExitProcess(int exitCode)
	{
		ProcessExitHelper.Exit(exitCode);
	}
	internal static int GetTickCount()
	{
		return Environment.TickCount;
	}
	/// <summary>
	/// Passes the seed and chance to ChanceHelper.IsHit and returns its answer without changes.
	/// </summary>
	internal static bool IsChanceHit(int seed, double chance)
	{
		return ChanceHelper.IsHit(seed, chance);
	}
	internal static DriveType GetDriveType(ArchiveDriveSettings settings)
	{
		return settings.DriveType;
	}
	internal static string GetArchiveDriveName(ArchiveDriveSettings settings)
	{
		return settings.DriveName;
	}
	internal static DriveInfoSource GetDriveInfoSource(DaemonConnectionInfo connectionInfo)
	{
		return connectionInfo.GetDriveInfoSource();
	}
	internal static string GetDriveSourceName(DriveInfoSource source)
	{
		return source.GetName();
	}
	internal static string GetAppPath()
	{
		return AppPathProvider.GetAppPath();
	}
	/// <summary>
	/// DriveInfo.GetDrives lists every logical drive. A local drive's Name has the form "C:\".
	/// </summary>
	internal static DriveInfo[] GetDrives()
	{
		return DriveInfo.GetDrives();
	}
	internal static string GetDriveInfoName(DriveInfo drive)
	{
		return drive.Name;
	}
	/// <summary>
	/// The comparison is given explicitly. With OrdinalIgnoreCase, "c:\data" starts with "C:\",
	/// while Ordinal would say it does not.
	/// </summary>
	internal static bool StartsWithText(string text, string prefix, StringComparison comparison)
	{
		return text.StartsWith(prefix, comparison);
	}
	/// <summary>
	/// Returns false once the enumerator has moved past the last element.
	/// </summary>
	internal static bool MoveNextEnumerator(IEnumerator enumerator)
	{
		return enumerator.MoveNext();
	}
	internal static DriveHardwareReader GetDriveHardwareReader(DaemonConnectionInfo connectionInfo)
	{
		return connectionInfo.GetDriveHardwareReader();
	}
	internal static DriveHardwareSmartInfo ReadDriveHardwareInfo(DriveHardwareReader reader, string driveName)
	{
		return reader.Read(driveName);
	}
	/// <summary>
	/// Delegates to ThreadUtils.SleepSmart. The Sleep helper further down blocks with Thread.Sleep
	/// instead.
	/// </summary>
	internal static void SleepThread(int milliseconds)
	{
		ThreadUtils.SleepSmart(milliseconds);
	}
	internal static bool CommonConfigExists(ICommonConfigController reader)
	{
		return reader.ConfigExists;
	}
	internal static List<SecChannel> GetServerChannels2(CommonConfig config, Guid serverId)
	{
		return config.GetServerChannels(serverId);
	}
	internal static List<SecChannel> GetServerReservedChannels2(CommonConfig config, Guid serverId)
	{
		return config.GetServerReservedChannels(serverId);
	}
	internal static List<SecChannel> GetReplicationChannels2(CommonConfig config, Guid serverId)
	{
		return config.GetReplicationChannels(serverId);
	}
	internal static CommonConfig GetNewCommonConfig(CommonConfigChangingEventArgs args)
	{
		return args.NewCommonConfig;
	}
	/// <summary>
	/// Reports CryptoHelper.IsSecureModeEnabled; GetCryptoKey and GetCryptoSeed return
	/// LoadLicenseData and GetBlockCount from the same helper.
	/// </summary>
	internal static bool IsCryptoAvailable()
	{
		return CryptoHelper.IsSecureModeEnabled();
	}
	internal static byte[] GetCryptoKey()
	{
		return CryptoHelper.LoadLicenseData();
	}
	/// <summary>
	/// Buffer.BlockCopy counts offsets and length in bytes, not elements: copying two int elements
	/// takes count 8. It accepts only arrays of primitive types and throws ArgumentException for
	/// any other kind.
	/// </summary>
	internal static void BlockCopyArray(Array source, int sourceOffset, Array destination, int destinationOffset, int count)
	{
		Buffer.BlockCopy(source, sourceOffset, destination, destinationOffset, count);
	}
	internal static int GetCryptoSeed()
	{
		return CryptoHelper.GetBlockCount();
	}
	internal static string GetLicenseText()
	{
		return AppPaths.GetLicenseFilePath();
	}
	/// <summary>
	/// Writes the given bytes to path with FileOps.WriteAllBytes and then returns true in every
	/// case. A failed write shows up only as an exception.
	/// </summary>
	internal static bool VerifyHash(string path, byte[] hash)
	{
		FileOps.WriteAllBytes(path, hash);
		return true;
	}
	internal static void WriteToLog(IStatusLogger logger, string message)
	{
		ErrorLogWriter.Write(logger, message);
	}
	internal static void SaveLicense(ILicenseStore store, LicParams licParams)
	{
		store.SaveLicenseParams(licParams);
	}
	internal static EventArgs CreateEventArgs()
	{
		return new EventArgs();
	}
	internal static void LogInfoMessage(IMcLogger logger, string message)
	{
		logger.LogInfo(message);
	}
	/// <summary>
	/// Runs the action inside the controller's SynchronizedBlock.
	/// </summary>
	internal static void SynchronizedExecute(ICommonConfigController controller, Action action)
	{
		controller.SynchronizedBlock(action);
	}
	/// <summary>
	/// Calls terminator.Terminate with the status and the message.
	/// </summary>
	internal static void SetChannelStatus(ApplicationTerminator terminator, int status, string message)
	{
		terminator.Terminate(status, message);
	}
	internal static ChannelsConfig GetChannelsConfig(CommonConfig config)
	{
		return config.ChannelsConfig;
	}
	internal static bool AreObjectsTheSame(object first, object second)
	{
		return EqualityHelper.AreObjectsTheSame(first, second);
	}
	internal static CmnConfigChangedEvent CreateCmnConfigChangedEvent(CommonConfig config)
	{
		return new CmnConfigChangedEvent(config);
	}
	internal static EventInitiator GetInitiator(SystemInitiatorTypes initiatorType)
	{
		return InitiatorProvider.GetInitiator(initiatorType);
	}
	internal static CoreEvent CreateSystemEvent(RawEvent rawEvent, EventInitiator initiator, EventCategories categories)
	{
		return CoreEvent.CreateSystemEvent(rawEvent, initiator, categories);
	}
	internal static void NotifyConfigChanged(IGatewayClient listener, CommonConfig config)
	{
		listener.NotifyConfigChanged(config);
	}
	internal static bool IsValidPath(string path)
	{
		return FileOps.IsValidPath(path);
	}
	/// <summary>
	/// The argument is a file path: the whole file is read into memory.
	/// </summary>
	internal static byte[] GetStringBytes(string text)
	{
		return File.ReadAllBytes(text);
	}
	internal static MemoryStream CreateMemoryStream(byte[] buffer)
	{
		return new MemoryStream(buffer);
	}
	internal static StreamReader CreateStreamReader(Stream stream)
	{
		return new StreamReader(stream);
	}
	internal static string ReadLineText(TextReader reader)
	{
		return reader.ReadLine();
	}
	/// <summary>
	/// Deletes the file at the given path through FileOps.Delete and always returns true.
	/// </summary>
	internal static bool IsPlainText(string text)
	{
		FileOps.Delete(text);
		return true;
	}
	internal static MemoryStream CreateEmptyMemoryStream()
	{
		return new MemoryStream();
	}
	/// <summary>
	/// StreamWriter buffers its output, so flush it before GetMemoryStreamBytes reads the stream.
	/// Otherwise the bytes miss the buffered text. MemoryStream.ToArray still works after the
	/// stream is closed.
	/// </summary>
	internal static StreamWriter CreateStreamWriter(Stream stream)
	{
		return new StreamWriter(stream);
	}
	/// <summary>
	/// Writes the number as decimal text followed by Environment.NewLine; for example, 42 becomes
	/// "42" and a line break.
	/// </summary>
	internal static void WriteIntLine(TextWriter writer, int value)
	{
		writer.WriteLine(value);
	}
	internal static byte[] GetMemoryStreamBytes(MemoryStream stream)
	{
		return stream.ToArray();
	}
	internal static Process CreateProcess()
	{
		return new Process();
	}
	internal static ProcessStartInfo GetStartInfo(Process process)
	{
		return process.StartInfo;
	}
	/// <summary>
	/// Redirecting standard input, output or error needs UseShellExecute set to false; otherwise
	/// Process.Start throws InvalidOperationException.
	/// </summary>
	internal static void SetUseShellExecute(ProcessStartInfo startInfo, bool value)
	{
		startInfo.UseShellExecute = value;
	}
	internal static void SetRedirectStandardOutput(ProcessStartInfo startInfo, bool value)
	{
		startInfo.RedirectStandardOutput = value;
	}
	internal static void SetRedirectStandardInput(ProcessStartInfo startInfo, bool value)
	{
		startInfo.RedirectStandardInput = value;
	}
	internal static void SetRedirectStandardError(ProcessStartInfo startInfo, bool value)
	{
		startInfo.RedirectStandardError = value;
	}
	internal static void SetEnableRaisingEvents(Process process, bool value)
	{
		process.EnableRaisingEvents = value;
	}
	/// <summary>
	/// CreateNoWindow is ignored while UseShellExecute is true.
	/// </summary>
	internal static void SetCreateNoWindow(ProcessStartInfo startInfo, bool value)
	{
		startInfo.CreateNoWindow = value;
	}
	internal static void SetFileName(ProcessStartInfo startInfo, string fileName)
	{
		startInfo.FileName = fileName;
	}
	internal static StringBuilder CreateStringBuilder()
	{
		return new StringBuilder();
	}
	internal static StringBuilder AppendText(StringBuilder builder, string text)
	{
		return builder.Append(text);
	}
	internal static string GetDriveLetter(NetworkDriveSettings settings)
	{
		return settings.DriveLetter;
	}
	internal static int GetStringLength(string text)
	{
		return text.Length;
	}
	/// <summary>
	/// Substring throws ArgumentOutOfRangeException when startIndex plus length passes the end. For
	/// "Z:", arguments 0 and 1 give "Z", while 1 and 2 throw.
	/// </summary>
	internal static string SubstringRange(string text, int startIndex, int length)
	{
		return text.Substring(startIndex, length);
	}
	internal static string ObjectToString(object value)
	{
		return value.ToString();
	}
	internal static void SetArguments(ProcessStartInfo startInfo, string arguments)
	{
		startInfo.Arguments = arguments;
	}
	/// <summary>
	/// Process.Start returns false when no new process resource is started, for example when an
	/// existing one is reused.
	/// </summary>
	internal static bool StartProcess(Process process)
	{
		return process.Start();
	}
	/// <summary>
	/// Returns false on timeout and leaves the process running; KillProcess can end it afterwards.
	/// </summary>
	internal static bool WaitForProcessExit(Process process, int milliseconds)
	{
		return process.WaitForExit(milliseconds);
	}
	internal static void KillProcess(Process process)
	{
		process.Kill();
	}
	internal static string GetSharedPath(NetworkDriveSettings settings)
	{
		return settings.SharedPath;
	}
	/// <summary>
	/// Plain concatenation in which null parts count as empty strings; for example, "a", null and
	/// "b" give "ab".
	/// </summary>
	internal static string ConcatThreeStrings(string first, string second, string third)
	{
		return first + second + third;
	}
	internal static void LogDebugText(string message)
	{
		ErrorLogger.LogDebug(message);
	}
	/// <summary>
	/// ExitCode throws InvalidOperationException while the process is still running, so read it
	/// only after a successful wait.
	/// </summary>
	internal static int GetExitCode(Process process)
	{
		return process.ExitCode;
	}
	/// <summary>
	/// String.Concat calls ToString on each element and treats null elements as empty.
	/// </summary>
	internal static string ConcatStrings(object[] values)
	{
		return String.Concat(values);
	}
	internal static void LogMessageText(string message)
	{
		ErrorLogger.LogMessage(message);
	}
	internal static string GetExceptionMessage(Exception exception)
	{
		return exception.Message;
	}
	internal static void Sleep(int milliseconds)
	{
		Thread.Sleep(milliseconds);
	}
	internal static bool IsRunAsNonSystem(ServerSettings settings)
	{
		return settings.IsServerRunNotAsSystem;
	}
	internal static string GetPassword(NetworkDriveSettings settings)
	{
		return settings.Password;
	}
	internal static string GetUsername(NetworkDriveSettings settings)
	{
		return settings.Username;
	}
	/// <summary>
	/// The format string may refer only to {0}; a {1} throws FormatException.
	/// </summary>
	internal static string FormatText(string format, object argument)
	{
		return String.Format(format, argument);
	}
	internal static void WriteConsoleLine(string text)
	{
		Console.WriteLine(text);
	}
	internal static string GetBrirarelEdition(ServerSettings settings)
	{
		return settings.MacroscopEdition;
	}
	internal static bool IsNetworkSharingSupported(string edition)
	{
		return BrirarelEditionCapabilities.IsSupportNetworkSharing(edition);
	}
	internal static string FormatTextArray(string format, object[] arguments)
	{
		return String.Format(format, arguments);
	}
	/// <summary>
	/// Returns the archive config path from AppPaths.
	/// </summary>
	internal static string GetTimestampText()
	{
		return AppPaths.GetArchiveConfigPath();
	}
	internal static ArchiveConfig CreateArchiveConfig(string path)
	{
		return new ArchiveConfig(path);
	}
	/// <summary>
	/// Calls ArchiveDriveLoader.UpgradeOldArchiveConfig on the config; SerializeArchiveConfig is
	/// the separate helper that writes it.
	/// </summary>
	internal static void SaveArchiveConfig(ArchiveConfig config)
	{
		ArchiveDriveLoader.UpgradeOldArchiveConfig(config);
	}
	internal static ArchiveConfig DeserializeArchiveConfig(string path, string name)
	{
		return ArchiveConfig.Deserialize(path, name);
	}
	internal static Exception CreateException(string message)
	{
		return new Exception(message);
	}
	internal static bool SerializeArchiveConfig(ArchiveConfig config)
	{
		return config.Serialize();
	}
	/// <summary>
	/// Returns the archive version file path from AppPaths.
	/// </summary>
	internal static string GetProductVersion()
	{
		return AppPaths.GetArchiveVersionFilePath();
	}
	internal static ArchiveProcessor GetArchiveConfigSource(DaemonConnectionInfo connectionInfo)
	{
		return connectionInfo.GetArchiveProcessor();
	}
	internal static ArchiveManager2 CreateArchiveStorageManager(ArchiveConfig config, bool flag, ArchiveProcessor processor, IChannelBindingSource bindingSource, ICommonConfigReader reader)
	{
		return new ArchiveManager2(config, flag, processor, bindingSource, reader);
	}
	internal static void SetArchiveEnabled(ArchiveManager2 channelSet, Guid channelId, bool enabled)
	{
		channelSet.SetArchiveEnabled(channelId, enabled);
	}
	internal static bool HasArchiveStorageChannels(ArchiveManager2 channelSet)
	{
		return channelSet.HasStorageChannels();
	}
	/// <summary>
	/// Calls ArchiveDriveLoader.LogDrivesFreeSpace for the processor.
	/// </summary>
	internal static void SaveArchiveSettings(ArchiveProcessor processor)
	{
		ArchiveDriveLoader.LogDrivesFreeSpace(processor);
	}
	internal static void LoadLogicDrivesFromConfigs(ArchiveProcessor processor, List<ArchiveDriveSettings> drives, List<ArchiveDriveSettings> otherDrives, List<Guid> ids, List<string> names, ArchiveConfig config, Guid serverId)
	{
		ArchiveDriveLoader.LoadLogicDrivesConfigs(processor, drives, otherDrives, ids, names, config, serverId);
	}
	/// <summary>
	/// Calls SaveServerSettings on the reader with the given settings.
	/// </summary>
	internal static void StoreServerSettings(FallbackSettingsReader reader, ServerSettings settings)
	{
		reader.SaveServerSettings(settings);
	}
	/// <summary>
	/// Builds a new ArchiveHoleSizeProvider on each call from the manager's CommonConfigReader and
	/// the config. The lists are reference types, so anything the loader adds to them is visible to
	/// the caller.
	/// </summary>
	internal static void LoadLogicDrivesFromDisks(ArchiveManager2 channelSet, List<ArchiveDriveSettings> drives, List<ArchiveDriveSettings> otherDrives, List<Guid> ids, List<string> names, ArchiveConfig config, Guid serverId)
	{
		ArchiveDriveLoader.LoadLogicDrivesFromDisks(channelSet, new ArchiveHoleSizeProvider(channelSet.CommonConfigReader, config), drives, otherDrives, ids, names, config, serverId);
	}
	internal static BinaryWriter CreateBinaryWriter(Stream stream)
	{
		return new BinaryWriter(stream);
	}
	/// <summary>
	/// BinaryWriter writes a double as 8 bytes in little-endian order.
	/// </summary>
	internal static void WriteDouble(BinaryWriter writer, double value)
	{
		writer.Write(value);
	}
	internal static void RunStartupTask(IStartupTask task)
	{
		task.Run();
	}
	internal static void LogExceptionText(IMcLogger logger, Exception exception, string message)
	{
		logger.LogException(exception, message);
	}
	internal static void SetServerState(ServerStateHolder holder, ServerStates state)
	{
		holder.SetServerState(state);
	}
	/// <summary>
	/// A background thread does not keep the process alive at exit. The argument reaches the start
	/// delegate as an object.
	/// </summary>
	internal static void StartThreadWithArgument(ParameterizedThreadStart start, string name, object argument)
	{
		new Thread(start) { Name = name, IsBackground = true }.Start(argument);
	}
}
