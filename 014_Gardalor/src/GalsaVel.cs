/*
 * Starts or restarts the server host and wires up its background license and statistics work.
 * StartServer loads and checks the license, reads settings and channel configuration, drops
 * channels the license does not cover, then initializes the archive and channels and starts
 * multicast and event processing. It also schedules several periodic timers and tasks, most with
 * randomized periods. Much of the work depends on isFirstStart, which is cleared only after every
 * step has run, so a start that throws repeats the first-start steps the next time. Channel
 * configuration is read and changed under configLock or channelsLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;

public partial class ServerHost
	: IIntArrayPair, IChannelHost, IServerLifecycle, IConfigHost
{
	/// <summary>
	/// Only serverStateHolder state, the start counter retryCount2 and license checks can stop the
	/// start early; after that, failures are either logged and passed over or thrown to the caller.
	/// </summary>
	private void StartServer()
	{
		// Hardware status is reset only on the first start; restarts keep the existing status
		// buffer.
		if (this.isFirstStart)
		{
			WriteConsoleLine(Module.aa<string>(645780294u));
			WriteToLog(this, Module.ac<string>(4245508126u));
			ResetStatusBuffer(GetDriveHardwareReader(this.daemonConnection));
		}
		// Both flags depend only on whether a marker file exists in the application folder, and
		// they are read again on every start. IsAcceleratedMode later shortens every randomized
		// timer period.
		LogSettings.IsTraceEnabled = FileExists(CombinePath(GetAppPath(), Module.aa<string>(2832708840u)));
		LogSettings.IsAcceleratedMode = FileExists(CombinePath(GetAppPath(), Module.ac<string>(2738165931u)));
		// A server already in Failed is not restarted. LoadLicense runs before
		// CheckLicenseAllowsStart, and neither runs once the state is Failed.
		if (GetServerState(this.serverStateHolder) == ServerStates.Failed || !this.LoadLicense() || !this.CheckLicenseAllowsStart())
		{
			SetServerState(this.serverStateHolder, ServerStates.Failed);
			return;
		}
		// Settings from the fallback reader are used only when the single-server reader returns
		// null.
		this._serverSettings = GetServerSettings(this._singleServerConfigReader);
		if (this._serverSettings == null)
		{
			this._serverSettings = GenerateServerSettings(this.fallbackSettingsReader);
		}
		WriteConsoleLine(Module.aa<string>(3039417339u));
		WriteToLog(this, Module.z<string>(1290903709u));
		if (this.isFirstStart)
		{
			this.ShareNetworkDrives();
		}
		else
		{
			WriteToLog(this, Module.ab<string>(2267164621u));
		}
		this.UpdateRevisionFile();
		// More than 10 recorded starts lock the server before any channel or timer work begins,
		// and the method returns without setting Failed.
		if (this.retryCount2 > 10)
		{
			SetServerState(this.serverStateHolder, ServerStates.Locked);
			WriteConsoleLine(Module.ab<string>(1041067254u));
			WriteToLog(this, Module.y<string>(2904842298u));
			return;
		}
		ScheduledTaskFactory scheduler = GetCurrentStatus(this.daemonConnection);
		// Five minutes after the start the start-counter file is deleted and the task released
		// (OnConfigSnapshotExpired), so only starts that fail within 5 minutes count towards the lock.
		this.refreshTask = scheduler.AddTask(new TimeSpan(0, 5, 0), SDKCommon.DefaultPluginDispatcherPriority, delegate(object sender, EventArgs e)
		{
			this.OnConfigSnapshotExpired(sender, e);
		}, this.ownerContext);
		// The task starts at once, so the five-minute window counts from this point of the start.
		this.refreshTask.Start();
		this.hasLicenseFile = File.Exists(Path.Combine(AppPathProvider.GetDataPath(), Module.y<string>(1372049785u)));
		this.hasSecondaryLicenseFile = File.Exists(Path.Combine(AppPathProvider.GetDataPath(), Module.aa<string>(3069378228u)));
		// Frame statistics are collected once per second when shrinking statistics are enabled or
		// the license file exists. The two FlowPerSecondStatistics objects are created with 5000
		// and 30000 as their first argument, matching the field names for 5 and 30 seconds.
		if (ErrorLogger.IsShrinkingStatisticsEnabled() || this.hasLicenseFile)
		{
			ServerHost.FrameStatistics frameStatistics = new ServerHost.FrameStatistics();
			frameStatistics.owner = this;
			ErrorLogger.WriteInfo(Module.ac<string>(1084095530u), Module.y<string>(2931748393u));
			frameStatistics.logger = ErrorLogger.GetLogger(Module.aa<string>(3640574818u));
			frameStatistics.lastFrameCount = 0;
			frameStatistics.lastEventCount = 0;
			frameStatistics.lastCounter = 0;
			frameStatistics.lastShrinkedCount = 0;
			frameStatistics.lastDroppedCount = 0;
			frameStatistics.shrinkedSizeCounter = new FrameSpeedStatistics();
			frameStatistics.avgShrinkedFramesSpeedIn5Sec = new FlowPerSecondStatistics(5000, 100000);
			frameStatistics.avgShrinkedFramesSpeedIn30Sec = new FlowPerSecondStatistics(30000, 100000);
			this.frameStatsTask = scheduler.AddTask(new TimeSpan(0, 0, 1), SDKCommon.DefaultPluginDispatcherPriority, new EventHandler(frameStatistics.OnTimerElapsed), this.ownerContext);
		}
		if (!this._generalConfigParamsReader.ConfigExists)
		{
			// A missing general configuration aborts the start with an exception. By now the
			// refresh task is already running and isFirstStart is still set.
			throw new GardalorException(Module.y<string>(442356159u));
		}
		Console.WriteLine(Module.z<string>(1329376978u));
		ErrorLogWriter.WriteInfo(this, Module.y<string>(3532282574u));
		this.serverStateHolder.LoadState();
		Console.WriteLine(Module.z<string>(12967682u));
		ErrorLogWriter.WriteInfo(this, string.Format(Module.aa<string>(1575645878u), this.serverStateHolder.GetServerState()));
		// The replication role is read from the common config for this ChannelId on every start,
		// before any channel work, because the archive and channel steps below depend on it.
		this.IsReplicationServer = this._commonConfigController.GetCommonConfig().IsReplicationServer(this.ChannelId);
		ErrorLogger.GetLogger(Module.z<string>(828184798u)).LogInfo(string.Format(Module.ac<string>(252495154u), this.IsReplicationServer));
		Monitor.Enter(this.configLock);
		try
		{
			// The channel definitions are read under configLock. DisableExcessChannels then edits
			// the common config under a different lock, channelsLock.
			this._myChannelsDefs = this._commonConfigController.GetCommonConfig().GetServerChannels(this.ChannelId);
		}
		finally
		{
			Monitor.Exit(this.configLock);
		}
		this._myReplicationChannelsDefs = this._commonConfigController.GetCommonConfig().GetReplicationChannels(this.ChannelId);
		List<SecChannel> myReservedChannels = this._commonConfigController.GetCommonConfig().GetServerReservedChannels(this.ChannelId);
		this.reservedChannelsManager.FillMyReservedChannels(myReservedChannels);
		this.DisableExcessChannels();
		this.UsedLicenses = LicenseCheckHelper.GetUsedLicParams(this._commonConfigController.GetCommonConfig(), this.ChannelId);
		ErrorLogWriter.WriteInfo(this, Module.ac<string>(1459413957u) + LicenseCheckHelper.GetLicLogStr(this.UsedLicenses));
		Console.WriteLine(Module.y<string>(2575682853u));
		ErrorLogWriter.WriteInfo(this, Module.aa<string>(384323791u));
		Monitor.Enter(this.configLock);
		try
		{
			// This sums the count of own channel definitions, the count of reserved channel
			// definitions and the existing noiseSamples entry, and stores the total in
			// noiseSamplesSecondary at the MaxCameras index.
			this.noiseSamplesSecondary[this.LicenseParameters.MaxCameras] = this._myChannelsDefs.Count + this.reservedChannelsManager.MyAllReservedChannelsDefs.Count<SecChannel>() + this.noiseSamples[this.LicenseParameters.MaxCameras];
		}
		finally
		{
			Monitor.Exit(this.configLock);
		}
		// A first start initializes the archive. A restart only registers channels with the
		// already running archive.
		if (this.isFirstStart)
		{
			Console.WriteLine(Module.z<string>(3966354841u));
			ErrorLogWriter.WriteInfo(this, Module.z<string>(3966354841u));
			this.InitializeArchive();
		}
		else
		{
			this.RegisterChannels();
		}
		// As at the MaxCameras step, the server count from the common config is added to the
		// randomOffsetsA entry and stored in randomOffsetsB at the MaxServers index.
		randomOffsetsB[this.LicenseParameters.MaxServers] = this._commonConfigController.GetCommonConfig().ServersCount + randomOffsetsA[this.LicenseParameters.MaxServers];
		Console.WriteLine(Module.ac<string>(2582518187u));
		ErrorLogWriter.WriteInfo(this, Module.ab<string>(3500793415u));
		if (this.isFirstStart)
		{
			// An archive that is already past Uninitialized is shut down before Init, so Init
			// always starts from a stopped archive.
			if (this.archiveManager.GetSystemState() != ArchiveSystemState.Uninitialized)
			{
				Console.WriteLine(Module.y<string>(520509738u));
				ErrorLogWriter.WriteInfo(this, Module.ac<string>(2961530917u));
				this.archiveManager.Shutdown();
				Console.WriteLine(Module.z<string>(2733130965u));
				ErrorLogWriter.WriteInfo(this, Module.ab<string>(91712896u));
			}
			this.archiveManager.Init();
			Console.WriteLine(Module.ac<string>(261203879u));
			ErrorLogWriter.WriteInfo(this, Module.ab<string>(2451845563u));
		}
		Console.WriteLine(Module.z<string>(2724812423u));
		ErrorLogWriter.WriteInfo(this, Module.ac<string>(3350994117u));
		if (this.isFirstStart)
		{
			if (this.IsReplicationServer)
			{
				Monitor.Enter(this.replicationLock);
				try
				{
					// A stored replication config is adopted only if its ArchiveId matches the
					// archive just initialized. Any read or parse error is logged and the previous
					// value is kept.
					ArchiveReplicationConfig archiveReplicationConfig = ArchiveReplicationConfig.Deserialize(AppPaths.GetArchiveReplicationConfigFilePath());
					if (archiveReplicationConfig != null && archiveReplicationConfig.ArchiveId == this.archiveManager.CurrentConfig.ArchiveId)
					{
						this.archiveReplicationConfig = archiveReplicationConfig;
					}
				}
				catch (Exception ex)
				{
					ErrorLogger.LogError(ex, "");
				}
				Monitor.Exit(this.replicationLock);
			}
			Monitor.Enter(this.configLock);
			try
			{
				// On the first start channels are started. On later starts channel changes are
				// applied only once isInitialized is true, and otherwise nothing is done here.
				this.StartChannels();
			}
			finally
			{
				Monitor.Exit(this.configLock);
			}
		}
		else if (this.isInitialized)
		{
			Monitor.Enter(this.configLock);
			try
			{
				this.ApplyChannelChanges();
			}
			finally
			{
				Monitor.Exit(this.configLock);
			}
		}
		Console.WriteLine(Module.y<string>(858269274u));
		ErrorLogWriter.WriteInfo(this, Module.ab<string>(1254064278u));
		if (this.AnyChannelEnabled)
		{
			// A new listener is created on the first start or when an earlier creation failed and
			// left the field null. Otherwise the existing listener is restarted.
			if (this.isFirstStart || this.multicastListener == null)
			{
				ErrorLogWriter.WriteInfo(this, Module.ab<string>(1927371637u));
				try
				{
					LicenseSession session = GetLicenseSession(this.daemonConnection);
					// Each multicast port is registered only when it is greater than zero, so a
					// zero or negative port is skipped.
					if (this._commonConfigController.GetCommonConfig().MulticastPort > 0)
					{
						session.RegisterPort(this._commonConfigController.GetCommonConfig().MulticastPort, Module.ab<string>(1431213793u));
					}
					if (this._commonConfigController.GetCommonConfig().MulticastAltPort > 0)
					{
						session.RegisterPort(this._commonConfigController.GetCommonConfig().MulticastAltPort, Module.aa<string>(650954068u));
					}
					this.multicastListener = new MulticastServer(Module.aa<string>(493174476u), this.ServerSettings.MulticastInterfaceMacAddress, this._commonConfigController.GetCommonConfig().MulticastPort);
					((IMulticastStartable)this.multicastListener).Start();
				}
				catch (OutOfMemoryException)
				{
					// Out-of-memory is rethrown. Any other failure is logged and the start
					// continues without a multicast listener.
					throw;
				}
				catch (Exception ex2)
				{
					ErrorLogWriter.LogError(this, ex2, Module.z<string>(2116519027u));
				}
			}
			else
			{
				this.multicastListener.Restart();
			}
		}
		Console.WriteLine(Module.y<string>(2030117755u));
		ErrorLogWriter.WriteInfo(this, Module.ab<string>(3259758713u));
		foreach (RealTimeCameraChannel channel in this.RealTimeChannelRegistry.GetAllRealTimeCameraChannels())
			channel.StartEventsProcessing();
		Console.WriteLine(Module.aa<string>(1045403048u));
		ErrorLogWriter.WriteInfo(this, Module.ac<string>(2215697672u));
		this.StartLicenseMonitor();
		Random random = new Random();
		// random.Next(10) yields 0 to 9, giving a period of 10 to 19 minutes, that is 600000 to
		// 1140000 ms. Accelerated mode divides this by 100, giving 6000 to 11400 ms.
		int num = (10 + random.Next(10)) * 60 * 1000;
		if (LogSettings.IsAcceleratedMode)
		{
			num /= 100;
		}
		LicenseGuard.LicenseCheckTimer = new Timer(new TimerCallback(LicenseGuard.OnLicenseCheck), null, num, num);
		// Any earlier housekeeping task is stopped before a new one replaces it, so repeated
		// starts leave only one task to stop later.
		if (housekeepingTask != null)
		{
			housekeepingTask.Stop();
		}
		if (LogSettings.IsTraceEnabled)
		{
			ErrorLogWriter.WriteInfo(this, Module.ab<string>(1133546927u));
		}
		// The housekeeping period is fixed at 13 minutes 6 seconds and is not randomized.
		housekeepingTask = scheduler.AddTask(new TimeSpan(0, 13, 6), SDKCommon.DefaultPluginDispatcherPriority, new EventHandler(this.OnVerificationRequested), ServerHost.Instance.ownerContext);
		// The thread is a background thread, so it does not keep the process alive on exit.
		this.workerThread = new Thread(new ThreadStart(this.SaveSettingsOnExit))
		{
			IsBackground = true,
			Name = Module.ac<string>(107508693u)
		};
		this.workerThread.Start();
		Console.WriteLine(Module.ab<string>(3748802736u));
		ErrorLogWriter.WriteInfo(this, Module.ac<string>(3874993308u));
		// The heartbeat period is 60 to 69 minutes. Accelerated mode divides it by 100; for
		// example 60 minutes becomes 36000 ms.
		int num2 = (60 + random.Next(10)) * 60 * 1000;
		if (LogSettings.IsAcceleratedMode)
		{
			num2 /= 100;
		}
		// The expiry check period is 60 to 69 minutes multiplied by 24, that is 86400000 to
		// 99360000 ms, which still fits in an int. Accelerated mode divides by 10000, so 60
		// becomes 8640 ms.
		int num3 = (60 + random.Next(10)) * 60 * 1000 * 24;
		if (LogSettings.IsAcceleratedMode)
		{
			num3 /= 10000;
		}
		LicenseGuard.LicenseWatchTimer = new Timer(new TimerCallback(this.OnHeartbeat), null, num2, num2);
		LicenseGuard.LicenseExpiryTimer = new Timer(new TimerCallback(this.OnLicenseExpiryCheck), null, num3, num3);
		// A reserving license error is only reported here. The start goes on, and so does the log
		// line below.
		if (LicenseCheckHelper.ServerHasInterserverReservingLicenseError(this._commonConfigController.GetCommonConfig(), this.ChannelId, this.LicenseParameters.MaxReservedChannels))
		{
			ServerProblemReporter.Report(ServerProblems.ReservedChannelLicenseError);
		}
		if (this.reservedChannelsManager.IsReservingAvailable(this.LicenseParameters.MaxReservedChannels))
		{
			ErrorLogWriter.WriteInfo(this, Module.y<string>(1085537733u));
		}
		// The recheck period is 40 to 49 minutes, divided by 100 in accelerated mode.
		int num4 = (40 + random.Next(10)) * 60 * 1000;
		if (LogSettings.IsAcceleratedMode)
		{
			num4 /= 100;
		}
		LicenseGuard.LicenseRetryTimer = new Timer(new TimerCallback(LicenseGuard.OnLicenseRecheck), null, num4, num4);
		if (this.isFirstStart)
		{
			this.isFirstStart = false;
		}
	}

	private bool CheckLicenseAllowsStart()
	{
		// Returns false and reports AuthorizationError when the loaded license parameters are
		// judged incorrect. StartServer then sets the Failed state.
		if (IsLicenseParamsIncorrect(this.licenseChecker, this.LicenseParameters))
		{
			WriteConsoleLine(Module.aa<string>(3000619629u));
			WriteToLog(this, Module.ac<string>(1473347917u));
			ReportServerProblem(ServerProblems.AuthorizationError);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns the own channels that exceed the license and logs one combined message listing each
	/// channel's name, id and reason.
	/// </summary>
	private List<SecChannel> GetChannelsToDisable(LicParams licParams, Gardalor.Config.CommonConfig config)
	{
		List<SecChannel> list = new List<SecChannel>();
		Dictionary<Guid, string> disabledMyChannelsErrorMessagesExceptTmp = GetExcessChannels(licParams, config, this.ownServerId);
		// With no excess channels an empty list is returned and nothing is logged.
		if (disabledMyChannelsErrorMessagesExceptTmp.Count == 0)
		{
			return new List<SecChannel>();
		}
		string text = Module.y<string>(321002276u);
		foreach (Guid guid in disabledMyChannelsErrorMessagesExceptTmp.Keys)
		{
			// Each excess id is resolved against the channels config of the given config before
			// being added to the result.
			SecChannel channel = GetChannelById(GetChannelsConfig(config), guid);
			text = ConcatTwoParts(text, FormatFourValues(Module.aa<string>(922541768u), GetChannelName(channel), guid, disabledMyChannelsErrorMessagesExceptTmp[guid]));
			list.Add(channel);
		}
		WriteToLog(this, text);
		return list;
	}

	/// <summary>
	/// Removes every excess channel both from the channels config and from ChannelsBindings, so
	/// neither keeps a reference to it.
	/// </summary>
	private void DisableExcessChannels()
	{
		try
		{
			object lockObject = this.channelsLock;
			bool flag = false;
			try
			{
				// The flag is set only if the lock is actually taken, so the finally block
				// releases only a lock that is held.
				EnterMonitor(lockObject, ref flag);
				List<SecChannel> channels = this.GetChannelsToDisable(this.LicenseParameters, GetCommonConfig2(this._commonConfigController));
				if (channels.Count > 0)
				{
					foreach (SecChannel obj in channels)
					{
						RemoveSecChannel(GetChannelsConfig(GetCommonConfig2(this._commonConfigController)), GetChannelId(obj));
						GetCommonConfig2(this._commonConfigController).ChannelsBindings.Remove(GetChannelId(obj));
					}
				}
			}
			finally
			{
				if (flag)
				{
					ExitMonitor(lockObject);
				}
			}
		}
		catch (Exception ex)
		{
			// Failures are logged and not rethrown, so a start goes on with the configuration
			// unchanged from the point of failure.
			LogException(ex, Module.y<string>(128938012u));
		}
	}

	/// <summary>
	/// Returns true only when the MD5 of the file matches the stored string exactly.
	/// </summary>
	private static bool CheckSystemFlag()
	{
		string text = ComputeFileMd5(CombinePath(GetAppPath(), Module.y<string>(1250695902u)));
		return AreStringsEqual(Module.ab<string>(70371433u), text);
	}

	/// <summary>
	/// Creates the stream server only when RTSP is enabled and none exists yet, so restarts reuse
	/// the first instance.
	/// </summary>
	private void StartLicenseMonitor()
	{
		if (!IsRtspEnabled(GetRtspSettings(this.ServerSettings)))
		{
			return;
		}
		if (this.licenseMonitor != null)
		{
			return;
		}
		int portForWritingClients = GetRtspPort(GetRtspSettings(this.ServerSettings));
		// The secure-connection flag passed to the stream server is taken from the MJPEG setting,
		// and it appears with the port in the log message.
		bool useSecureConnectionForWritingClients = IsMjpegEnabled(GetRtspSettings(this.ServerSettings));
		string text = FormatText(Module.z<string>(212612690u), useSecureConnectionForWritingClients, portForWritingClients);
		WriteConsoleLine(text);
		WriteToLog(this, text);
		ValidateLicenseSession(GetLicenseSession(this.daemonConnection), portForWritingClients, Module.z<string>(3520273014u));
		this.licenseMonitor = CreateStreamServer(this.licenseEventSink, this.channelBindingSource, this._authorizator, this._channelsConfigReader, useSecureConnectionForWritingClients, portForWritingClients, 30000);
		StartStreamServer(this.licenseMonitor);
	}

	public void OnHeartbeat(object state)
	{
		// Does nothing unless LicenseGuard has flagged a violation.
		if (LicenseGuard.LicenseViolated)
		{
			if (LogSettings.IsTraceEnabled)
			{
				WriteToLog(this, Module.ac<string>(37628080u));
			}
			this.RunDelayedStepFive();
		}
	}

	public void OnLicenseExpiryCheck(object state)
	{
		// Skips the check when no license parameters are loaded, or when the license has no time
		// limit.
		if (this.LicenseParameters == null)
		{
			return;
		}
		if (GetTimeLimit(this.LicenseParameters).HasValue)
		{
			// An expired limit is reported on each timer tick for as long as it stays past
			// DateTime.Now, so the console, log and problem report repeat.
			if (GetTimeLimit(this.LicenseParameters).Value < DateTime.Now)
			{
				WriteConsoleLine(FormatText(Module.ac<string>(2825253181u), GetTimeLimitText(this.LicenseParameters)));
				WriteToLog(this, FormatText(Module.aa<string>(753769305u), GetTimeLimitText(this.LicenseParameters)));
				ReportServerProblem(ServerProblems.GuardantError);
				SetChannelStatus(this.serverProblemLog, 12, FormatText(Module.ab<string>(3323504698u), GetTimeLimitText(this.LicenseParameters)));
			}
		}
	}

	private List<int> ReadFrameIndexes()
	{
		// With a valid license, values are read at indexes 0, 1, 2 and so on until the read clears
		// the flag. The value from that final read is not added. Without a valid license, the
		// values come from EnumerateNumbers.
		List<int> list = new List<int>();
		if (HasValidLicense())
		{
			bool flag = true;
			int num = 0;
			while (flag)
			{
				int item = ReadGuardantData(this.guardantHandle, num++, ref flag);
				if (flag)
				{
					list.Add(item);
				}
			}
		}
		else
		{
			list = new List<int>(EnumerateNumbers());
		}
		return list;
	}
}
