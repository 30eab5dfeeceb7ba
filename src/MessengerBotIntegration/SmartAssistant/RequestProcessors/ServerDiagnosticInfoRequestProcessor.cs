/*
 * Builds one server's diagnostic snapshot: its channel health, its general server info and its id.
 * All the work happens during validation, and the finished response is stored in a field.
 * Processing then only returns that field. The snapshot counts enabled channels, builds a
 * statistic for each through the archive reader and real-time channel provider, and lists by name
 * those whose status is neither Ok nor Disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Monitoring;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.Config;

namespace MessengerBotIntegration.SmartAssistant.RequestProcessors
{
    /// <summary>
    /// The registration flags mark this processor as needing no auth, config or license, which
    /// matches the default auth info the request is built with.
    /// </summary>
    [RequestProcessorRegInfo(NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
    internal class ServerDiagnosticInfoRequestProcessor : SingleObjectRequestProcessor<ServerDiagnosticInfoRequest, ServerInfoResponse>
    {
        private readonly IVideoServerProvider _videoServerProvider;
        private readonly ISingleServerConfigReader _singleServerConfigReader;
        private readonly IRtChannelsProvider _rtChannelsProvider;
        private readonly IAvailabilityStatus _serverStatusService;
        private readonly IpDevicePackInfo _ipDevicePackInfo;
        private readonly DaemonConnectionInfo _platformServicesProvider;
        private readonly IServerReserving _serverReserving;
        private readonly ILicenseParametersReader _licenseParametersReader;
        /// <summary>
        /// Filled by _ValidateRequestSafe and read by ProcessAndGetResult; it stays null until a
        /// validation succeeds.
        /// </summary>
        private ServerInfoResponse _serverDiagnosticInfoResponse;

        public ServerDiagnosticInfoRequestProcessor(IVideoServerProvider videoServerProvider, 
            ISingleServerConfigReader singleServerConfigReader, 
            IRtChannelsProvider rtChannelsProvider, 
            IAvailabilityStatus serverStatusService, IpDevicePackInfo ipDevicePackInfo,
            DaemonConnectionInfo platformServicesProvider, 
            IServerReserving serverReserving,
            ILicenseParametersReader licenseParametersReader)
        {
            _videoServerProvider = videoServerProvider;
            _singleServerConfigReader = singleServerConfigReader;
            _rtChannelsProvider = rtChannelsProvider;
            _serverStatusService = serverStatusService;
            _ipDevicePackInfo = ipDevicePackInfo;
            _platformServicesProvider = platformServicesProvider;
            _serverReserving = serverReserving;
            _licenseParametersReader = licenseParametersReader;
        }

        /// <summary>
        /// Returns a failure as an exception object instead of throwing it, and returns null on
        /// success. The response must be built here, before ProcessAndGetResult runs, because that
        /// method only hands back the stored field.
        /// </summary>
        protected override Exception _ValidateRequestSafe(ServerDiagnosticInfoRequest request)
        {
            try
            {
                // If the config reader gives back no config, the resulting exception falls into
                // the catch below and is returned like any other failure.
                var channelsConfig = _singleServerConfigReader.TryGetSingleServerConfig().Config.ChannelsConfig;

                var channelsInfo = GetChannelsInfo(channelsConfig);
               
                var serverInfo = GetServerInfoGetter().CreateServerInfo();

                var serverId = _singleServerConfigReader.TryGetServerId();

                _serverDiagnosticInfoResponse = new ServerInfoResponse
                {
                    ChannelsInfo = channelsInfo,
                    ServerInfo = serverInfo,
                    ServerId = serverId
                };
                
            }
            catch (Exception ex)
            {
                // The field keeps its previous value here, so a failed validation does not
                // overwrite an earlier response.
                return ex;
            }

            return null;
        }

        protected override ServerInfoResponse ProcessAndGetResult(ServerDiagnosticInfoRequest request)
        {
            // No work is done here; the result is whatever the last successful validation stored.
            return _serverDiagnosticInfoResponse;
        }

        /// <summary>
        /// A new provider and filler are composed on each call from the injected services, so
        /// nothing is cached between requests.
        /// </summary>
        private ServerInfoProvider GetServerInfoGetter()
        {
            return new ServerInfoProvider(
                new ServerInfoFiller(
                    _singleServerConfigReader,
                    _serverStatusService,
                    _ipDevicePackInfo,
                    _platformServicesProvider, 
                    _serverReserving));
        }

        private ChannelsInfo GetChannelsInfo(ChannelsConfig channelsConfig)
        {
            List<string> brokenChannels = new List<string>();
            // Disabled channels are dropped up front, so TotalChannelsCount counts only enabled
            // channels. For example, with 6 configured channels of which 1 is disabled, the total
            // is 5.
            List<SecChannel> activeChannels = channelsConfig.SecChannels.Where(x => !x.IsDisabled).ToList();

            var channelsStatusInfoForAllServer = GetCamerasStatistic(activeChannels);
            foreach (var channelStatusInfo in channelsStatusInfoForAllServer)
            {
                // A channel counts as broken for any status other than Disabled or Ok. For
                // example, if 2 of 5 enabled channels report another status, BrokenChannelsCount
                // is 2 and TotalChannelsCount is 5, and the list holds those 2 names.
                if (channelStatusInfo.ConnectionStatus != CameraStatus.Disabled &&
                    channelStatusInfo.ConnectionStatus != CameraStatus.Ok)
                {
                    brokenChannels.Add(channelStatusInfo.Name);
                }
            }
            

            return new ChannelsInfo
            {
                BrokenChannelsCount = brokenChannels.Count,
                TotalChannelsCount = activeChannels.Count,
                BrokenChannelsName = brokenChannels
            };
        }

        private List<CameraStatistic> GetCamerasStatistic(IEnumerable<SecChannel> channels)
        {
            var statisticInfo = new List<CameraStatistic>();
            
            // The archive reader is read once and shared by every channel's statistic in this
            // pass.
            ArchiveReader videoServer = _videoServerProvider.ArchiveReader;

            foreach (var channel in channels)
            {
                // Disabled channels are skipped here as well, so a caller that passes an
                // unfiltered list still gets statistics for enabled channels only.
                if (!channel.IsDisabled)
                {
                    var cameraStatistic = CameraStatisticsBuilder.GetCameraStatistic(channel, videoServer, _rtChannelsProvider);

                    statisticInfo.Add(cameraStatistic);
                }

            }

            return statisticInfo;
        }
    }
}
