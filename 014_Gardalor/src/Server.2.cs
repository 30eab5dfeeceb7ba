/*
 * Brings the server up in one ordered pass. It resets reservation tracking, fills two 1000-entry
 * noise tables, starts the core server, and replaces the event dispatcher and the stream
 * statistics updater. On the first call only, it loads settings, opens license and authenticated
 * sessions on the main and secondary ports, and starts UPnP, push-channel reading, the worker
 * thread and the handler stop loop. The isStarted flag gates that one-time block and also the
 * ONVIF server and external sync that run at the end.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class ServerHost : IIntArrayPair, IChannelHost, IServerLifecycle, IConfigHost {
	public void Start2() {
		this.reservedChannelsManager.ResetReservationTracker();
		ServerHost.hasStarted = true;
		this.startedAtUtc = DateTime.UtcNow;
		this.noiseSamples = new int[1000];
		this.noiseSamplesSecondary = new int[1000];
		// The seed comes from the current local time, so each start draws different noise.
		Random random = new Random(ToTimeStamp(DateTime.Now));
		for (int i = 0; i < 1000; i++) {
			// Next(10000) yields 0 to 9999, so after subtracting 5000 each sample lies in -5000 to
			// 4999; for example 0 becomes -5000 and 9999 becomes 4999.
			this.noiseSamples[i] = random.Next(10000) - 5000;
			this.noiseSamplesSecondary[i] = random.Next(10000) - 5000;
		}
		this.StartServer();
		// The previous dispatcher is disposed before a new one is opened, so a repeated start does
		// not leave the old one running; it is null on the first call.
		IDisposable disposable = this.eventDispatcher;
		if (disposable != null) {
			disposable.Dispose();
		}
		ChannelFramesProviderFinder ds = new ChannelFramesProviderFinder(this._channelsConfigReader);
		this.eventDispatcher = OpenStorageSession(this.networkMonitor, ds);
		if (!IsStreamStatisticDisabled(this.debugParams)) {
			// An existing updater is terminated before it is replaced; the lambda reads the common
			// config each time it is invoked rather than once here.
			StreamStatisticsUpdater streamStatisticsUpdater = this._streamStatisticsUpdater;
			if (streamStatisticsUpdater != null) {
				TerminateStatisticsUpdater(streamStatisticsUpdater);
			}
			this._streamStatisticsUpdater = CreateStatisticsUpdater(this.channelBindingSource, this.ChannelId, () => GetCommonConfig2(this._commonConfigController));
		} else {
			WriteConsoleLine(Module.y<string>(845947584u));
			WriteToLog(this, Module.z<string>(2857389180u));
		}
		try {
			// A failure while collecting problem reports is logged and start continues with
			// problemReports unchanged.
			this.problemReports = GetServerProblems();
		} catch (Exception ex) {
			LogException(ex, "");
		}
		if (!this.isStarted) {
			// The secondary port is fixed, so the later secondaryPort > 0 check always holds.
			int secondaryPort = 18080;
			if (this.ServerSettings == null) {
				// Settings fall back to generated ones, but ServerSettings may still be null, and
				// the next check treats null as port opening enabled.
				this._serverSettings = GetServerSettings(this._singleServerConfigReader);
				if (this._serverSettings == null) {
					this._serverSettings = GenerateServerSettings(this.fallbackSettingsReader);
				}
			}
			if (this.ServerSettings == null || GetPortOpeningEnabled(this.ServerSettings) == true) {
				LicenseSession licenseSession = GetLicenseSession(this.daemonConnection);
				if (this.port > 0) {
					ValidateLicenseSession(licenseSession, this.port, Module.aa<string>(3332990781u));
				}
				if (secondaryPort > 0) {
					ValidateLicenseSession(licenseSession, secondaryPort, Module.y<string>(899759774u));
				}
			}
			AuthSession authSession = CreateAuthenticatedSession(this.port, secondaryPort, Module.y<string>(2021517664u), this._authorizator);
			StoreAuthResult(authSession, GetAuthResult(this.licenseChecker));
			this.authSession = authSession;
			this.isStarted = true;
			// State moves to Started only if it is not already Stopping, Stopped or Failed, so a
			// stop or failure recorded meanwhile is not overwritten.
			if (GetServerState(this.serverStateHolder) != ServerStates.Stopping && GetServerState(this.serverStateHolder) != ServerStates.Stopped && GetServerState(this.serverStateHolder) != ServerStates.Failed) {
				SetServerState(this.serverStateHolder, ServerStates.Started);
			}
			// On this early return isStarted is already true, so later calls skip the one-time
			// block, and the port save, change notification, settings registration, ONVIF and sync
			// steps are all skipped now.
			if (!IsSessionOpen(this.authSession)) {
				LogDebugText(Module.z<string>(1511864987u));
				SetChannelStatus(this.serverProblemLog, 1, Module.ac<string>(547904124u));
				return;
			}
			string text = FormatText(Module.aa<string>(969314625u), this.port, secondaryPort);
			WriteConsoleLine(text);
			WriteToLog(this, text);
			// The worker argument stays empty in any state other than Failed, Stopped or Started,
			// for example Stopping.
			if (IsUpnpSupported(GetBrirarelEdition()) && !FileExists(AppPaths.NoUpnpMarkerFile) && (this.ServerSettings == null || GetUseUpnp(this.ServerSettings) == true)) {
				string arg = "";
				if (GetServerState(this.serverStateHolder) == ServerStates.Failed) {
					arg = Module.ac<string>(3487482666u);
				} else if (GetServerState(this.serverStateHolder) == ServerStates.Stopped) {
					arg = Module.y<string>(2843586910u);
				} else if (GetServerState(this.serverStateHolder) == ServerStates.Started) {
					arg = Module.ac<string>(4090071195u);
				}
				StartServiceWorker(this.port, arg);
				WriteConsoleLine(Module.y<string>(1702366123u));
				WriteToLog(this, Module.y<string>(1702366123u));
			} else {
				WriteConsoleLine(Module.ab<string>(2352252069u));
				WriteToLog(this, Module.ac<string>(481507001u));
			}
			if (this.HasSecChannelsEnabled) {
				try {
					this.serverThread = CreateChannelReader(this._channelsConfigReader, GetPushServerAddress(this.ServerSettings), GetPushServerLogin(this.ServerSettings), GetPushServerPassword(this.ServerSettings));
					if (GetCommonConfig2(this._commonConfigController) != null) {
						// Each configured secondary channel flagged for cloud push is detached
						// from the new reader; any exception here is logged and start goes on.
						foreach (SecChannel current in GetSecChannels(GetChannelsConfig(GetCommonConfig2(this._commonConfigController))).Where(
							(SecChannel x) => DelegateCache.IsPushToCloud(x)
						)) {
							DetachChannel(this.serverThread, GetChannelId(current));
						}
					}
				} catch (Exception ex) {
					LogException(ex, Module.ac<string>(331295305u));
					WriteConsoleLine(Module.z<string>(2236617971u));
				}
				WriteConsoleLine(Module.y<string>(826484687u));
				WriteToLog(this, Module.z<string>(920208675u));
			}
			this.StartWorkerThread();
			if (!AppPathProvider.IsStandalone && !IsGatewayForbidden(GetGatewaySettings(this._serverSettings))) {
				IsHandlerReady(this.GetServerCache());
			}
			using (IEnumerator<ConnectionHandler> enumerator = this.driveSmartItemSource.GetEnumerator()) {
				while (enumerator.MoveNext()) {
					ConnectionHandler handler = enumerator.Current;
					try {
						// Each handler is stopped on its own, so a failure on one is logged and
						// the loop continues with the rest.
						StopHandler(handler);
						WriteConsoleLine(Module.ab<string>(2798752368u), GetDescription(handler));
						WriteToLog(this, FormatText(Module.y<string>(2167212936u), GetDescription(handler)));
					} catch {
						LogDebugText(FormatText(Module.aa<string>(3730457485u), GetDescription(handler)));
						WriteConsoleLine(Module.ac<string>(4100521665u), GetDescription(handler));
						WriteToLog(this, FormatText(Module.z<string>(3865492507u), GetDescription(handler)));
					}
				}
			}
		} else {
			WriteConsoleLine(Module.y<string>(446077758u));
		}
		// This runs on every call that gets this far, whether or not the one-time block ran.
		this.SaveListenPort();
		try {
			this.RaiseChanged();
		} catch (Exception ex) {
			LogException(ex, "");
		}
		RegisterSettings(GetActiveSettings());
		// The ONVIF side, once, after the rest of the first start: no setting names its ports or its "onvif" account's
		// password, so it takes ONVIF's HTTP port 80 (HTTPS 443) and an empty password.
		if (this.isStarted && this.onvifServer == null) {
			this.onvifServer = new OnvifServer(new OnvifServerContext(80, 443, this.ChannelId, GetRtspSettings(this.ServerSettings), string.Empty,
				this._channelsConfigReader, this.RealTimeChannelRegistry), this.RealTimeChannelRegistry, this.rtChannelsWatcher);
			this.onvifServer.Start();
		}
		// Unlike the ONVIF server, which is created once, external sync starts again on every call
		// after the first start.
		if (this.isStarted)
			StartExternalSystemSync();
	}

	private void SaveListenPort() {
		try {
			// Writes the port as ASCII decimal digits to a file under the application path; any
			// error is logged rather than thrown.
			FileOps.WriteAllBytes(CombinePath(GetAppPath(), Module.z<string>(1570094781u)), GetAsciiEncoding().GetBytes(this.port.ToString()));
		} catch (Exception ex) {
			ErrorLogger.LogError(ex, Module.aa<string>(3414898301u));
		}
	}
}
