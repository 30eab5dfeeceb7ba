/*
 * Acts as a factory that maps a messenger request type to a fresh handler for that request. The
 * constructor stores the shared configuration, status, channel and frame services, and
 * OpenConnection passes them to a new handler on each call together with the bot connection for
 * that request. Real-time and archive frame handlers share one decoding frame provider, and
 * server-info requests get their own info provider built per call. An unrecognised type is logged
 * and then raised as an exception.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;

internal class MessengerRequestRouter : IService,
										IBotConnectionFactory {
	private readonly ICommonConfigReader _commonConfigReader;
	private readonly ISingleServerConfigReader _singleServerConfigReader;
	private readonly IRtChannelsProvider _realTimeChannelsProvider;
	/// <summary>
	/// A second config reader of the same type as the one above; only this one feeds
	/// ServerInfoFiller, while the other goes to the handlers.
	/// </summary>
	private readonly ISingleServerConfigReader _serverConfigReader;
	private readonly
		IServerStatusService
		_serverStatusService;

	private readonly IIpDevicePackInfo
		_ipDevicePackInfo;

	private readonly DaemonConnectionInfo
		_platformServicesProvider;

	private readonly IServerReserving _serverReserving;

	private readonly IVideoServerProvider
		_videoServerProvider;

	private readonly DecodingFrameProvider
		_decodingFrameProvider;

	private readonly ILicenseParametersReader
		_licenseParametersReader;

	public MessengerRequestRouter( ICommonConfigReader commonConfigReader,
								   ISingleServerConfigReader singleServerConfigReader,
								   IRtChannelsProvider realTimeChannelsProvider,
								   ISingleServerConfigReader serverConfigReader,
								   IServerStatusService serverStatusService,
								   IIpDevicePackInfo ipDevicePackInfo,
								   DaemonConnectionInfo platformServicesProvider,
								   IServerReserving serverReserving,
								   IVideoServerProvider videoServerProvider,
								   DecodingFrameProvider decodingFrameProvider,
								   ILicenseParametersReader licenseParametersReader ) {
		// These checks make a missing dependency fail when the router is constructed, naming the
		// parameter, rather than when the first request arrives.
		if( commonConfigReader == null ) {
			throw new ArgumentNullException( "commonConfigReader" );
		}

		if( singleServerConfigReader == null ) {
			throw new ArgumentNullException( "singleServerConfigReader" );
		}

		if( realTimeChannelsProvider == null ) {
			throw new ArgumentNullException( "realTimeChannelsProvider" );
		}

		if( serverConfigReader == null ) {
			throw new ArgumentNullException( "serverConfigReader" );
		}

		if( serverStatusService == null ) {
			throw new ArgumentNullException( "serverStatusService" );
		}

		if( ipDevicePackInfo == null ) {
			throw new ArgumentNullException( "ipDevicePackInfo" );
		}

		if( platformServicesProvider == null ) {
			throw new ArgumentNullException( "platformServicesProvider" );
		}

		if( serverReserving == null ) {
			throw new ArgumentNullException( "serverReserving" );
		}

		if( videoServerProvider == null ) {
			throw new ArgumentNullException( "videoServerProvider" );
		}

		if( decodingFrameProvider == null ) {
			throw new ArgumentNullException( "decodingFrameProvider" );
		}

		_commonConfigReader = commonConfigReader;
		_singleServerConfigReader = singleServerConfigReader;
		_realTimeChannelsProvider = realTimeChannelsProvider;
		_serverConfigReader = serverConfigReader;
		_serverStatusService = serverStatusService;
		_ipDevicePackInfo = ipDevicePackInfo;
		_platformServicesProvider = platformServicesProvider;
		_serverReserving = serverReserving;
		_videoServerProvider = videoServerProvider;
		_decodingFrameProvider = decodingFrameProvider;
		_licenseParametersReader = licenseParametersReader;
	}

	/// <summary>
	/// Every call returns a new handler, so handlers share no per-request state; only the bot
	/// connection differs between calls.
	/// </summary>
	public IMessengerRequestSender
		OpenConnection( string requestType,
						IMessengerBotConnector botServiceConnection ) {
		if( requestType == null ) {
			throw new ArgumentNullException( "requestType" );
		}

		// Matching is case-insensitive because the input is lowercased against lowercase
		// constants, so "GetArchiveFrame" becomes "getarchiveframe" and selects the archive
		// handler; the constants must stay lowercase for this to work.
		string normalizedRequestType = requestType.ToLowerInvariant();
		switch( normalizedRequestType ) {
		// The real-time and archive handlers receive the same decoding frame provider instance and
		// differ only in the handler class.
		case RequestTypes.RealTimeFrameRequestType:
			return new DecodingFrameHandler( _commonConfigReader,
											 _singleServerConfigReader,
											 botServiceConnection,
											 _decodingFrameProvider );
		case RequestTypes.ArchiveFrameRequestType:
			return new ArchiveFrameHandler( _commonConfigReader,
											_singleServerConfigReader,
											botServiceConnection,
											_decodingFrameProvider );
		case RequestTypes.ServerInfoRequestType:
			// The filler and provider are rebuilt on each server-info request, so each response
			// reads the current config and status.
			ServerInfoProvider serverInfoGetter =
				new ServerInfoProvider( new ServerInfoFiller( _serverConfigReader,
																_serverStatusService,
																_ipDevicePackInfo,
																_platformServicesProvider,
																_serverReserving ) );
			return new ServerInfoRequestHandler( _singleServerConfigReader,
												 serverInfoGetter,
												 _realTimeChannelsProvider,
												 botServiceConnection,
												 _videoServerProvider );
		// The failure is logged before the throw, so it is recorded even if the caller swallows
		// the exception.
		default:
			LoggerFactory.GetLogger( "MessengerBotService" )
				   .LogError( string.Format( "Unknown request type {0}",
											 requestType ) );
			throw new ArgumentOutOfRangeException( string.Format( "Unknown request type {0}",
																  requestType ) );
		}
	}
}
