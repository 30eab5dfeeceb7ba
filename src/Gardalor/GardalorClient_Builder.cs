/*
 * Authenticates the client against a video server, keeps the resulting common configuration, and
 * builds per-channel real-time camera channels from it. Authenticate first tries a silent login
 * from command-line credentials and falls back to an interactive authentication service; either
 * way the configuration lands in _tmpConfig and is then promoted to _cmnConf. Login also runs
 * auto-update, downloads plan images, applies the local configuration file, syncs time with the
 * server and subscribes to configuration change events. Those handlers share a static flag so that
 * only one change is processed at a time. Camera channels are created lazily under a lock, cached
 * by channel id, and disposed in BeforeClientClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using Gardalor.ActiveDirectory;
using Gardalor.ArchiveInfoFiles;
using Gardalor.Archiving;
using Gardalor.AutoUpdateRoutines;
using Gardalor.ClientServer;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.FileSystem;
using Gardalor.GUI;
using Gardalor.GUI.Authentication;
using Gardalor.IpDevices;
using Gardalor.McRt.OnvifPtz;
using Gardalor.Proxying;
using Gardalor.RealTimeFrameProviding;
using Gardalor.UserHistory;

namespace Gardalor
{
    public class GardalorClient_Builder : IServerVideoInfoService, IUserDescriptionLocator, IGardalorClientBuilder
    {
        /// <summary>
        /// Raised by RaiseTranslationLicenceError when the language check made during login fails.
        /// </summary>
        public event Action TranslationLicenceError;

        /// <summary>
        /// Starts with the parsed command line; Authenticate overwrites its server, user and
        /// password fields with whatever credentials finally succeeded.
        /// </summary>
        public CommandLineArgs CommandLineArgsObj
        {
            get
            {
                return _commandLineArgsObj;
            }
        }

        /// <summary>
        /// Static, so it is shared by every builder instance; all access locks on the list itself;
        /// holds the ids registered through SubscribeSystemEvent.
        /// </summary>
        private readonly static List<Guid> SubscribersIdsForClientSystemEvents = new List<Guid>();
        private readonly VideoRenderParams _videoRenderParams;
        /// <summary>
        /// Lazily filled by GetClientRealTimeCameraChannel and emptied by BeforeClientClosed; read
        /// and written only under _rtChannelsLocker.
        /// </summary>
        private readonly Dictionary<Guid, RealTimeCameraChannel> _rtChannels = new Dictionary<Guid, RealTimeCameraChannel>();
        private readonly ClientRealTimeSystemEventsChannel _clientRealTimeSystemEventsChannel = new ClientRealTimeSystemEventsChannel();
        private readonly IFrameDecodingService _frameDecodingService;
        private readonly ViewerTitleParameters _viewerTitleParameters;
        private readonly IArchiveInfoService _archiveInfoService;
        private readonly IArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
        private readonly IClientBehaviour _clientBehaviour;
        private readonly object _rtChannelsLocker = new object();

        /// <summary>
        /// Configuration from the latest successful login attempt (silent or through TryAuthorize);
        /// Authenticate copies it into _cmnConf.
        /// </summary>
        private CommonConfig _tmpConfig = null;
        /// <summary>
        /// Active configuration returned by Config; null before Authenticate succeeds, later
        /// replaced by the channels-added handler.
        /// </summary>
        private CommonConfig _cmnConf = null;
        private CommandLineArgs _commandLineArgsObj = null;
        /// <summary>
        /// Static guard shared by ClientConfigChanged and
        /// ClientChannelsDeletedOrAddedInConfigHandler; while true, both handlers return at once.
        /// It is cleared by ClientOnConfigChangedStateReset or at the end of the channels handler.
        /// </summary>
        private static bool _configChangedFlag;

        /// <summary>
        /// All six dependencies are required and each null throws ArgumentNullException. When
        /// CommandLineArgs.Create returns null, a default args object is used, which leads
        /// Authenticate to the interactive dialog.
        /// </summary>
        public GardalorClient_Builder(VideoRenderParams videoRenderParams, IFrameDecodingService frameDecodingService, ViewerTitleParameters viewerTitleParameters,
            IArchiveInfoService archiveInfoService, IArchiveFramesReceiverFabric archiveFramesReceiverFabric, IClientBehaviour clientBehaviour)
        {
            if (videoRenderParams == null)
                throw new ArgumentNullException("videoRenderParams");

            if (frameDecodingService == null)
                throw new ArgumentNullException("frameDecodingService");

            if (viewerTitleParameters == null)
                throw new ArgumentNullException("viewerTitleParameters");

            if (archiveInfoService == null)
                throw new ArgumentNullException("archiveInfoService");

            if (archiveFramesReceiverFabric == null)
                throw new ArgumentNullException("archiveFramesReceiverFabric");

            if (clientBehaviour == null)
                throw new ArgumentNullException("clientBehaviour");

            _videoRenderParams = videoRenderParams;
            _frameDecodingService = frameDecodingService;
            _viewerTitleParameters = viewerTitleParameters;
            _archiveInfoService = archiveInfoService;
            _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
            _clientBehaviour = clientBehaviour;
            _commandLineArgsObj = CommandLineArgs.Create() ?? new CommandLineArgs();
            // Registered so the authorization window is closed if the application exits while it
            // is open.
            UcpClosinghHandler.RegisterExitUICallback(AuthorizationWindow.CloseAuthorizationWindowSafetyBeforeExit);
        }

        #region внутренности
        /// <summary>
        /// Points ConfigStorage at the given credentials and returns a Clone of its configuration
        /// rather than the stored instance. It returns null when the storage has no configuration.
        /// On ConfigProviderException an external Active Directory user gets one retry through the
        /// legacy-password path. Otherwise the error is shown, the application is asked to exit,
        /// and null is returned.
        /// </summary>
        private CommonConfig GetConfigFromServer(OneTimeAuthInfo credentials)
        {
            try
            {
                ConfigStorage.SetConfigProvider(credentials);
                var commonConfig = ConfigStorage.Config;
                if (commonConfig != null)
                {
                    return (CommonConfig)commonConfig.Clone();
                }
            }
            catch (ConfigProviderException ex)
            {
                CommonConfig config;
                // Only ExtActiveDirectory logins can be retried; for them a successful legacy
                // retry replaces the error path.
                if (credentials.CurrentUserPassInfo.UserType == UserType.ExtActiveDirectory && TryGetConfigWithOldUnencryptedAdPasswordIfNeed(credentials, out config))
                {
                    return config;
                }
                GUIcommon.ShowInfo(null, ex.Message);
                UcpClosinghHandler.ExitApplication();
            }
            return null;
        }

        /// <summary>
        /// Makes an Active Directory login work with servers older than
        /// VersionWithEncryptedPassword. It decrypts the stored password, re-encodes it for that
        /// server, and updates credentials in place, so the caller's object keeps the converted
        /// password and user type. Any exception is logged and yields false.
        /// </summary>
        private bool TryGetConfigWithOldUnencryptedAdPasswordIfNeed(OneTimeAuthInfo credentials, out CommonConfig config)
        {
            config = null;
            try
            {
                var serverInfo = (ServerInfoEx)ServerJob.Do(new ServerInfoRequest(credentials.ServerIp));
                var versionWithBase64EncodedPassword = ActiveDirectoryUser.VersionWithBase64EncodedPassword;
                var versionWithEncryptedPassword = ActiveDirectoryUser.VersionWithEncryptedPassword;
                // Stays 1.0 when the server reports an empty version, so the base64 branch below
                // is chosen as it would be for version 1.0.
                var serverVersion = new Version(1, 0);
                // Reads as empty-version OR (parsed AND older than the encrypted-password
                // version). An unparsable version makes TryParse fail, so the method returns false
                // without changing credentials.
                if (string.IsNullOrEmpty(serverInfo.ServerVersion) ||
                    Version.TryParse(serverInfo.ServerVersion, out serverVersion) &&
                    serverVersion < versionWithEncryptedPassword)
                {
                    var decryptedAdPassword = ActiveDirectoryUser.GetDecryptedPassword(credentials.CurrentUserPassInfo.Password);
                    // Servers older than the base64 version take the plain decrypted password as
                    // ActiveDirectory. Servers between the two versions take the OldAdPassword
                    // encoding as ActiveDirectoryBase64.
                    if (serverVersion < versionWithBase64EncodedPassword)
                    {
                        credentials.CurrentUserPassInfo.Password = decryptedAdPassword;
                        credentials.CurrentUserPassInfo.UserType = UserType.ActiveDirectory;
                    }
                    else
                    {
                        credentials.CurrentUserPassInfo.Password = OldAdPassword.EncodeForOldVersions(decryptedAdPassword);
                        credentials.CurrentUserPassInfo.UserType = UserType.ActiveDirectoryBase64;
                    }
                    // Re-targets ConfigStorage with the converted credentials; a null
                    // configuration still counts as failure.
                    ConfigStorage.SetConfigProvider(credentials);
                    config = ConfigStorage.Config;
                    if (config != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                UserActionLogger.LogException(ex, "Ошибка при попытке подключиться с данными Active Directory к старой версии ПО");
            }
            return false;
        }

        /// <summary>
        /// Runs the full login sequence (auto-update, config fetch, language check) and stores the
        /// config only in _tmpConfig. Authenticate reads that field after the interactive service
        /// returns, so this is how the dialog path supplies the configuration.
        /// </summary>
        public bool TryAuthorize(OneTimeAuthInfo credentials)
        {
            var config = TryLoginToServerAndGetConfig(credentials);
            if (config == null)
                return false;

            _tmpConfig = config;

            return true;
        }

        /// <summary>
        /// Auto-update runs before the configuration is fetched. A failed language check does not
        /// reject the login: the error is shown, TranslationLicenceError is raised, and the
        /// configuration is still returned.
        /// </summary>
        private CommonConfig TryLoginToServerAndGetConfig(OneTimeAuthInfo credentials)
        {
            ProcessAutoUpdate(credentials);
            var config = TryReceiveCommonConfig(credentials);
            if (config == null)
            {
                return null;
            }

            var checker = new ClientLanguageChecker(config.GetAllowedLanguage());
            var result = checker.Check();

            if (result.CheckFail)
            {
                var errorMessage = result.ErrorMessage;
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    // InvokeIfRequired puts the message box on the UI thread, since this may run
                    // from a non-UI context.
                    GUIcommon.InvokeIfRequired(() => McMessageBox.Show(null, errorMessage, Localization.Strings.GUI.GUIcommon.InformationTitle, McMessageBoxButton.Ok, MessageBoxType.Error));
                }

                RaiseTranslationLicenceError();
            }

            return config;
        }
        #endregion

        /// <summary>
        /// Logs in, then performs all post-login setup. It returns false if the interactive service
        /// is cancelled, and it logs any exception and returns false. Every step after the login
        /// depends on _tmpConfig being non-null at that point.
        /// </summary>
        public bool Authenticate()
        {
            try
            {
                // Command-line PassHash is used as the password; IsExternalUser selects
                // ExtActiveDirectory, anything else Native.
                var credentials = new OneTimeAuthInfo
                {
                    ServerIp = _commandLineArgsObj.ServerIp,
                    ServerPort = _commandLineArgsObj.ServerPort,
                    CurrentUserPassInfo =
                    {
                        UserName = _commandLineArgsObj.UserName,
                        Password = _commandLineArgsObj.PassHash,
                        UserType = _commandLineArgsObj.IsExternalUser ? UserType.ExtActiveDirectory : UserType.Native,
                    }
                };

                // A silent login is attempted only with a non-empty server address, a nonzero port
                // and a non-empty user name.
                if (credentials.ServerIp != "" &&
                    credentials.ServerPort != 0 &&
                    credentials.CurrentUserPassInfo.UserName != "")
                {
                    _tmpConfig = TryLoginToServerAndGetConfig(credentials);
                }

                // Also reached when the silent login failed. The options carry the server string
                // only if an address is known, and the service may replace credentials through the
                // ref parameter.
                if (_tmpConfig == null)
                {
                    var authenticationService = AuthenticationServiceFactory.Create();
                    var authOptions = !string.IsNullOrEmpty(credentials.ServerIp) ? new AuthenticationOptions(Localization.Strings.Configurator.ConfigStorage.ClientName, credentials.ServerIp.MakeServerString(credentials.ServerPort)) : new AuthenticationOptions(Localization.Strings.Configurator.ConfigStorage.ClientName);

                    if (!authenticationService.Authenticate(this, authOptions, ref credentials))
                    {
                        return false;
                    }
                }

                // сохранять параметры авторизации в любом случае - для автоматического перелогина при СОСТОЯНИИ_БЕЗОПАСНОСТИ
                _commandLineArgsObj.ServerIp = credentials.ServerIp;
                _commandLineArgsObj.ServerPort = credentials.ServerPort;
                _commandLineArgsObj.UserName = credentials.CurrentUserPassInfo.UserName;
                _commandLineArgsObj.PassHash = credentials.CurrentUserPassInfo.Password;
                // Any non-Native type counts as external, including ActiveDirectory or
                // ActiveDirectoryBase64 set by the legacy conversion. A later silent login
                // therefore starts again as ExtActiveDirectory with the converted password.
                _commandLineArgsObj.IsExternalUser = (credentials.CurrentUserPassInfo.UserType != UserType.Native);

                if (!credentials.WeakPassword)
                {
                    var cur = _tmpConfig.GetServer(SecServer.MainServerId);
                    if (cur != null)
                    {
                        var mainServerName = cur.Name;
                    }
                }
                // From here on _cmnConf is the active configuration and the current user is logged
                // in with the final credentials.
                _cmnConf = _tmpConfig;
                ClientModel.CurrentUserHolder.Login(credentials);
                // The file is keyed by configuration id, e.g. id 1b…e0 gives "1b…e0.LocalConf" in
                // the config directory.
                var localConfigFileName = $"{_cmnConf.Id}.LocalConf";
                var localConfigPath = PathProvider.CombineWithConfigDirectory(localConfigFileName);

                if (FileWrapper.Exists(localConfigPath))
                {
                    try
                    {
                        var bFormatter = new BinaryFormatter();
                        LocalConfig localConfig;
                        using (var fs = new System.IO.MemoryStream(FileWrapper.ReadAllBytes(localConfigPath)))
                        {
                            localConfig = (LocalConfig)bFormatter.Deserialize(fs);
                            // The deserialized settings are validated and repaired before any of
                            // them are read.
                            localConfig.ValidateAndRepair();
                        }

                        // Multi-proxy mode needs both the local proxy flag and more than one
                        // server in the common configuration.
                        if (localConfig.IsProxyServers && _cmnConf != null && _cmnConf.ServersCount > 1)
                            ClientModel.IsMultiProxy = true;
                        else
                            ClientModel.IsMultiProxy = false;

                        // Debug captions win over normal video info; when neither flag is true the
                        // captioning type is left as it was.
                        if (localConfig.IsShowDebugVideoInfo == true)
                            _viewerTitleParameters.SetCaptioningType(ViewerTitleInfoType.Debug);
                        else if (localConfig.IsShowVideoInfo == true)
                            _viewerTitleParameters.SetCaptioningType(ViewerTitleInfoType.Unknown | ViewerTitleInfoType.Recording);

                        _viewerTitleParameters.CaptionParameters = localConfig.VideoViewerCaptionParameters;
                    }
                    catch (Exception ex)
                    {
                        // A broken local configuration file does not stop login; it is only
                        // logged.
                        UserActionLogger.LogException(ex, "Не удалось загрузить файл локальной конфигурации сразу после авторизации.");
                    }
                }

                ClientModel.InitChannelsRTConnections();

                // Full config changes trigger a restart through Dispose. The reset callback clears
                // the shared flag, and channel additions go to the reconciling handler.
                ConfigStorage.ActiveConfigChanged += ClientConfigChanged;
                ConfigStorage.InitGlobalEventsAfterLogin(ClientOnConfigChangedStateReset);
                ConfigStorage.ConfigChannelsAdded += ClientChannelsDeletedOrAddedInConfigHandler;

                // The wait dialog only runs time synchronization; its delegate returns null
                // because no result is read. A SynchronizeSystemTimeException becomes a warning
                // and does not abort login.
                using (var wd = new WaitDialog(null, Localization.Strings.Configurator.ConfiguratorMain.ConnectingToServer,
                    host =>
                    {
                        var serverTime = ServerTime.GetInstance();
                        try
                        {
                            serverTime.SynchronizeTimeWithServerAsync(credentials.ServerIp);
                        }
                        catch (Gardalor.PlatformDependent.SystemClock.Exceptions.SynchronizeSystemTimeException ex)
                        {
                            UserActionLogger.LogWarning(ex.ToString());
                        }
                        return null;
                    }))
                {
                    wd.Run();
                }

                // Stays empty when the host name lookup fails, so the authorization record is
                // still written.
                var localHost = "";
                try
                {
                    localHost = System.Net.Dns.GetHostName();
                }
                catch (Exception ex)
                {
                    UserActionLogger.LogException(ex, "Не удалось узнать имя хоста.");
                }
                var currentUser = ClientModel.CurrentUser;
                if (currentUser != null)
                {
                    ActionLogFunnel.OnAutorize(currentUser.Id, GUIcommon.BuildInfoString, localHost);
                }

                // After the main window callback is registered, an AuthorizationEvent built from
                // the current initiator is sent to the server and the UI language is set.
                UcpClosinghHandler.RegisterExitUICallback(CtlConfig.CloseWindow);
                ConfigStorage.GenerateCoreEventOnServer(
                    CoreEvent.CreateSystemEvent(new AuthorizationEvent(), ClientModel.GetInitiator()));

                LanguageSelector.SetControlsLanguage(OperatorApplicationSelector.Content.GetAllowedLanguage());


                return true;
            }
            catch (Exception ex)
            {
                UserActionLogger.LogException(ex, "");
                return false;
            }
        }

        /// <summary>
        /// Fetches configuration and plans behind a wait dialog. The "as" cast makes any
        /// non-CommonConfig or null result come back as null.
        /// </summary>
        private CommonConfig TryReceiveCommonConfig(OneTimeAuthInfo credentials)
        {
            using (var wd = new WaitDialog(null, Localization.Strings.Configurator.ConfiguratorMain.ConnectingToServer,
                    host => ReceiveCommonConfigAndPlans(credentials)))
            {
                wd.Run();

                return wd.Result as CommonConfig;
            }
        }

        /// <summary>
        /// LoadPlans accepts a null configuration, so the plans step is harmless after a failed
        /// fetch.
        /// </summary>
        private CommonConfig ReceiveCommonConfigAndPlans(OneTimeAuthInfo credentials)
        {
            var commonConfig = GetConfigFromServer(credentials);
            LoadPlans(credentials, commonConfig);

            return commonConfig;
        }

        /// <summary>
        /// Skipped when the local user config disables auto-update. A previous failed update is
        /// reported even when checking is disabled.
        /// </summary>
        private static void ProcessAutoUpdate(OneTimeAuthInfo credentials)
        {
            if (!ClientModel.LocalUserConfig.NoAutoUpdate)
            {
                AutoUpdateRoutines.CheckVersionAndUpdateIfNeed(credentials);
            }
            if (ClientModel.LocalUserConfig.UnsuccessfullUpdate)
            {
                AutoUpdateRoutines.NotifyAboutUnsuccessfullUpdate();
            }
        }

        /// <summary>
        /// Handler for the UCM event subscribed in AfterClientCreated; any such event
        /// re-initializes real-time connections.
        /// </summary>
        private void UcmEventHandler2(object sender, NewChannelEventEventArgs ea)
        {
			ClientModel.InitChannelsRTConnections();
        }

        /// <summary>
        /// Handler for the FCM event subscribed in AfterClientCreated; same effect as the UCM
        /// handler.
        /// </summary>
        private void FcmEventHandler2(object sender, NewChannelEventEventArgs ea)
        {
			ClientModel.InitChannelsRTConnections();
        }

        /// <summary>
        /// Makes plan images present locally under plans/configId/imageId. Missing files are
        /// collected, the server is asked which of them it lacks, and the rest are downloaded one
        /// by one, each failure logged separately. Example: B and C are missing locally and the
        /// server lists C as nonexistent, so only B is fetched. Stale images are removed
        /// afterwards, and the whole step is guarded so it never fails login.
        /// </summary>
        private static void LoadPlans(OneTimeAuthInfo credentials, CommonConfig commonConfig)
        {
            try
            {
                if (commonConfig != null && commonConfig.Plans != null)
                {
                    var plansWhichNeed = new List<Guid>();
                    // Checking starts at index 1, so the first plan entry is never fetched here.
                    for (int i = 1; i < commonConfig.Plans.Count; i++)
                    {
                        if (!FileWrapper.Exists(System.IO.Path.Combine(PathProvider.ClientConfigurationPlansRelative(), commonConfig.Id.ToString(), commonConfig.Plans[i].ImageId.ToString())))
                        {
                            plansWhichNeed.Add(commonConfig.Plans[i].ImageId);
                        }
                    }

                    if (plansWhichNeed.Count > 0)
                    {
                        var configProvider = new ConfigProvider(credentials.ServerIp.MakeServerString(credentials.ServerPort), credentials.CurrentUserPassInfo, 60000);
                        // A result that is not a List<Guid> is treated as empty, so every missing
                        // plan is requested.
                        var checkResult = configProvider.GetNonExistedPlans(plansWhichNeed) as List<Guid> ?? new List<Guid>();

                        for (int i = 0; i < plansWhichNeed.Count; i++)
                        {
                            try
                            {
                                if (!checkResult.Contains(plansWhichNeed[i]))
                                {
                                    var plan = configProvider.GetPlan(plansWhichNeed[i]);
                                    if (plan != null)
                                    {
                                        FileWrapper.WriteAllBytes(System.IO.Path.Combine(PathProvider.ClientConfigurationPlansRelative(), commonConfig.Id.ToString(), plansWhichNeed[i].ToString()), plan);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                UserActionLogger.LogException(ex, "Не удалось считать и сохранить план на клиенте");
                            }
                        }
                    }
                    // Удаляем ненужные более планы
                    RemoveNonActualPlans(commonConfig);
                }
            }
            catch (Exception ex)
            {
                UserActionLogger.LogException(ex, "Error occurred during plans' images loading");
            }
        }

        /// <summary>
        /// Deletes files in this configuration's plan folder whose GUID name matches no plan in
        /// commonConfig.Plans. Files with non-GUID names are logged and kept, and each delete
        /// failure is logged without stopping the loop.
        /// </summary>
        private static void RemoveNonActualPlans(CommonConfig commonConfig)
        {
            string commonConfigFolder = System.IO.Path.Combine(PathProvider.ClientConfigurationPlansRelative(),
                commonConfig.Id.ToString());

            if (!System.IO.Directory.Exists(commonConfigFolder))
                return;

            foreach (var file in System.IO.Directory.GetFiles(commonConfigFolder))
            {
                try
                {
                    Guid currentImageId;
                    if (!Guid.TryParse(System.IO.Path.GetFileName(file), out currentImageId))
                    {
                        UserActionLogger.LogWarning(string.Format("Wrong file in folder with plan images: {0}", file));
                        continue;
                    }
                    if (PlansCommonProcessor.GetPlansIndexByImageId(currentImageId, commonConfig.Plans) < 0)
                    {
                        FileWrapper.DeleteFile(file);
                    }
                }
                catch (Exception ex)
                {
                    UserActionLogger.LogException(ex, "Error occurred during deleting plans");
                }
            }
        }

        /// <summary>
        /// Reports whether the new configuration differs in ways that matter to the current user's
        /// group. It compares map switchers, plans (only when both are present), user groups, AD
        /// groups, then channel bindings. It returns false when there is no old configuration or
        /// when comparison throws.
        /// </summary>
        public bool IsClientConfigChange(CommonConfig newConfig)
        {
            try
            {
                var commonConfigOld = _cmnConf;
                // New bindings are filtered to enabled channels only, so disabling a channel looks
                // like removing it.
                var cb2 = new Dictionary<Guid, ChannelBindings>();
                foreach (var binding in newConfig.ChannelsBindings)
                {
                    if (newConfig.ChannelsConfig != null && !newConfig.ChannelsConfig.GetChannel(binding.Key).IsDisabled)
                    {
                        cb2.Add(binding.Key, binding.Value);
                    }
                }

                if (commonConfigOld == null)
                {
                    return false;
                }

                var cb = commonConfigOld.ChannelsBindings;
                var mergedKeys = new List<Guid>();

                if (!commonConfigOld.SecMapsSwitchers.IsEqual(newConfig.SecMapsSwitchers))
                    return true;

                if (commonConfigOld.Plans != null && newConfig.Plans != null && !commonConfigOld.Plans.IsEqual(newConfig.Plans))
                    return true;

                if (!commonConfigOld.UserGroups.IsEqual(newConfig.UserGroups))
                    return true;

                var oldActiveDirectoryGroups = commonConfigOld.Users.Where(u => u is ActiveDirectoryGroup).ToArray();
                var newActiveDirectoryGroups = newConfig.Users.Where(u => u is ActiveDirectoryGroup).ToArray();
                if (!oldActiveDirectoryGroups.IsEqual(newActiveDirectoryGroups))
                    return true;

                // Quick exit when filtered bindings and channel configs are equal as a whole.
                if (cb2.IsEqual(cb) && newConfig.ChannelsConfig.IsEqual(commonConfigOld.ChannelsConfig))
                {
                    return false;
                }
                // For each enabled new channel the RT check runs first, then the archive check.
                // Visible in both: channel, server and map differences count. Visibility toggled:
                // change. New and visible: change. Keys present in both old and new end up in
                // mergedKeys.
                foreach (var key in cb2.Keys)
                {
                    if (cb.ContainsKey(key))
                    {
                        if (!cb2[key].ForbiddenGroupsRT.Contains(ClientModel.CurrentUser.Group))
                        {
                            if (!cb[key].ForbiddenGroupsRT.Contains(ClientModel.CurrentUser.Group))
                            {
                                if (!newConfig.ChannelsConfig.GetChannel(key).IsEqual(commonConfigOld.ChannelsConfig.GetChannel(key)))
                                {
                                    return true;
                                }
                                if (cb2[key].ServerId != cb[key].ServerId)
                                {
                                    return true;
                                }
                                if (!cb2[key].MapsList.IsEqual(cb[key].MapsList))
                                {
                                    return true;
                                }
                            }
                            else
                                return true;
                        }
                        else
                        {
                            if (!cb[key].ForbiddenGroupsRT.Contains(ClientModel.CurrentUser.Group))
                                return true;
                        }

                        mergedKeys.Add(key);
                    }
                    else
                    {
                        if (!cb2[key].ForbiddenGroupsRT.Contains(ClientModel.CurrentUser.Group))
                        {
                            return true;
                        }
                    }

                    if (cb.ContainsKey(key))
                    {
                        if (!cb2[key].ForbiddenGroupsArchive.Contains(ClientModel.CurrentUser.Group))
                        {
                            if (!cb[key].ForbiddenGroupsArchive.Contains(ClientModel.CurrentUser.Group))
                            {
                                if (!newConfig.ChannelsConfig.GetChannel(key).IsEqual(commonConfigOld.ChannelsConfig.GetChannel(key)))
                                {
                                    return true;
                                }
                            }
                            else
                                return true;
                        }
                        else
                        {
                            if (!cb[key].ForbiddenGroupsArchive.Contains(ClientModel.CurrentUser.Group))
                                return true;
                        }

                        if (!mergedKeys.Contains(key))
                        {
                            mergedKeys.Add(key);
                        }
                    }
                    else
                    {
                        if (!cb2[key].ForbiddenGroupsArchive.Contains(ClientModel.CurrentUser.Group))
                        {
                            return true;
                        }
                    }
                }

                // Old channels that are absent or disabled in the new config count as a change
                // only if the user could see them. Example: channel X forbidden for both RT and
                // archive is dropped, so the result stays false.
                if (mergedKeys.Count != cb.Count)
                {
                    foreach (var key in cb.Keys)
                    {
                        if (!mergedKeys.Contains(key))
                        {
                            if (!cb[key].ForbiddenGroupsRT.Contains(ClientModel.CurrentUser.Group) ||
                                !cb[key].ForbiddenGroupsArchive.Contains(ClientModel.CurrentUser.Group))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UserActionLogger.LogException(ex, "Ошибка при сравнении конфигураций.");
                return false;
            }

            return false;
        }

        /// <summary>
        /// Passed to InitGlobalEventsAfterLogin as the callback that re-arms the change handlers.
        /// </summary>
        private void ClientOnConfigChangedStateReset()
        {
            _configChangedFlag = false;
        }

        /// <summary>
        /// The first ActiveConfigChanged event sets the shared flag and disposes this builder,
        /// dropping its subscriptions. Later events are ignored until the reset callback runs.
        /// </summary>
        private void ClientConfigChanged(object sender, EventArgs e)
        {
            if (_configChangedFlag)
                return;

            _configChangedFlag = true;
            UserActionLogger.LogWarning("Перезагружаем клиент, т.к. конфигурация изменилась!");
            Dispose();
        }

        /// <summary>
        /// Reconciles channel-to-server moves without a full restart. It fetches a fresh
        /// configuration, and if the set of channels differs it asks ConfigStorage to close
        /// inactive clients. Otherwise it updates server info channels and restarts only the
        /// channels that moved. The flag is cleared on every exit path.
        /// </summary>
        private void ClientChannelsDeletedOrAddedInConfigHandler(object sender, EventArgs e)
        {
            if (_configChangedFlag)
                return;

            _configChangedFlag = true;

            var commonConfigOld = _cmnConf;
            var commonConfigNew = GetCommonConfig();

            if (commonConfigNew == null)
            {
                _configChangedFlag = false;
                return;
            }

            var low = new LocalConfig();
            low.Initialize(commonConfigNew);
            // The fresh configuration is passed through LocalConfig so its channel config is built
            // the same way the client's is before comparison.
            commonConfigNew.SetChannelsConfig(low.ConstructLocalChannelsConfig(commonConfigNew.ChannelsConfig, true));

            if (!DoChannelsMatchInConfigs(commonConfigOld.ChannelsConfig, commonConfigNew.ChannelsConfig))
            {
                UserActionLogger.GetLogger("ChannelsToServersBindingsChangedProcess").LogInfo("Не совпадают конфигурации каналов - нужна перезагрузка клиентов");
                _configChangedFlag = false;
                ConfigStorage.RaiseNeedCloseInactiveClientsEvent(sender);
                return;
            }

            // находим каналы, которые перешли на другие серверы
            var replacedChannelsAndTheirNewServers = FindReplacedChannelsAndTheirNewServers(commonConfigOld, commonConfigNew);

            // Both calls compare against _cmnConf, so they must run before _cmnConf is replaced by
            // the new configuration.
            RemoveUnnecessaryInfoChannels(commonConfigNew);
            EstablishNecessaryInfoChannels(commonConfigNew);

            _cmnConf = commonConfigNew;

            // Закрываем и заново открываем RT каналы клиента для каналов, которые поменяли серверы
            foreach (var channelId in replacedChannelsAndTheirNewServers.Keys)
            {
                // Streams are restarted through ClientModel, while event receivers come from this
                // builder's own cache. The system events channel for the moved channel is also
                // told to reconnect.
                ClientModel.GetClientRealTimeCameraChannel(channelId).FullStopReceivingFrames();
                ClientModel.GetClientRealTimeCameraChannel(channelId).FullStartReceivingFrames();
                GetClientRealTimeCameraChannel(channelId).EventReceiver.Stop();
                GetClientRealTimeCameraChannel(channelId).EventReceiver.Start();
                ConfigStorage.GetClientRealTimeSystemEventsChannelForServer(channelId).LaunchConnectionAttempts();
            }

            _configChangedFlag = false;
        }

        /// <summary>
        /// Asks each server of the current configuration in turn and uses the first that answers.
        /// ConfigProviderException moves on to the next server; null means every server failed.
        /// </summary>
        private CommonConfig GetCommonConfig()
        {
            var authInfo = ClientModel.CurrentAuthInfo;
            var commonConfigOld = ClientModel.Config;

            CommonConfig commonConfigNew = null;
            foreach (var serverConfig in commonConfigOld.Servers)
            {
                var url = serverConfig.Ip.MakeServerString(serverConfig.Port);
                try
                {
                    commonConfigNew =
                        new ConfigProvider(url, authInfo.CurrentUserPassInfo, 30000).GetSingleUserConfig();
                    break;
                }
                catch (ConfigProviderException)
                { }
            }

            return commonConfigNew;
        }

        /// <summary>
        /// Opens an info channel for each server that is new relative to _cmnConf, using the same
        /// local name and password that GetLocalAdminInfo returns. The OEM flag is taken from
        /// IsWindowControlsVisible.
        /// </summary>
        private void EstablishNecessaryInfoChannels(CommonConfig commonConfigNew)
        {
            bool _is_OEM_Variant = _clientBehaviour.IsWindowControlsVisible();

            foreach (var serverConfigNew in commonConfigNew.Servers)
            {
                if (_cmnConf.GetServerOrNull(serverConfigNew.Id) == null)
                {
                    ConfigStorage.EstablishInfoChannelForServer(serverConfigNew.Id, commonConfigNew, AuthInfo.CreateFromStrings("root", ""), _is_OEM_Variant);
                }
            }
        }

        /// <summary>
        /// Closes info channels for servers in _cmnConf that the new configuration no longer lists.
        /// </summary>
        private void RemoveUnnecessaryInfoChannels(CommonConfig commonConfigNew)
        {
            foreach (var serverConfigOld in _cmnConf.Servers)
            {
                if (commonConfigNew.GetServer(serverConfigOld.Id) == null)
                {
                    ConfigStorage.CloseInfoChannelForServer(serverConfigOld.Id);
                }
            }
        }

        /// <summary>
        /// Maps each channel whose bound server id changed to its new server. Example: channel K
        /// bound to S1 before and S2 now gives K → server S2. Both configurations' ChannelsBindings
        /// are indexed by every old channel id.
        /// </summary>
        private Dictionary<Guid, SecServer> FindReplacedChannelsAndTheirNewServers(CommonConfig commonConfigOld, CommonConfig commonConfigNew)
        {
            Dictionary<Guid, SecServer> replacedChannelsAndTheirNewServers = new Dictionary<Guid, SecServer>();
            foreach (var channelConfigOld in commonConfigOld.ChannelsConfig.SecChannels)
            {
                if (commonConfigOld.ChannelsBindings[channelConfigOld.Id].ServerId != commonConfigNew.ChannelsBindings[channelConfigOld.Id].ServerId)
                {
                    replacedChannelsAndTheirNewServers.Add(channelConfigOld.Id, commonConfigNew.GetServer(commonConfigNew.ChannelsBindings[channelConfigOld.Id].ServerId));
                }
            }
            return replacedChannelsAndTheirNewServers;
        }

        /// <summary>
        /// True only when both configurations hold the same set of channel ids: equal counts and
        /// each id found in the other. The first mismatch is logged with its reason.
        /// </summary>
        private bool DoChannelsMatchInConfigs(ChannelsConfig channelsConfigOld, ChannelsConfig channelsConfigNew)
        {
            if (channelsConfigOld.SecChannelsCount != channelsConfigNew.SecChannelsCount)
            {
                UserActionLogger.GetLogger("ChannelsToServersBindingsChangedProcess").LogInfo(string.Format("Не совпадают количества каналов в конфигурациях (старая: {0}, новая: {1}) - нужна перезагрузка клиентов", channelsConfigOld.SecChannelsCount, channelsConfigNew.SecChannelsCount));
                return false;
            }

            foreach (var secChannelOld in channelsConfigOld.SecChannels)
            {
                if (channelsConfigNew.GetChannel(secChannelOld.Id) == null)
                {
                    UserActionLogger.GetLogger("ChannelsToServersBindingsChangedProcess").LogInfo(string.Format("В новой конфигурации нет канала {0} из старой - нужна перезагрузка клиентов", secChannelOld.Id));
                    return false;
                }
            }


            foreach (var secChannelNew in channelsConfigNew.SecChannels)
            {
                if (channelsConfigOld.GetChannel(secChannelNew.Id) == null)
                {
                    UserActionLogger.GetLogger("ChannelsToServersBindingsChangedProcess").LogInfo(string.Format("В старой конфигурации нет канала {0} из новой конфигурации - нужна перезагрузка клиентов", secChannelNew.Id));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unregisters the exit callback and drops every system event subscription in the shared
        /// list. Cached camera channels are left for BeforeClientClosed.
        /// </summary>
        public void Dispose()
        {
            UcpClosinghHandler.UnregisterExitUICallback(ProductClient.Dispose);
            UnsubscribeAllSystemEvents();
        }

        public CommonConfig Config
        {
            get
            {
                return _cmnConf;
            }
        }

        /// <summary>
        /// Returns null when the channel id is not in the active configuration. Otherwise it wires
        /// an event receiver, camera service and command processor together and trims stream types.
        /// MD and manual recording never auto-start and McStream is always disabled. Groups that
        /// cannot receive the main stream also lose main audio. Audio depends on the channel's
        /// sound flag and the device template.
        /// </summary>
        private RealTimeCameraChannel CreateRealTimeCameraChannel(Guid channelId)
        {
            var config = Config;
            SecChannel chDef = config.ChannelsConfig.GetChannel(channelId);
            if (chDef == null)
                return null;

            // созадем канал в соответствии с конфигурацией
            var rtcc = new RealTimeCameraChannel(chDef.IsProxyEnabled);
            var er = new EventReceiverService(channelId);
            rtcc.EventReceiver = er;
            // используем для работы камеры реализацию ICameraServiceProvider через прокси-сервер сразу?
            // используем ли мы его как multicast прокси
            var cameraService = CreateCameraServiceProvider(chDef, config, rtcc);
            // создаем ProxyCommandProcessor или DebugCommandProcessor как процессор команд
            var cmdProcessor = CreateCommandProcessor(chDef, er, cameraService);
            rtcc.CommandProcessor = cmdProcessor;
            rtcc.CameraService = cameraService;
            rtcc.ChannelId = channelId;
            rtcc.Name = chDef.Name;

            rtcc.DisableAutoStart(ChannelStreamTypes.MD);
            rtcc.DisableAutoStart(ChannelStreamTypes.ManualRecord);
            rtcc.DisableStreamType(ChannelStreamTypes.McStream);
            if (ClientModel.CurrentUser != null && ClientModel.CurrentUser.Group != null)
            {
                if (ClientModel.CurrentUser.Group.CanReceiveMainStream == false)
                {
                    rtcc.DisableStreamType(ChannelStreamTypes.MainStream);
                    rtcc.DisableAutoStart(ChannelStreamTypes.MainStream);
                    rtcc.DisableStreamType(ChannelStreamTypes.Audio);
                    rtcc.DisableAutoStart(ChannelStreamTypes.Audio);
                }
            }

            if (!chDef.IsSoundOn)
            {
                rtcc.DisableStreamType(ChannelStreamTypes.Audio);
                rtcc.DisableStreamType(ChannelStreamTypes.AltAudio);
            }
            else
            { //проверяем атрибут аудиопотока в XML-шаблоне для основного/альтернативного потоков
                // The template is consulted only when it lists the stream format. Audio is
                // disabled when the format's supported-types mask lacks the Audio bit, so an
                // unknown format keeps audio enabled.
                if (DevCharacteristicsManager.Instance.RtfrReferences[chDef.DevTypeId].ContainsKey(chDef.MainStreamSettings.StreamFormat) &&
                    (DevCharacteristicsManager.Instance.RtfrReferences[chDef.DevTypeId][chDef.MainStreamSettings.StreamFormat].Capabilities.SupportedStreamTypes &
                    ChannelStreamTypes.Audio) == 0)
                {
                    rtcc.DisableStreamType(ChannelStreamTypes.Audio);
                }
                if (DevCharacteristicsManager.Instance.RtfrReferences[chDef.DevTypeId].ContainsKey(chDef.AlternativeStreamSettings.StreamFormat) &&
                    (DevCharacteristicsManager.Instance.RtfrReferences[chDef.DevTypeId][chDef.AlternativeStreamSettings.StreamFormat].Capabilities.SupportedStreamTypes &
                    ChannelStreamTypes.AltAudio) == 0)
                {
                    rtcc.DisableStreamType(ChannelStreamTypes.AltAudio);
                }
            }

            if (!chDef.IsCamMDEnabled)
            {
                rtcc.DisableStreamType(ChannelStreamTypes.MD);
            }

            return rtcc;
        }

        /// <summary>
        /// Proxy channels get a ProxyCommandProcessor. Direct channels get a DebugCommandProcessor
        /// tied to the channel's event receiver, plus PTZ and digital output controllers from the
        /// camera service when the channel enables them. Both branches dereference
        /// ClientModel.CurrentUser.
        /// </summary>
        private static CommandProcessor CreateCommandProcessor(SecChannel chDef, EventReceiverService er, ICameraServiceProvider cameraService)
        {
            CommandProcessor cmdProcessor;
            if (chDef.IsProxyEnabled)
            {
                cmdProcessor = new ProxyCommandProcessor(ClientModel.CurrentUser.GetAuthInfo());
            }
            else
            {
                var dc = new DebugCommandProcessor(ClientModel.CurrentUser.GetAuthInfo());
                dc.IpDeviceCommandsService.EventReceiver = er;
                cmdProcessor = dc;

                if (chDef.IsPTZ)
                {
                    cmdProcessor.IpDeviceCommandsService.SetPtzController(cameraService.GetPtzController(), chDef.PTZTours, chDef.MainStreamRotationMode, chDef.AltStreamRotationMode);
                }

                if (chDef.IsIOProcessingOn)
                {
                    cmdProcessor.IpDeviceCommandsService.SetDigitalOutputsController(cameraService.GetDigitalOutputsController());
                }
            }

            return cmdProcessor;
        }

        /// <summary>
        /// Proxy channels use proxy connection parameters from the configuration, as a multicast
        /// provider (which also marks the channel multicast) or a plain proxy provider. Direct
        /// channels get a service built by DevCharacteristicsManager.
        /// </summary>
        private static ICameraServiceProvider CreateCameraServiceProvider(SecChannel chDef, CommonConfig config, RealTimeCameraChannel channel)
        {
            ICameraServiceProvider cameraService;
            if (chDef.IsProxyEnabled)
            {
                bool isMulticast = chDef.MulticastEnabled;
                var proxy = chDef.ExtractProxyConnectionParameters(config);
                if (isMulticast)
                {
                    cameraService = new MulticastCameraServiceProvider(proxy, chDef.ExtractSubStreamParameters());
                    channel.IsMulticast = true;
                }
                else
                {
                    cameraService = new ProxyCameraServiceProvider(proxy, chDef.ExtractSubStreamParameters());
                }
            }
            else
            {
                cameraService = DevCharacteristicsManager.Instance.ConstructCameraService(chDef);
            }
            return cameraService;
        }

        public IArchiveReader GetArchiveReader()
        {
            return null;
        }

        /// <summary>
        /// Creates and caches a channel on first request; later calls return the cached instance. A
        /// null result for an unknown id is cached too and returned on later calls.
        /// </summary>
        public RealTimeCameraChannel GetClientRealTimeCameraChannel(Guid channelId)
        {
            lock (_rtChannelsLocker)
            {
                if (!_rtChannels.ContainsKey(channelId))
                {
                    var channel = CreateRealTimeCameraChannel(channelId);
                    _rtChannels.Add(channelId, channel);
                }
                return _rtChannels[channelId];
            }
        }

        public RealTimeCameraChannel GetClientRealTimeCameraChannel(Guid channelId, User user)
        {
            throw new NotSupportedException();
        }

        public IRealTimeSystemEventsChannel RealTimeSystemEventsChannel
        {
            get { return _clientRealTimeSystemEventsChannel; }
        }

        public int[] K2Arr1
        {
            get { return null; }
        }

        public int[] K2Arr2 { get { return null; } }

        public void GetLocalAdminInfo(out string localName, out string localPassword)
        {
            localName = "root";
            localPassword = "";
        }

        /// <summary>
        /// Initializes global events for this user, then subscribes the UCM and FCM handlers under
        /// fixed subscriber ids through ConfigStorage.
        /// </summary>
        public void AfterClientCreated(OneTimeAuthInfo credentials)
        {
            bool _is_OEM_Variant = _clientBehaviour.IsWindowControlsVisible();
            ConfigStorage.InitGlobalEventsByClient(credentials.CurrentUserPassInfo, _is_OEM_Variant);

            ConfigStorage.SubscribeSystemEvent(new Guid("{E2D8E09D-ACDF-47CD-8D20-3D85DF66F377}"),
                typeof(ServerUcmMessageEvent), UcmEventHandler2);

            ConfigStorage.SubscribeSystemEvent(new Guid("{1C936486-784B-4FDD-9E30-3ECCB2A3E570}"),
                typeof(ServerFcmMessageEvent), FcmEventHandler2);
        }


        /// <summary>
        /// Re-initializes RT connections, then disposes every cached channel, logging each failure
        /// so one failure does not stop the others. The cache is emptied so later requests build
        /// new channels.
        /// </summary>
        public void BeforeClientClosed()
        {
            ClientModel.InitChannelsRTConnections();

            lock (_rtChannelsLocker)
            {
                foreach (var item in _rtChannels)
                {
                    try
                    {
                        item.Value.Dispose();
                    }
                    catch (Exception ex)
                    {
                        UserActionLogger.LogException(ex, "RTCC->Dispose in BeforeClientClosed");
                    }
                }
                _rtChannels.Clear();
            }
        }

        /// <summary>
        /// An existing subscription under the same id is removed first, so subscribing replaces it.
        /// A null handler only unsubscribes. The filter is the event type's GUID.
        /// </summary>
        public void SubscribeSystemEvent(Guid subscriberId, Type systemEventType, NewChannelEventEventHandler handler)
        {
            lock (SubscribersIdsForClientSystemEvents)
            {
                if (SubscribersIdsForClientSystemEvents.Contains(subscriberId))
                {
                    ConfigStorage.RealTimeSystemEventsChannel.UnsubscribeEvents(subscriberId);
                    SubscribersIdsForClientSystemEvents.Remove(subscriberId);
                }
                if (handler == null)
                    return;
                ConfigStorage.RealTimeSystemEventsChannel.SubscribeEvents(subscriberId,
                      new SystemEventsSubscriber(SelectedItems<Guid>.CreateSelective(systemEventType.GUID), handler));
                SubscribersIdsForClientSystemEvents.Add(subscriberId);
            }
        }

        /// <summary>
        /// The list is static, so this drops subscriptions made through any builder instance.
        /// </summary>
        public void UnsubscribeAllSystemEvents()
        {
            lock (SubscribersIdsForClientSystemEvents)
            {
                foreach (var subscriberId in SubscribersIdsForClientSystemEvents)
                {
                    ConfigStorage.RealTimeSystemEventsChannel.UnsubscribeEvents(subscriberId);
                }
                SubscribersIdsForClientSystemEvents.Clear();
            }
        }

        /// <summary>
        /// System events go through the client system events channel. Other events run as a command
        /// on their channel, which is created on demand; a null channel silently drops the event.
        /// </summary>
        public void GenerateCoreEventOnServer(CoreEvent coreEvent)
        {
            if (coreEvent.IsSystemEvent())
            {
                _clientRealTimeSystemEventsChannel.GenerateSystemEventOnServer(coreEvent);
                return;
            }
            var channel = GetClientRealTimeCameraChannel(coreEvent.ChannelId);
            if (channel != null)
            {
                channel.ExecCommand(new GenerateEventCommand(coreEvent), true);
            }
        }

        public bool IsReservedModeActivated { get { return false; } }

        /// <summary>
        /// Builds a new reader on each call from the injected archive services.
        /// </summary>
        public IArchiveEventsReader GetArchiveEventsReader()
        {
            return new ArchiveEventsReader(_archiveInfoService, _frameDecodingService, _archiveFramesReceiverFabric);
        }

        private void RaiseTranslationLicenceError()
        {
            // The delegate is copied to a local so a concurrent unsubscribe between the null check
            // and the call cannot null it.
            var handler = TranslationLicenceError;
            if (handler != null)
                handler();
        }
    }
}
