/*
 * Handles a WebSocket command that adds an analytics camera to this server's configuration as a
 * channel, and removes that channel again when the processor is released. ProcessCommandAsync
 * first requires the server to be a video server and the camera to be authorized by the remote
 * analytics provider; either failure sends an error and closes the connection. It then takes a
 * static semaphore shared by every instance, drops any channel already holding the camera id,
 * builds a new channel from the camera info, saves the config through the config storage client
 * and polls the re-read config until the change shows. ReleaseAsync repeats the removal path for
 * the camera this instance created.
 */
#region using...

using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Network.WebSockets.Utility;
using Gardalor.Util.TaskUtility;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.WebSockets;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using Gardalor.VideoAnalyticsServer;
using Gardalor.ClientServer;
using Gardalor.ClientServer.WebSockets;

#endregion

namespace Gardalor.Network.WebSockets.Dto
{
    /// <summary>
    /// Only one edit-save-poll cycle runs at a time across all instances, because
    /// _configApplyingSemaphore is static.
    /// </summary>
    [CommandTypeAttribute(CommandType.CreateVideoAnalyticsServerCamera)]
    internal class CreateVideoAnalyticsServerCameraCommandProcessor : BaseCommandProcessor<CreateVideoAnalyticsServerCameraCommand>
    {
        public CreateVideoAnalyticsServerCameraCommandProcessor
            (ConnectionController connectionController
            , CommandResponseFactory commandResponseFactory
            , ISingleServerConfigReader singleServerConfigReader
            , RemoteVideoAnalyticsServerProvider remoteVideoAnalyticsServerProvider
            , VideoServerProvider videoServerProvider)
            : base
                (connectionController
                , commandResponseFactory)
        {
            _singleServerConfigReader = singleServerConfigReader;
            _remoteVideoAnalyticsServerProvider = remoteVideoAnalyticsServerProvider;
            _videoServerProvider = videoServerProvider;
        }

        /// <summary>
        /// On success the client gets an empty success message; any exception after the role and
        /// authorization checks is logged and returned as an error message, and the connection is
        /// not closed in that case.
        /// </summary>
        protected override async Task ProcessCommandAsync(CreateVideoAnalyticsServerCameraCommand command)
        {
            // Set only after WaitAsync completes, so the finally block releases the semaphore only
            // when this call actually holds it; the early returns above happen before it is taken.
            var semaphoreAcquired = false;
            try
            {
                try
                {
                    if (!_videoServerProvider.IsVideoServer())
                    {
                        await DropConnectionAsync("Attempt to create camera on archive server", WebSocketCloseStatus.InvalidMessageType, command);
                        return;
                    }

                    var authInfo = ConnectionController.GetAuthInfo();
                    // The request carries the camera id and every key in AnalystsSettings, not
                    // only the attached analysts used later in ConvertToSecChannel.
                    var result = await TryAuthorizeAtBalancerServerAsync(command.CameraInfo, authInfo);

                    if (!result)
                    {
                        await DropConnectionAsync
                            ("Access denied"
                            , WebSocketCloseStatus.PolicyViolation
                            , command
                            );

                        return;
                    }

                    var cameraId = (command.CameraInfo).CameraId;
                    await _configApplyingSemaphore.WaitAsync();
                    semaphoreAcquired = true;
                    var config = (_singleServerConfigReader.TryGetSingleServerConfig().Config);

                    // A camera id already present is removed and saved first, then the method
                    // waits until it disappears and re-reads the config, so the new channel is
                    // added to the config as the server now holds it rather than to the edited
                    // copy.
                    if (config.ChannelsConfig.HasSecChannel(cameraId))
                    {
                        RemoveSecChannel(config, cameraId);

                        await ApplyConfigAsync(config);

                        await WaitForCameraExistsInConfigAsync(cameraId, false);

                        config = (_singleServerConfigReader.TryGetSingleServerConfig().Config);
                    }
                    var secChannel = ConvertToSecChannel(command.CameraInfo);

                    AddSecChannelToConfig(secChannel, config);

                    await ApplyConfigAsync(config);

                    await WaitForCameraExistsInConfigAsync(secChannel.Id, true);

                    // Recorded only after the channel is confirmed in the config, so ReleaseAsync
                    // removes nothing when creation failed partway.
                    _createdCameraId = secChannel.Id;
                    var cr = CommandResponseFactory.CreateEmptySuccessMessage(command);
                    await ConnectionController.SendResponseAsync(cr);
                }
                catch (Exception ex)
                {
                    AnalyticsLoggers.AnalyticsServerLogger.LogException(ex, @"Ошибка при добавлении камеры на сервер аналитики. (F1DF3CB6-6700-4D2F-8071-6B753AEA38F2)");
                    var v = CommandResponseFactory.CreateErrorMessage(ex.Message, command);
                    await ConnectionController.SendResponseAsync(v);
                }
            }
            finally
            {
                if (semaphoreAcquired)
                    _configApplyingSemaphore.Release();
            }
        }

