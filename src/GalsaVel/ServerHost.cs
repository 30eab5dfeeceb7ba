/*
 * Brings the server host up, or refreshes a host that is already running. It first resets stop
 * state, seeds two 1000-entry arrays and rebuilds the frame subscription and statistics updater,
 * disposing any left from an earlier call. If no frame server has started yet, it loads or
 * generates settings, maps ports, and starts a FrameServer on configuredPort and the fixed port
 * 18080. After a successful start it sends the UPnP and gateway notices, starts the worker thread
 * and reports on each channel provider. Every path except a failed frame server start ends by
 * raising the change event and monitoring the process.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding.Statistics;
using Common;
using ServersProblemsLib;
using UPnP;

namespace GalsaVel
{
    public partial class ServerHost : IChannelControl, IApplicationHost, IArchiveOwner, IChannelEvents, IChannelComponent
    {
        public void StartServer() {
            // Clearing the stop flag and the registry tracker first keeps state left by an earlier
            // stop out of this start.
            isStopRequested = false;
            channelRegistry2.ResetTracker();

            isInitializedOnce = true;
            startTime = System.DateTime.UtcNow;

            // Each entry is rand.Next(10000) - 5000, so it lies in -5000..4999; a draw of 7312
            // stores 2312.
            driveFreeSpaceHistory = new int[1000];
            cameraUsageCounts = new int[1000];

            var rand = new Random(DateTime.Now.GetHashCode());
            for (int i = 0; i < 1000; i++)
            {
                driveFreeSpaceHistory[i] = rand.Next(10000) - 5000;
                cameraUsageCounts[i] = rand.Next(10000) - 5000;
            }

            InitializeServer();

            // The subscription from an earlier call is disposed before the field is overwritten.
            if (frameSubscription != null) {
                frameSubscription.Dispose();
            }

            var channelsConfigReader = new RawFramesProviderFinder(_channelsConfigReader);

            frameSubscription = new ChannelEntry2(frameSource,
                channelsConfigReader);

            if (streamStatisticsUpdater != null) {
                streamStatisticsUpdater.Dispose();
            }
            // The lambda reads _cmnConf each time it runs, so the updater sees later reassignments
            // of that field rather than its value now.
            streamStatisticsUpdater = new StreamStatisticsUpdater(ChannelId, () => _cmnConf);

            // A failure here is only logged, and startup goes on with serverProblems unchanged.
            try {
                serverProblems = GetServerProblems();
            }
            catch (Exception x) {
                LogException(x, "");
            }

            // This block runs on the first start, or after a failed frame server start has cleared
            // isStarted; otherwise only a message is shown before the common tail.
            if (!isStarted) {
                int port = 18080;
                // Settings are read through the config reader, and when that yields null they are
                // generated through the config writer.
                if (ServerSettings == null) {
                    serverSettings = ReadServerSettings(_singleServerConfigReader);
                    if (serverSettings == null) {
                        serverSettings = GenerateServerSettings(_singleServerConfigWriter); 
                    }
                }
                // Port mapping runs when settings are still missing or enable it; configuredPort
                // is mapped only when positive.
                if (ServerSettings == null || GetPortOpeningEnabled(ServerSettings) == true) {
                    var drs = GetPortMappingService(_pxKIdVZfJW0g320aInUsswG7YPl);
                    if (configuredPort > 0) {
                        IsPortMapped(drs, configuredPort, "-servGW1");
                    }
                    if (port > 0) {
                        IsPortMapped(drs, port, "52103");
                    }
                }
                var gatewayController = new FrameServer(configuredPort, port, "127.0.0.1", _authorizator);

                ApplyConfigSnapshot(gatewayController, GetConfigSnapshot(channelOptions));

                frameServer = gatewayController;

                isStarted = true;

                // The state becomes Starting1 only when it is not already an error, stopping or
                // stopped state, so an earlier stop request is not overwritten.
                if (ServerState != ServerStates.StartingError && ServerState != ServerStates.Stopping
                    && ServerState != ServerStates.Stopped) {
                    ServerState = ServerStates.Starting1;
                }

                // After a failed frame server start isStarted is cleared so a later call tries
                // again; this path returns before the process monitor runs.
                if (!frameServer.Start()) {
                    isStarted = false;
                    FireCriticalProblem("Ошибка запуска сервера с веб-интерфейсом");
                    SendServerCommand(alarmReporter, 1,
                        "Не удалось установить соединение с сервером лицензий.");
                    return;
                }
                else {
                    
                    // With configuredPort 8080 the text is "8080:18080", which is shown and
                    // mailed.
                    var webPort = string.Format("{0}:{1}", configuredPort, port);

                    DisplayMessage(webPort);
                    SendMail(this, webPort);

                    // The UPnP branch needs both edition support and the file to be absent; if
                    // either fails, or settings turn UPnP off, the unprotected-server notice is
                    // sent instead.
                    if (IsUpnpSupported(GetCurrentServerEdition()) && !FileExists(AppPaths2._EBVzsTGwCVlNRxScYLuaHaamI1z)) {
                        if (ServerSettings == null || GetUseUpnp(ServerSettings) == true) {
                            string state = "";
                            // Any state other than the three checked here leaves the text empty.
                            if (ServerState == ServerStates.Stopped) {
                                state = ServersProblemsResources.uWeeQPjDajNHu4CSoPZ0MDJvR83Z;
                            }
                            else if (ServerState == ServerStates.Stopping) {
                                state = ServersProblemsResources.JYFfcai8i4pi1KBCVGiru5whK6An;
                            }
                            else if (ServerState == ServerStates.Starting1) {
                                state = ChannelFactoryResources.sendMailServerState5;
                            }
                            _q1mnTy5KqA76L6Qz0eAimaYGsKG(configuredPort, state);
                            DisplayMessage("");
                            SendMail(this, "");
                        }
                        else {
                            DisplayMessage(OtherResources.NotSentMailNotificationServerIsUnprotected);
                            SendMail(this, OtherResources.NotSentMailNotificationServerIsUnprotected);
                        }
                    }
                    else {
                        DisplayMessage(OtherResources.NotSentMailNotificationServerIsUnprotected);
                        SendMail(this, OtherResources.NotSentMailNotificationServerIsUnprotected);
                    }
                    
                    // Errors from opening the push session or unregistering channels are logged
                    // and shown, and the finished notice is still sent.
                    if (IsGatewayEnabled) {
                        try {
                            channelRegistry = CreateClientSession(GetPushServerAddress(ServerSettings), GetPushServerLogin(ServerSettings), GetPushServerPassword(ServerSettings));

                            if (Config != null) {
                                // Only channels whose UPnP parameters exist and are enabled are
                                // unregistered from the new session.
                                foreach (var channel in GetSecChannels(Config.Channels).Where(x => x.UpnpParameters != null && x.UpnpParameters.Enabled)) {
                                    UnregisterSession(channelRegistry, channel.Id);
                                }
                            }
                        }
                        catch (Exception x) {
                            LogException(x, ChannelFactoryResources.InitializeUPnPDevices);
                            DisplayMessage(ServersProblemsResources.MsUUGhyNuHz0MAs0wpDYTwgNXrk);
                        }
                        DisplayMessage(ChannelFactoryResources.InitializeUPnPDevicesFinished);
                        SendMail(this, ChannelFactoryResources.InitializeUPnPDevicesFinished);
                    }
                    StartWorkerThread();

                    if (!IsGatewayForbidden(GetGatewaySettings(serverSettings))) {
                        RunMaintenanceTask(GetGatewayController());
                    }

                    // Each provider's report is wrapped separately, so one failure raises a
                    // critical problem for that provider while the rest are still reported.
                    foreach (var archive in channelProviders) {
                        try {
                            StartServiceReport(archive);
                            WriteConsoleLine("", GetServiceReportText(archive));
                            SendMail(this, NoticeMessages._2Dj2sFpGQDEPPawXIKXbzlFUrsn(GetServiceReportText(archive)));
                        }
                        catch {
                            FireCriticalProblem(NoticeMessages._1P1JN3KsR1Ax01I2rvaI82YvsJA(GetServiceReportText(archive)));
                            WriteConsoleLine("", GetServiceReportText(archive));
                            SendMail(this, NoticeMessages._0ALtBwftgtxvqaOFudgCYxVCHRP(GetServiceReportText(archive)));
                        }
                    }
                }
            }
            else {
                DisplayMessage(ServersProblemsResources.MsUUGhyNuHz0MAs0wpDYTwgNXrk);
            }

            // Exceptions from change handlers are only logged, so process monitoring still starts.
            try {
                RaiseChanged();
            }
            catch (Exception x) {
                LogException(x, "");
            }

            // Both the first start and a repeated call reach this line; only a failed frame server
            // start returns earlier.
            MonitorProcess(CreateProcessInfo());
        }
    }
}
