/*
 * Implements IConfigStorageReceiver as a remote client. Every method builds a request from the
 * server URLs, the auth info and its own arguments, sets a timeout and runs the request. Queries
 * go through ServerExecutor.Execute, and its untyped result is cast to the expected type. Commands
 * go through ServerRequestExecutor.ExecuteCommand, whose returned exception, when not null, is
 * wrapped. In both cases failures reach callers as ConfigStorageException with the original error
 * as the inner exception.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using ConfigStorage.Common;
using ConfigStorage.Requests;

internal class ConfigStorageClient : IConfigStorageReceiver
{
	private readonly ServerUrls _url;
	private readonly AuthInfo _authInfo;
	private readonly int _timeout;

	/// <summary>
	/// The timeout goes to TimeoutMs, so it is in milliseconds; the default 1000 * 60 is 60000, one
	/// minute.
	/// </summary>
	public ConfigStorageClient( string url, AuthInfo authInfo, int timeout = 1000 * 60 )
	{
		_url = new ServerUrls( url );
		_authInfo = authInfo;
		_timeout = timeout;
	}

	public SingleServerConfig ReceiveSingleServerConfig( Guid serverId )
	{
		SingleServerConfig receiveSingleServerConfig;
		try
		{
			var request = new GetSingleServerConfigFromStorageRequest( _url, serverId, _authInfo );
			request.TimeoutMs = _timeout;
			// The cast is inside the try, so a reply of another type also surfaces as
			// ConfigStorageException rather than InvalidCastException.
			receiveSingleServerConfig = (SingleServerConfig) ServerExecutor.Execute( request );
		}
		catch ( Exception e )
		{
			throw new ConfigStorageException( string.Format( "Ошибка при получении GetServerConfig (serverId = {0}) на сервере", serverId ), e );
		}

		// A null reply passes the cast, so it is rejected here and this method never returns null.
		if ( receiveSingleServerConfig == null )
			throw new ConfigStorageException( string.Format( "Ошибка при получении GetServerConfig (serverId = {0}) на сервере: нуль", serverId ) );

		return receiveSingleServerConfig;
	}

	public ServerAttachmentStatus ReceiveServerAttachmentStatus( Guid serverId )
	{
		try
		{
			var request = new ServerAttachmentStatusRequest( _url, _authInfo, serverId );
			request.TimeoutMs = _timeout;
			// The status arrives wrapped in Box<ServerAttachmentStatus> and is unwrapped through
			// Value.
			var serverAttachmentStatus = (Box<ServerAttachmentStatus>) ServerExecutor.Execute( request );

			// This exception is thrown inside the try, so the catch below wraps it again: the
			// caller sees the message ending in (2), with this one as its inner exception.
			if ( serverAttachmentStatus == null )
				throw new ConfigStorageException( string.Format( "Ошибка при получении ReceiveIsServerDetachedFromStorage (serverId = {0}) на сервере", serverId ) );
			return serverAttachmentStatus.Value;
		}
		catch ( Exception e )
		{
			throw new ConfigStorageException(
				string.Format( "Ошибка при получении ReceiveIsServerDetachedFromStorage (serverId = {0}) на сервере (2)", serverId ),
				e );
		}
	}

	public void ResetAttachments()
	{
		// Unlike the other requests, this one is sent to the LocalUrl of ServerUrls and not to the
		// main URL.
		var deactivateStorageRequest = new DeactivateStorageRequest( _url.LocalUrl, _authInfo );
		deactivateStorageRequest.TimeoutMs = _timeout;
		// ExecuteCommand reports failure through its return value; a non-null exception becomes
		// the inner exception, and null means the command went through.
		var exception = ServerRequestExecutor.ExecuteCommand( deactivateStorageRequest );
		if ( exception != null )
			throw new ConfigStorageException( string.Format( "Ошибка при деактивации ЕХК на сервере" ), exception );
	}

	public void DeleteServerConfig( Guid storageId )
	{
		var activateStorageRequest = new ActivateStorageRequest( _url, _authInfo, storageId );
		activateStorageRequest.TimeoutMs = _timeout;
		var exception = ServerRequestExecutor.ExecuteCommand( activateStorageRequest );
		if ( exception != null )
			throw new ConfigStorageException( string.Format( "Ошибка при активации ЕХК на сервере" ), exception );
	}

	public void SendAttachSystemToStorage( CommonConfig attachableConfig )
	{
		// The whole CommonConfig travels in the request; MergeSystems calls this with the attached
		// system's config before it copies any plan files.
		var request = new AttachSystemToStorageRequest( _url, attachableConfig, _authInfo );
		request.TimeoutMs = _timeout;
		var exception = ServerRequestExecutor.ExecuteCommand( request );
		if ( exception != null )
			throw new ConfigStorageException( string.Format( "Ошибка при SendAttachSystemToStorage на сервере" ), exception );
	}

	public void SaveServerLicense( LicParams param, Guid serverId )
	{
		var request = new SaveServerLicenseToStorageRequest( _url, _authInfo, serverId, param);
		request.TimeoutMs = _timeout;
		var exception = ServerRequestExecutor.ExecuteCommand( request );
		if ( exception != null )
			throw new ConfigStorageException( string.Format( "Ошибка при сохранении лицензий (serverId = {0}) на сервере", serverId ), exception );
	}

	public void SaveServerPath( string jsonInfo, Guid serverId )
	{
		var request = new SaveClientsInfoToStorageRequest( _url, _authInfo, serverId, jsonInfo );
		request.TimeoutMs = _timeout;
		var exception = ServerRequestExecutor.ExecuteCommand( request );
		if ( exception != null )
			throw new ConfigStorageException( string.Format( "Ошибка при сохранении клиентской инфы (serverId = {0}) на сервере", serverId ), exception );
	}

	public Gardalor.ClientServer.RemoteClientControl.SystemRemoteClientsInfo ReceiveRemoteClientsInfo()
	{
		try
		{
			var request = new Gardalor.ClientServer.RemoteClientControl.SystemRemoteClientsInfoRequest( _url, _authInfo );
			request.TimeoutMs = _timeout;
			// No null check follows, so a null reply goes back to the caller as it is, unlike
			// ReceiveConfig, which rejects null.
			return (Gardalor.ClientServer.RemoteClientControl.SystemRemoteClientsInfo) ServerExecutor.Execute( request );
		}
		catch ( Exception e )
		{
			throw new ConfigStorageException( string.Format( "Ошибка при получении списка подключенных клиентов" ), e );
		}
	}

	public DateTimeLabel ReceiveDateTimeLabel()
	{
		try
		{
			var request = new GetStorageDateTimeLabelRequest( _url, _authInfo );
			request.TimeoutMs = _timeout;
			// As with the clients list, a null label is returned without an error.
			return (DateTimeLabel) ServerExecutor.Execute( request );
		}
		catch ( Exception e )
		{
			throw new ConfigStorageException( string.Format( "Ошибка при получении текущего времени на сервере" ), e );
		}
	}

	public void SetServerStatus( Guid serverId, int port )
	{
		var request = new SaveServerPortRequest( _url, serverId, port, 0, _authInfo );
		request.TimeoutMs = _timeout;
		var exception = ServerRequestExecutor.ExecuteCommand( request );
		// The localized message does not include serverId or port, so only the inner exception
		// carries the details.
		if ( exception != null )
			throw new ConfigStorageException( Localization.Strings.ConfigStorage.Errors.ErrorChangePort, exception );
	}

	public void SaveVideowallConfig( Gardalor.ClientServer.Videowall.VideowallConfig config )
	{
		var request = new SaveVideowallConfigRequest( _url, config, _authInfo );
		request.TimeoutMs = _timeout;
		var exception = ServerRequestExecutor.ExecuteCommand( request );
		if ( exception != null )
			throw new ConfigStorageException( Localization.Strings.ConfigStorage.Errors.ErrorSaveVideowallConfig, exception );
	}

	public void SaveServerFile( byte[] image, Guid imageId )
	{
		// The bytes are stored under imageId; MergeSystems passes the same plan ImageId it used
		// for ReceiveServerFile, so the file keeps its identifier in the target storage.
		var request = new SavePlanRequest( _url, _authInfo, imageId, image );
		request.TimeoutMs = _timeout;
		var exception = ServerRequestExecutor.ExecuteCommand( request );
		if ( exception != null )
			throw new ConfigStorageException( Localization.Strings.ConfigStorage.Errors.ErrorSavePlan, exception );
	}

	public CommonConfig ReceiveConfig()
	{
		CommonConfig attachedConfig;
		try
		{
			var request = new GetFullConfigRequest( _url, _authInfo );
			request.TimeoutMs = _timeout;
			attachedConfig = (CommonConfig) ServerExecutor.Execute( request );
		}
		catch ( Exception ex )
		{
			throw new ConfigStorageException( Localization.Strings.ConfigStorage.Errors.ErrorGetConfig, ex );
		}

		// Null gets its own localized error, so when the attached accessor is this class, the null
		// check in MergeSystems never fires.
		if ( attachedConfig == null )
			throw new ConfigStorageException( Localization.Strings.ConfigStorage.Errors.GetConfigIsNull );

		return attachedConfig;
	}

	public StorageStatus ReceiveStorageStatus()
	{
		StorageStatus status;
		try
		{
			var request = new GetStorageStatusRequest( _url, _authInfo );
			// The status query is capped at 15 seconds whatever the client timeout is: with the
			// default 60000 ms it waits 15000 ms, while a client built with 5000 ms keeps 5000 ms.
			request.TimeoutMs = Math.Min( _timeout, 15 * 1000 );
			status = (StorageStatus) ServerExecutor.Execute( request );
		}
		catch ( Exception ex )
		{
			throw new ConfigStorageException( Localization.Strings.ConfigStorage.Errors.ErrorGetStorageStatus, ex );
		}

		if ( status == null )
			throw new ConfigStorageException( Localization.Strings.ConfigStorage.Errors.StorageStatusIsNull );

		return status;
	}

	public byte[] ReceiveServerFile( Guid imageId )
	{
		byte[] imageData;
		try
		{
			var request = new GetPlanRequest( _url, _authInfo, imageId );
			request.TimeoutMs = _timeout;
			imageData = (byte[]) ServerExecutor.Execute( request );
		}
		catch ( Exception e )
		{
			throw new ConfigStorageException( Localization.Strings.ConfigStorage.Errors.ErrorGetPlan, e );
		}

		// Only null is rejected; an empty byte array is returned as a valid file.
		if ( imageData == null )
			throw new ConfigStorageException( Localization.Strings.ConfigStorage.Errors.ErrorPlanIsNull );

		return imageData;
	}

	public CommonConfigInfo ReceiveStorageCommonConfigInfo()
	{
		CommonConfigInfo commonConfigInfo;
		try
		{
			var request = new GetStorageCommonConfigInfoRequest( _url, _authInfo );
			request.TimeoutMs = _timeout;
			commonConfigInfo = (CommonConfigInfo) ServerExecutor.Execute( request );
		}
		catch ( Exception e )
		{
			throw new ConfigStorageException( "Не удалось получить CommonConfigInfo", e );
		}

		if ( commonConfigInfo == null )
			throw new ConfigStorageException( "Ошибка при получении ReceiveStorageCommonConfigInfo на сервере: нуль" );

		return commonConfigInfo;
	}

	public Gardalor.ClientServer.Videowall.VideowallConfig ReceiveVideowallConfig()
	{
		Gardalor.ClientServer.Videowall.VideowallConfig config;
		try
		{
			var request = new GetVideowallConfigRequest( _url, _authInfo );
			request.TimeoutMs = _timeout;
			config = (Gardalor.ClientServer.Videowall.VideowallConfig) ServerExecutor.Execute( request );
		}
		catch ( Exception e )
		{
			throw new ConfigStorageException( Localization.Strings.ConfigStorage.Errors.ErrorGetVideowallConfig, e );
		}

		// Because null is an error here, MergeSystems never forwards a null videowall config from
		// this client; it logs the exception and skips that step.
		if ( config == null )
			throw new ConfigStorageException( Localization.Strings.ConfigStorage.Errors.ErrorVideowallConfigIsNull );

		return config;
	}
}