        /// <summary>
        /// Runs the removal only on a video server and only when this instance created a camera; a
        /// Guid.Empty id means nothing was created.
        /// </summary>
        public override async Task ReleaseAsync()
        {
            if (!_videoServerProvider.IsVideoServer())
                return;

            if (_createdCameraId == Guid.Empty)
                return;

            await RemoveSecChannelAsync((_createdCameraId));
        }

        /// <summary>
        /// The error response is sent before the socket is closed so the client receives the
        /// reason; the same message is logged and used as the close description.
        /// </summary>
        private async Task DropConnectionAsync
            (string message
            , WebSocketCloseStatus status
            , BaseClientCommand command)
        {
            var response = CommandResponseFactory.CreateErrorMessage(message, command.CommandType);
            AnalyticsLoggers.AnalyticsServerLogger.LogError(message);
            await ConnectionController.SendResponseAsync(response);
            await ConnectionController.CloseConnectionAsync(status, message);
        }

        private async Task<bool> TryAuthorizeAtBalancerServerAsync(AnalyticsCameraInfo analyticsCameraInfo, Gardalor.AuthInfo authInfo)
        {
            return await _remoteVideoAnalyticsServerProvider.TryAuthorizeAsync(new AnalyticsServerRequest
            {
                CameraId = analyticsCameraInfo.CameraId,
                AnalystIds = analyticsCameraInfo.AnalystsSettings.Keys.ToList()
            }, authInfo);
        }

        /// <summary>
        /// Unlike ProcessCommandAsync, failures here are only logged, since there is no command to
        /// answer. The config is saved and polled even when the channel is already absent, and the
        /// poll then ends at once.
        /// </summary>
        private async Task RemoveSecChannelAsync(Guid cameraId)
        {
            try
            {
                await _configApplyingSemaphore.WaitAsync();
                var config = (_singleServerConfigReader.TryGetSingleServerConfig().Config);

                if (config.ChannelsConfig.HasSecChannel(cameraId))
                {
                    RemoveSecChannel(config, cameraId);
                }

                await ApplyConfigAsync(config);

                await WaitForCameraExistsInConfigAsync(cameraId, false);
            }
            catch (Exception ex)
            {
                AnalyticsLoggers.AnalyticsServerLogger.LogException(ex, @"Не смогли удалить камеру после разрыва соединения. (1CF862FD-203E-48E6-88D4-1502482F4928)");
            }
            finally
            {
                _configApplyingSemaphore.Release();
            }
        }

