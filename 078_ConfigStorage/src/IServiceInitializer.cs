using Gardalor;

internal interface IServiceInitializer : IService
{
	/// <summary>
	/// The store's writer and reader (one StorageReader); null until Initialize runs.
	/// </summary>
	IConfigStorageWriter StorageAccess
	{
		get;
	}

	IConfigStorageReader StorageStatus
	{
		get;
	}

	/// <summary>
	/// Receives the shared service, the connection tracker, the licence guard and the
	/// disabled-features info that the service works with.
	/// </summary>
	void Initialize(IConfigStorageService configStorageService, TimedServersConnectionsTracker connectionsTracker, VideowallLicenseProtector licenseProtector, DisabledFeaturesInfo disabledFeaturesInfo);
}
