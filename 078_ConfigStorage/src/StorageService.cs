/*
 * Keeps the storage location (URL, storage ID and credentials) in a file through CycledFileKeeper
 * and builds ConfigStorageClient instances from it. Saving checks configure rights against the
 * current single-server config, writes the file and then calls the registered handler. Creating an
 * accessor compares this server's ID with the saved storage ID. When they match, the client
 * targets the local server URL; otherwise it uses the saved URL.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Util;
using ConfigStorage.StorageProviding;

/// <summary>
/// Хранит доступ к ЕХК и создаёт клиентов для её конфигурирования
/// </summary>
public class StorageService : IService, IStorageService
{
	private readonly CycledFileKeeper<StorageInfo> _storageUrlKeeper;
	private readonly ISingleServerConfigReader _singleServerConfigReader;
	/// <summary>
	/// This holds a single delegate that may be null; SetStorageChangedHandler replaces it rather
	/// than adding to it.
	/// </summary>
	private System.Action _serverNameChangedListeners;

	public System.Action GetStorageChangedHandler()
	{
		return this._serverNameChangedListeners;
	}

	public void SetStorageChangedHandler( System.Action value )
	{
		this._serverNameChangedListeners = value;
	}

	private readonly IMcLogger _logger = LoggerHub.ConfigStorageServerLogger;

	public StorageService( ISingleServerConfigReader singleServerConfigReader )
	{
		_singleServerConfigReader = singleServerConfigReader;
		_storageUrlKeeper = new CycledFileKeeper<StorageInfo>( ConfigStoragePaths.StorageInfoFilePath, LoggerHub.ConfigStorageServerLogger, false, false );
	}

	public void SaveStorageInfo( AuthInfo authInfo, StorageInfo storageInfo )
	{
		var singleServerConfig = _singleServerConfigReader.TryGetSingleServerConfig();
		// Rights are checked only when a single-server config exists; without one, any authInfo
		// may save the location.
		if ( singleServerConfig != null && !ConfigExtensions.CanConfigure( singleServerConfig.Config, authInfo) )
			throw new ConfigStorageAuthException( string.Format( "User {0} has no access rigths to configure (ModifyStorageLocation)", authInfo ) );

		_logger.LogInfo( string.Format( "Сохраняем доступ к ЕХК. Url: {0}, StorageId: {1}.", storageInfo.StorageUrl, storageInfo.StorageId ) );

		// TrySaveData reports failure only through its bool result, which is logged and turned
		// into ConfigStorageException.
		if ( !_storageUrlKeeper.TrySaveData( storageInfo ) )
		{
			_logger.LogInfo( "Ошибка при сохранении storageInfo" );
			throw new ConfigStorageException( "Failed to save storage info" );
		}

		// Listeners are notified only when a non-empty URL was given, so clearing the location to
		// an empty URL raises no change event. They are called only after the save succeeded.
		if ( storageInfo.StorageUrl != string.Empty )
		{
			var handler = GetStorageChangedHandler();
			if ( handler != null )
				handler(); 
		}
	}

	public StorageInfo GetStorageInfo()
	{
		StorageInfo storageInfo;
		// If the read fails, the failure is logged and a default StorageInfo with empty
		// credentials, an empty URL and Guid.Empty is returned, so callers never get null.
		if ( _storageUrlKeeper.TryGetData( out storageInfo ) )
			return storageInfo;
		_logger.LogInfo( "Ошибка при чтении storageInfo" );

		return new StorageInfo( AuthInfo.CreateFromStrings( "", "" ), String.Empty, Guid.Empty );
	}

	public bool IsStorageAttached()
	{
		var serverId = _singleServerConfigReader.TryGetServerId();
		var storageId = GetStorageInfo().StorageId;

		// The storage counts as attached when the saved storage ID equals this server's own ID.
		if ( serverId.Equals( storageId ) ) return true;
		return false;
	}

	public IConfigStorageReceiver CreateServerAccessorForStorageConfiguring()
	{
		var authInfo = GetStorageInfo().StorageAuthInfo;
		return CreateServerAccessor( authInfo );
	}

	public IConfigStorageReceiver CreateServerAccessorForStorageConfiguring( AuthInfo authInfo)
	{
		return CreateServerAccessor( authInfo );
	}

	public IConfigStorageReceiver CreateServerAccessorForStorageConfiguring( AuthInfo authInfo, string testUrl )
	{
		// testUrl is used directly, skipping both the saved storage info and the local-URL check.
		return new ConfigStorageClient( testUrl, authInfo );
	}

	private IConfigStorageReceiver CreateServerAccessor( AuthInfo authInfo )
	{
		string url;
		var attachedServerId = _singleServerConfigReader.TryGetServerId();
		var storageId = GetStorageInfo().StorageId;
		// GetStorageInfo is called again in each branch instead of reusing one result.
		if ( !attachedServerId.Equals(storageId) )
		{
			url = GetStorageInfo().StorageUrl;
		}
		else
		{
			var localUrl = GetStorageInfo().StorageUrl;
			// Only the port of the saved URL is kept: a saved URL with port 9000 gives the local
			// server URL on 9000, and an empty URL gives 8080, which is also the fallback passed
			// to GetPortFromUrl.
			int serverPort = string.IsNullOrEmpty(localUrl)
				? 8080
				: UrlHelper.GetPortFromUrl( localUrl, 8080 );
			url = ServerEndpoints.GetLocalServerUrl( serverPort );
		}

		// Every accessor created here uses the client's default one-minute timeout.
		return new ConfigStorageClient( url, authInfo );
	}
}