        /// <summary>
        /// The channel is removed from the channels config, the modified channels config is set
        /// back on the common config, and its server binding is removed, followed by a change
        /// notification.
        /// </summary>
        private void RemoveSecChannel(CommonConfig commonConfig, Guid cameraId)
        {
            var channelsConfig = commonConfig.ChannelsConfig;
            channelsConfig.RemoveSecChannel(cameraId);
            commonConfig.SetChannelsConfig(channelsConfig);
            commonConfig.ChannelsBindings.Remove(cameraId);
            commonConfig.NotifyChannelsConfigChanged(null);
        }

        /// <summary>
        /// Locates this server's entry in the config by the id from the reader, builds its URLs for
        /// the current network protocol and saves the whole config through a
        /// ConfigStorageServerClient using the current auth info.
        /// </summary>
        private async Task ApplyConfigAsync(CommonConfig config)
        {
            var authInfo = Gardalor.AuthInfo.GetCurrent();
            var networkProtocol = NetworkProtocolProvider.GetNetworkProtocol();
            var serverId = _singleServerConfigReader.TryGetServerId();
            var serverAtConfig = config.Servers.FirstOrDefault(server => server.Id == serverId);
            var serverUrls = serverAtConfig.GetServerUrls(networkProtocol);
            var provider = new ConfigStorageServerClient(serverUrls, authInfo);

            // SaveConfig is synchronous, so it is run through the long-running task launcher and
            // awaited instead of blocking the calling thread.
            await TaskLauncher.RunLongRunningTaskAsync(() =>
            {
                provider.SaveConfig(config);

            }, @"Error while saving config. (BF490440-7E4B-478E-A2D0-37F80958E700)");
        }

        /// <summary>
        /// Puts the channel under the root object, binds it to this server and grants the first
        /// user group configure, real-time and archive rights before the integrity check;
        /// Enumerable.First throws when UserGroups is empty.
        /// </summary>
        private void AddSecChannelToConfig(SecChannel secChannel, CommonConfig config)
        {
            SecObject rootSecObject = config.ChannelsConfig.RootSecObject;
            var userGroup = config.UserGroups.First();
            var serverId = _singleServerConfigReader.TryGetServerId();
            config.ChannelsConfig.AddChannel(rootSecObject, secChannel);
            config.NotifyChannelsConfigChanged(null);
            config.BindChannelToServer(secChannel.Id, serverId);
            config.AllowChannelToConfigure(secChannel.Id, userGroup);
            config.AllowRTchannel(secChannel.Id, userGroup);
            config.AllowArchiveChannel(secChannel.Id, userGroup);
            config.CheckConfigIntegrityAndFixIfCan();
        }

