/*
 * Keeps per-server monitoring state: for each server URL the monitoring settings, the latest
 * common configuration and the workers, and for each channel a tester and a channel info record.
 * StartServer fetches a server's configuration, opens an info channel for it and calls
 * ReInitialize with no old config. UpdateConfig fetches a fresh configuration and calls
 * ReInitialize with the previous one. ReInitialize diffs the two configs with
 * CompareConfigsForServer, stops testers for removed or changed channels while keeping their
 * timing values, then starts testers for added or changed channels and replaces the server's
 * CheckChannelsWorker. Release stops the workers and testers.
 */
using System;
using System.Timers;
using Gardalor.Monitoring;
using Gardalor;
using Gardalor.ClientServer;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Gardalor.Config;

namespace Gardalor.MonitoringServer
{
    using System.Net.Mail;
    using System.IO;
    using Config = Gardalor.Config;

    #region MonitoringServer
    internal static partial class AgentMain
    {     
        #region Fields_and_Proporties
        /// <summary>
        /// Keyed by server URL. StartServer, UpdateConfig and ReInitialize read it with the
        /// indexer, so a URL with no entry throws KeyNotFoundException, which their handlers catch.
        /// </summary>
        public static Dictionary<string, MonitoringServerSettings> ServersMonitoringSettings = new Dictionary<string, MonitoringServerSettings>();
        /// <summary>
        /// Latest fetched configuration per server URL. A null value marks a fetch that returned
        /// nothing, a failed reinitialization or an unknown server id. UpdateConfig passes it on as
        /// the old config, so a null entry makes every channel count as added.
        /// </summary>
        public static Dictionary<string, Config.CommonConfig> CmnConfigs = new Dictionary<string, Config.CommonConfig>();

        private static Dictionary<string, ServerInfoWorker> ServerInfoWorkers = new Dictionary<string, ServerInfoWorker>();
        private static List<HeartbeatWorker> HeartbeatWorkers = new List<HeartbeatWorker>();

        /// <summary>
        /// At most one checker per server URL. ReInitialize stops and removes it, then creates a
        /// new one bound to the new config.
        /// </summary>
        private static Dictionary<string, CheckChannelsWorker> CheckChannelWorkers = new Dictionary<string, CheckChannelsWorker>();

        /// <summary>
        /// Guards channelInfoTesters; it is public so code outside this class can take the same
        /// lock.
        /// </summary>
        public static object ChannelInfoTesterLockObject = new object();
        /// <summary>
        /// One tester per channel id. Dictionary.Add throws if a tester for that id is already
        /// present.
        /// </summary>
        private static Dictionary<Guid, InfoChannelTester> channelInfoTesters = new Dictionary<Guid, InfoChannelTester>();
        /// <summary>
        /// Guards ServerStates, which is read here only inside this lock.
        /// </summary>
        public static object ServerStatesLockObj = new object();
        public static Dictionary<string, Monitoring.VideoServerState> ServerStates = new Dictionary<string, Monitoring.VideoServerState>();

        private static Dictionary<Guid, Monitoring.ChannelInfo> channelStates = new Dictionary<Guid, Monitoring.ChannelInfo>();

        //Глобальные настройки
        private static bool isDecoding = true;

        //Local
        private static int localTestingInterval = 1;
        private static int globalTestingInterval = 5;

        //Options
        private static bool snmpTrap = true;
        private static int snmpInterval = 30;
        private static bool mailSending = false;
        private static int smtpInterval = 30;
        private static string mailBody = string.Empty;
        private static bool smsSending = false;
        private static Monitoring.MonitoringSmsSettings smsSettings = null;
        #endregion
        
        #region PublicMethods
        #region ChannelResolver
        /// <summary>
        /// Walks the cached configs in dictionary order, skipping null ones, and returns the first
        /// server that its config reports for the channel. If none is found it throws
        /// GardalorException instead of returning null.
        /// </summary>
        static Config.SecServer MyServerForChannelResolver(Guid channelId)
        {
            foreach (var cmnConf in CmnConfigs.Values)
            {
                if (cmnConf != null)
                {
                    var server = cmnConf.GetServerByChannel(channelId);
                    if (server != null)
                    {
                        return server;
                    }
                }
            }

            throw new GardalorException("Не удалось найти сервер, на котором обрабатывается канал: " + channelId.ToString());
        }
        #endregion

