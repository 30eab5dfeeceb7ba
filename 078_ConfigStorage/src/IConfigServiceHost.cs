using Gardalor;
using Gardalor.ConfigProviding;

internal interface IConfigServiceHost : IService
{
	ISingleServerConfigReader SingleServerConfigReader
	{
		get;
	}

	ISingleServerConfigWriter SingleServerConfigStore
	{
		get;
	}

	IStorageService StorageService
	{
		get;
	}

	/// <summary>
	/// The backup of the store's configuration this server keeps (ConfigService); set by Initialize.
	/// </summary>
	IConfigStorageService ConfigStorageService
	{
		get;
	}

	DisabledFeaturesInfo DisabledFeaturesInfo
	{
		get;
	}

	/// <summary>
	/// Gives this server a new id (stored) when its single-server config holds none.
	/// </summary>
	FallbackSettingsReader ServerIdProvider
	{
		get;
	}

	/// <summary>
	/// Must be called before SingleServerConfigReader is used.
	/// </summary>
	void Initialize(IConfigStorageService configStorageService, ServerProvidingWorker storageSyncProcessor);
}