        /// <summary>
        /// Builds a channel with fixed local values (loopback IP, default user login, archive off)
        /// and copies stream, analyst, motion detection and perspective settings from the camera
        /// info where they are present.
        /// </summary>
        private SecChannel ConvertToSecChannel(AnalyticsCameraInfo cameraInfo)
        {
            var streamType = cameraInfo.StreamSettings.StreamType;

            var secChannel = new SecChannel
            {
                DevTypeId = Guid.Parse(CloudProxyCameraDevTypeId),
                Id = cameraInfo.CameraId,
                Ip = "127.0.0.1",
                Login = (Gardalor.AuthInfo.GetDefault().UserName),
                Name = "VideoAnalyticsServerCamera",
                AnalyzeTemp = cameraInfo.AnalyzeTemp,
                AnalyseStreamType = streamType,
                UseAnalysts = true,
                ArchiveEnabled = false,
                IsUseAnalyzeTemp = true,
                IsMotionDetectorEnabled = false,
                PerspectiveEnable = false,
            };

            if (cameraInfo.StreamSettings != null)
            {
                var streamSettings = new ChannelStreamSettings(cameraInfo.StreamSettings);
                // Settings are stored under the same stream type that the channel analyses, and
                // rotation mode is applied to that entry.
                secChannel.StreamsSettings[streamType] = (streamSettings);
                secChannel.StreamsSettings[streamType].RotationMode = (cameraInfo.StreamRotationMode);
            }

            if (cameraInfo.AnalystsSettings != null)
            {
                // Analysts come from AttachedAnalystsForEditing, while their settings are looked
                // up by the same id in AnalystsSettings, so each attached id is expected to have
                // an entry there.
                foreach (var analystId in cameraInfo.AttachedAnalystsForEditing)
                {
                    // Ids in IgnoredAnalystIds and this one inline id are skipped, so they get
                    // neither a module entry nor settings on the channel.
                    if ((IgnoredAnalystIds).Contains(analystId)
                        || analystId == Guid.Parse("62389AA2-1481-4278-BB15-AC4996BF4418"))
                        continue;

                    var analystSettings = cameraInfo.AnalystsSettings[analystId];
                    (secChannel.AnalyticModules).Add(analystId);
                    (secChannel.AnalystsSettings).Add(analystId, analystSettings);
                }
            }
            // Without motion detection settings the detector stays disabled from the initializer
            // above.
            if (cameraInfo.MotionDetectionSettings != null)
            {
                secChannel.MdConfigMode = cameraInfo.MotionDetectionSettings.ConfigurationMode;
                secChannel.IsMotionDetectorEnabled = (cameraInfo.MotionDetectionSettings.IsEnabled);
                secChannel.MotionStartEndEventEnabled = (cameraInfo.MotionDetectionSettings.StartEndEventEnabled);
                secChannel.IsCamMDEnabled = (cameraInfo.MotionDetectionSettings.IsCameraMotionDetectorUsed);

                foreach (var detectingZone in cameraInfo.MotionDetectionSettings.DetectingZones)
                {
                    (secChannel).AddZone(detectingZone);
                }
            }

            // Perspective is enabled only when settings are supplied, overriding the false set in
            // the initializer.
            if (cameraInfo.PerspectiveSettings != null)
            {
                secChannel.PerspectiveEnable = true;
                secChannel.PerspectiveSettings = cameraInfo.PerspectiveSettings;
            }

            return secChannel;
        }

        /// <summary>
        /// Polls until the re-read config's presence check equals exist, for example until the
        /// camera appears when exist is true. Each round waits 2_000 ms before checking the 20_000
        /// limit through TimeoutHelper, and expiry throws, which ProcessCommandAsync turns into an
        /// error response.
        /// </summary>
        private async Task WaitForCameraExistsInConfigAsync(Guid cameraId, bool exist)
        {
            var start = DateTime.UtcNow;
            var timeToStartAnalytics = 20_000;
            while ((_singleServerConfigReader.TryGetSingleServerConfig().Config.ChannelsConfig.HasSecChannel(cameraId)) != exist)
            {
                await Task.Delay(2_000);
                if (TimeoutHelper.IsTimeoutExpired(DateTime.UtcNow, ref start, (timeToStartAnalytics)))
                    throw new Exception("Истёк таймаут добавления камеры. (2C4B61C4-BC86-45B6-A0B7-EB0507E70522)");
            }
        }

        /// <summary>
        /// Stays Guid.Empty until a creation completes in ProcessCommandAsync.
        /// </summary>
        private Guid _createdCameraId = Guid.Empty;
        private const string CloudProxyCameraDevTypeId = "7B5D4376-F650-4A9B-8A53-C4157A5A0FA1";
        private static readonly List<Guid> IgnoredAnalystIds = new List<Guid> { Guid.Parse("BB3B38A2-22D4-41B1-A577-32F2CF109F2B") };
        /// <summary>
        /// Static with a count of one, so config edits from all processors in the process are
        /// serialized.
        /// </summary>
        private static SemaphoreSlim _configApplyingSemaphore = new SemaphoreSlim(1, 1);
        private readonly ISingleServerConfigReader _singleServerConfigReader;
        private readonly RemoteVideoAnalyticsServerProvider _remoteVideoAnalyticsServerProvider;
        private readonly VideoServerProvider _videoServerProvider;
    }
}