        #region StartingServices
        /// <summary>
        /// Serializes the given monitoring config to XML and writes it to SettingsFileName in the
        /// executable's directory, then calls SceneConfigChanged(0). A failure to serialize or save
        /// is reported through ProcessException and is not rethrown, and SceneConfigChanged is then
        /// skipped.
        /// </summary>
        public static void SetNewCommonConfig(MonitoringCommonConfig newMonitoringConfig)
        {
            try
            {
                string channelConfigFilePath = Path.Combine(Paths.GetExecutableDir(), SettingsFileName);

                // The document is built in memory first, so the file is written in one call and
                // only with a complete document.
                using (var memoryStream = new MemoryStream())
                {
                    XmlSerializer serializer = new XmlSerializer(newMonitoringConfig.GetType());
                    serializer.Serialize(memoryStream, newMonitoringConfig);

                    if (!FileOperations.SaveFileOnDisk(channelConfigFilePath, memoryStream.ToArray()))
                    {
                        throw new Exception("oisadisdi");
                    }
                }

                SceneConfigChanged(0);
            }
            catch (Exception ex)
            {
                ex.ProcessException("Ошибка при применении конфигурации");
            }
        }
        #endregion

        #region ConfigReInitializing
        /// <summary>
        /// Applies a config change for one server. CompareConfigsForServer gives the Removed, Added
        /// and Changed lists. Example: the old config has enabled channels A and B, and the new one
        /// has a changed B plus C. Then A and B are stopped, and C and B are started. B's new
        /// tester inherits the old tester's LastMDTime, LastRecTime and isRecording values.
        /// </summary>
        public static void ReInitialize(string serverUrl, Config.CommonConfig oldConfig, Config.CommonConfig newConfig)
        {
            try
            {
                var serverId = Guid.Empty;
                lock (ServerStatesLockObj)
                {
                    // The indexer throws if the URL has no state. The throw is caught below, which
                    // nulls the cached config.
                    var state = ServerStates[serverUrl];
                    // Without a known server id the channels can't be matched to this server. The
                    // cached config is cleared and the existing workers are left as they are.
                    if (state == null || state.ServerInformation == null || state.ServerInformation.ServerId == Guid.Empty) 
                    {
                        CmnConfigs[serverUrl] = null;
                        return;
                    }
                    serverId = state.ServerInformation.ServerId;
                }

                #region Comparison of configs
                ConfigComparisonResult result = CompareConfigsForServer(serverId, oldConfig, newConfig);
                #endregion
                // Union drops duplicates, so a channel that appears in both lists is stopped or
                // started only once.
                List<Config.SecChannel> ChnlsForSrvReNew = new List<Config.SecChannel>(result.Removed.Union(result.Changed));
                List<Config.SecChannel> ChnlsForSrvReInit = new List<Config.SecChannel>(result.Added.Union(result.Changed));
                #region Stopping
                // Channel id to the last values of the tester being stopped. They are read back
                // when a tester for the same id is created below.
                Dictionary<Guid, DateTime> dicLMD = new Dictionary<Guid,DateTime>();
                Dictionary<Guid, DateTime> dicLRD = new Dictionary<Guid,DateTime>();
                Dictionary<Guid, bool> dicIR = new Dictionary<Guid,bool>();
                lock (ChannelInfoTesterLockObject)
                {
                    foreach (Config.SecChannel cid in ChnlsForSrvReNew)
                    {
                        if (cid.IsDisabled == false)
                        {
                            if (channelInfoTesters.ContainsKey(cid.Id))
                            {
                                dicLMD.Add(cid.Id, channelInfoTesters[cid.Id].LastMDTime);
                                dicLRD.Add(cid.Id, channelInfoTesters[cid.Id].LastRecTime);
                                dicIR.Add(cid.Id, channelInfoTesters[cid.Id].isRecording);

                                channelInfoTesters[cid.Id].TestStop();
                                channelInfoTesters.Remove(cid.Id);
                            }
                            // The record is removed so that the start loop below, which skips
                            // channels that still have a record, builds a fresh one for a changed
                            // channel.
                            lock (ChannelStates)
                            {
                                if (ChannelStates.ContainsKey(cid.Id))
                                {
                                    ChannelStates.Remove(cid.Id);
                                }
                            }
                        }

                    }
                }
                // After this removal the check further down creates a new worker that uses
                // newConfig and this server's settings.
                if (CheckChannelWorkers.ContainsKey(serverUrl))
                {
                    CheckChannelWorkers[serverUrl].Stop();
                    CheckChannelWorkers.Remove(serverUrl);
                }
                #endregion
                #region Starting

                foreach (Config.SecChannel cid in ChnlsForSrvReInit)
                {
                    lock (ChannelStates)
                    {
                        // A channel that still has a record is already being watched, so it gets
                        // no second record or tester.
                        if (ChannelStates.Keys.Contains(cid.Id))
                        {
                            continue;
                        }

                        Monitoring.ChannelInfo incorrectChannel = new Monitoring.ChannelInfo(cid, serverId, serverUrl);

                        channelStates.Add(incorrectChannel.ChannelId, incorrectChannel);
                    }

                    // Each tester gets the whole new config plus the channel id.
                    InfoChannelTester channelInfoTester = new InfoChannelTester(newConfig, cid.Id);
                    #region TestingOnStart
                    lock (ChannelInfoTesterLockObject)
                    {
                        // Only channels stopped above have saved values. Newly added channels keep
                        // whatever the tester's constructor sets.
                        DateTime dt = DateTime.MinValue;
                        if (dicLMD.TryGetValue(cid.Id, out dt))
                        {
                            channelInfoTester.LastMDTime = dt;
                        }
                        if (dicLRD.TryGetValue(cid.Id, out dt))
                        {
                            channelInfoTester.LastRecTime = dt;
                        }
                        bool b = false;

                        if (dicIR.TryGetValue(cid.Id, out b))
                        {
                            channelInfoTester.isRecording = b;
                        }
                        // The tester is registered and started inside the lock, so other code
                        // holding this lock never sees a registered tester that hasn't been
                        // started.
                        channelInfoTesters.Add(cid.Id, channelInfoTester);
                        channelInfoTesters[cid.Id].TestStart();
                    }
                    #endregion
                }

                if (!CheckChannelWorkers.ContainsKey(serverUrl))
                {
                    CheckChannelsWorker checkChannelsWorker = new CheckChannelsWorker(newConfig, ServersMonitoringSettings[serverUrl], MonitoringServerBuilder.MonitoringBehaviour, MonitoringServerBuilder.FrameDecodingService);
                    checkChannelsWorker.Start();
                    CheckChannelWorkers.Add(serverUrl, checkChannelsWorker);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // On any failure the server's cached config is nulled and SceneConfigChanged(0) is
                // called.
                ex.ProcessException("Ошибка в функции инициализацииchCount=" + newConfig.ChannelsConfig.SecChannelsCount);
                CmnConfigs[serverUrl] = null;
                SceneConfigChanged(0);
            }
        }

        /// <summary>
        /// Compares only channels that are bound to serverId and not disabled in each config; a
        /// null config yields an empty list. Removed takes its objects from the old config, while
        /// Added and Changed take theirs from the new one. A channel present in both is Changed
        /// when SecChannel.Equals returns false for the old and new objects.
        /// </summary>
        private static ConfigComparisonResult CompareConfigsForServer(Guid serverId, Config.CommonConfig oldConfig, Config.CommonConfig newConfig)
        {
            ConfigComparisonResult result = new ConfigComparisonResult();
            List<Guid> chOldCfLs = oldConfig == null ? new List<Guid>() : new List<Guid>(
                oldConfig.ChannelsBindings.Keys.Where(
                chId => oldConfig.ChannelsBindings[chId].ServerId == serverId && !oldConfig.ChannelsConfig.GetChannel(chId).IsDisabled));
            List<Guid> chNewCfLs = newConfig == null ? new List<Guid>() : new List<Guid>(
                newConfig.ChannelsBindings.Keys.Where(
                chId => newConfig.ChannelsBindings[chId].ServerId == serverId && !newConfig.ChannelsConfig.GetChannel(chId).IsDisabled));

            if (chOldCfLs.Count > 0)
            {
                foreach (Guid chO in chOldCfLs)
                {
                    if (!chNewCfLs.Contains(chO))
                    {
                        result.Removed.Add(oldConfig.ChannelsConfig.GetChannel(chO));
                    }
                }
            }
            if (chNewCfLs.Count > 0)
            {
                List<Guid> forCheckChanged = new List<Guid>();
                foreach (Guid chN in chNewCfLs)
                {
                    if (!chOldCfLs.Contains(chN))
                    {
                        result.Added.Add(newConfig.ChannelsConfig.GetChannel(chN));
                    }
                    else
                    {
                        forCheckChanged.Add(chN);
                    }
                }
                foreach (Guid combCh in forCheckChanged)
                {
                    Config.SecChannel oldChCf = oldConfig.ChannelsConfig.GetChannel(combCh);
                    Config.SecChannel newChCf = newConfig.ChannelsConfig.GetChannel(combCh);

                    if (!oldChCf.Equals(newChCf))
                    {
                        result.Changed.Add(newChCf);
                    }
                }
            }
            return result;
        }
        #endregion

        #region SendDataEventProcessing
        /// <summary>
        /// Event handler that expects FireEventArgs; any other argument type fails on the null cast
        /// and is reported. It reads the old config before overwriting the cache, so ReInitialize
        /// gets both.
        /// </summary>
        private static void UpdateConfig(Object sender, EventArgs ev)
        {
            try
            {
                var serverUrl = (ev as FireEventArgs).ServerUrl;

                var newConfig = GetCommonConfig(ServersMonitoringSettings[serverUrl]);
                Config.CommonConfig oldConfig = null;

                // The indexer throws if StartServer never stored an entry for this URL.
                oldConfig = CmnConfigs[serverUrl];
                CmnConfigs[serverUrl] = newConfig;
                ReInitialize(serverUrl, oldConfig, newConfig);
            }
            catch (Exception ex)
            {
                ex.ProcessException("Ошибка при обновлении конфигурации");
            }
        }
        #endregion

        #region StartReasons
        /// <summary>
        /// Event handler that starts monitoring one server. The fetched config is cached even when
        /// null, and a null config stops here. A server id is then needed from ServerStates. The
        /// info channel is opened with the server's credentials and the client's DebugMonlog flag.
        /// ReInitialize then runs with no old config, so every enabled channel bound to the server
        /// is treated as added.
        /// </summary>
        private static void StartServer(Object sender, EventArgs ev)
        {
            try
            {
                var serverUrl = (ev as FireEventArgs).ServerUrl;
                MonitoringServerSettings ms = ServersMonitoringSettings[serverUrl];
                Config.CommonConfig config = null;
                config = GetCommonConfig(ms);

                CmnConfigs[serverUrl] = config;
                
                if (config == null)
                {
                    return;
                }

                Guid serverId = Guid.Empty;
                lock (ServerStatesLockObj)
                {
                    var state = ServerStates[serverUrl];
                    if (state == null || state.ServerInformation == null || state.ServerInformation.ServerId == Guid.Empty) 
                    {
                        CmnConfigs[serverUrl] = null;
                        return;
                    }
                    serverId = state.ServerInformation.ServerId;
                }

                bool DebugMonlog = MonitoringServerBuilder.ClientBehaviour.DebugMonlog();

                AuthInfo authInfo = AuthInfo.CreateFromStrings(ms.ServerLogin, ms.ServerPass);
                MonitoringServerBuilder.ClientServerService.EstablishInfoChannelForServer(serverId, config, authInfo, DebugMonlog);
                ReInitialize(serverUrl, null, config);
            }
            catch (Exception ex)
            {
                ex.ProcessException("Ошибка при обработке события запуска мониторинга сервера");
            }
        }
        #endregion

        /// <summary>Stops the watching: the servers' workers, the channels' testers and checkers, and the monitoring's run (its network server).</summary>
        public static void Release()
        {
            // Workers and testers are stopped but stay in their collections.
            foreach (var worker in ServerInfoWorkers.Values)
                worker.Stop();
            foreach (var worker in HeartbeatWorkers)
                worker.Stop();
            foreach (var worker in CheckChannelWorkers.Values)
                worker.Stop();
            lock (ChannelInfoTesterLockObject)
                foreach (var tester in channelInfoTesters.Values)
                    tester.TestStop();
            if (_run != null)
                _run.Stop();
        }

        public static void Log(string str)
        {
            logger.LogInfo(str);
        }
        
        /// <summary>
        /// Builds a ConfigProvider for the server URL, passing 60000 as its third argument. A
        /// ServerInfoRequest supplies the server id. The single-user config is then fetched, and
        /// that server's Ip and Port are overwritten with values ClientServerService derives from
        /// the URL, with 8080 passed as the default port.
        /// </summary>
        public static Config.CommonConfig GetCommonConfig(MonitoringServerSettings settings){
            AuthInfo authInfo = AuthInfo.CreateFromStrings(settings.ServerLogin, settings.ServerPass);
            var cp = new Gardalor.ConfigProviding.ConfigProvider(settings.ServerUrl, authInfo, 60000);
            var serverInfo = (ServerInfo)ServerExecutor.Execute(new ServerInfoRequest(settings.ServerUrl));
            Config.CommonConfig cmnCnf = cp.GetSingleUserConfig();
            var serverId = serverInfo.ServerId;
            Config.SecServer myServer = cmnCnf.GetServer(serverId);
            myServer.Ip = MonitoringServerBuilder.ClientServerService.GetIp(settings.ServerUrl);
            myServer.Port = MonitoringServerBuilder.ClientServerService.GetPort(settings.ServerUrl, 8080);
            return cmnCnf;
        }
        #endregion
    }
    #endregion
}
