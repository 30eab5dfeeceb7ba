/*
 * Builds and sends a server-info reply for a messenger request. It reads this server's channels
 * from the config, keeps the enabled ones and computes a camera statistic for each. Channels whose
 * status is neither Ok nor ConnectionPending are counted as broken and listed by name. The counts
 * and names are sent with the server details, server id and request id over the bot connection
 * given at construction.
 */
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.Monitoring;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Linq;
using System.Threading.Tasks;

internal class ServerInfoRequestHandler : IMessengerRequestSender {
	private readonly ISingleServerConfigReader _singleServerConfigReader;
	private readonly IRtChannelsProvider _rtChannelsProvider;
	private readonly IMessengerBotConnector _botServiceConnection;
	private readonly ServerInfoProvider _serverInfoGetter;
	private readonly IVideoServerProvider _videoServerProvider;

	internal ServerInfoRequestHandler( ISingleServerConfigReader singleServerConfigReader,
									   ServerInfoProvider serverInfoGetter,
									   IRtChannelsProvider rtChannelsProvider,
									   IMessengerBotConnector botServiceConnection,
									   IVideoServerProvider videoServerProvider ) {
		_singleServerConfigReader = singleServerConfigReader;
		_rtChannelsProvider = rtChannelsProvider;
		_botServiceConnection = botServiceConnection;
		_videoServerProvider = videoServerProvider;
		_serverInfoGetter = serverInfoGetter;
	}

	/// <summary>
	/// Only the request id is taken from the request; the rest of the reply comes from this
	/// server's current state.
	/// </summary>
	public async Task SendMessengerRequestAsync( MessengerRequest request ) {
		await HandleServerInfoRequestAsync( request.RequestId );
	}

	private async Task HandleServerInfoRequestAsync( Guid requestId ) {
		SingleServerConfig singleServerConfig = _singleServerConfigReader.TryGetSingleServerConfig();
		var serverId = _singleServerConfigReader.TryGetServerId();
		var serverChannels = singleServerConfig.Config.GetServerChannels( serverId );

		ServerInfo serverInfo = _serverInfoGetter.CreateServerInfo();
		var brokenChannelNames = new System.Collections.Generic.List<string>();

		// The total counts enabled channels only, so disabled channels appear in neither the total
		// nor the broken list.
		var enabledChannels = serverChannels.Where( x => !x.IsDisabled )
											.ToList();

		// Pending connections count as healthy; for example, 5 enabled channels with one Ok, three
		// pending and one in any other status give BrokenChannelsCount 1 and TotalChannelsCount 5.
		foreach( CameraStatistic statistic in GetCamerasStatistic( enabledChannels ) ) {
			if( statistic.ConnectionStatus == CameraStatus.Ok ||
				statistic.ConnectionStatus == CameraStatus.ConnectionPending ) {
				continue;
			}

			brokenChannelNames.Add( statistic.Name );
		}

		var response = new ServerInfoResponse {
												  ChannelsInfo =
													  new ChannelsInfo {
																		   BrokenChannelsCount =
																			   brokenChannelNames.Count,
																		   TotalChannelsCount =
																			   enabledChannels.Count,
																		   BrokenChannelsName =
																			   brokenChannelNames
																	   },
												  ServerInfo = serverInfo,
												  ServerId = serverId,
												  RequestId = requestId
											  };

		await _botServiceConnection.SendServerInfoAsync( response );
	}

	private System.Collections.Generic.List<CameraStatistic> GetCamerasStatistic( System.Collections.Generic.IEnumerable<SecChannel> channels ) {
		var list = new System.Collections.Generic.List<CameraStatistic>();

		// One archive reader is fetched here and shared by the statistics of every channel in the
		// loop.
		ArchiveReader videoServerConfigurationManager =
			_videoServerProvider.ArchiveReader;

		foreach( SecChannel secChannel in channels ) {
			if( secChannel.IsDisabled ) {
				continue;
			}

			// The statistic combines the channel's config, archive data and real-time channel
			// state into one connection status for that camera.
			CameraStatistic cameraStatistic =
				CameraStatisticsBuilder.GetCameraStatistic( secChannel,
															videoServerConfigurationManager,
															_rtChannelsProvider );
			list.Add( cameraStatistic );
		}

		return list;
	}
}  // ServerInfoRequestHandler
