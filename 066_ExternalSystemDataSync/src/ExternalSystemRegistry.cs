/// <summary>
/// Keeps in-memory lookups for the sync feature: a list of settings records, each built from an id
/// and a JSON string, and two maps keyed by external system type Guid, one to face provider
/// factories and one to settings control factories. The Add methods fill these and the Get methods
/// read them back. The synchronizer asks for the face provider factory of the system type named in
/// its enabled settings.
/// </summary>
internal class ExternalSystemRegistry : ISynchronizationSettingsRegistry, global::Gardalor.IService, IExternalSystemStorage
{
	public void AddSynchronizationSettings(global::System.Guid synchronizationId, string settingsJson)
	{
		var settingsList = _synchronizationSettings;
		var settingsRecord = new SynchronizationSettingsRecord();
		settingsRecord.SetSynchronizationId(synchronizationId);
		settingsRecord.SetSettingsJson(settingsJson);
		settingsList.Add(settingsRecord);
	}

	public void AddFaceProviderFactory(global::System.Guid externalSystemType, global::Gardalor.ExternalSystemSync.IExternalFaceProviderFactory factory)
	{
		// Dictionary.Add throws ArgumentException if this type already has a factory, so each type
		// can be registered only once.
		_faceProviderFactories.Add(externalSystemType, factory);
	}

	public void AddSettingsControlFactory(global::System.Guid externalSystemType, global::Gardalor.ExternalSystemSync.IExternalSystemSettingsControlFactory factory)
	{
		_settingsControlFactories.Add(externalSystemType, factory);
	}

	public global::System.Collections.Generic.IEnumerable<SynchronizationSettingsRecord> GetSynchronizationSettings()
	{
		// Returns the stored list itself, not a copy, so later additions show through it. Adding a
		// record while a caller is still enumerating makes that enumeration throw.
		return _synchronizationSettings;
	}

	public global::Gardalor.ExternalSystemSync.IExternalFaceProviderFactory GetFaceProviderFactory(global::System.Guid externalSystemType)
	{
		// An unregistered type makes the indexer throw KeyNotFoundException instead of returning
		// null.
		return _faceProviderFactories[externalSystemType];
	}

	public global::Gardalor.ExternalSystemSync.IExternalSystemSettingsControlFactory GetSettingsControlFactory(global::System.Guid externalSystemType)
	{
		return _settingsControlFactories[externalSystemType];
	}

	private readonly global::System.Collections.Generic.List<SynchronizationSettingsRecord> _synchronizationSettings = new global::System.Collections.Generic.List<SynchronizationSettingsRecord>();
	private readonly global::System.Collections.Generic.Dictionary<global::System.Guid, global::Gardalor.ExternalSystemSync.IExternalFaceProviderFactory> _faceProviderFactories = new global::System.Collections.Generic.Dictionary<global::System.Guid, global::Gardalor.ExternalSystemSync.IExternalFaceProviderFactory>();
	private readonly global::System.Collections.Generic.Dictionary<global::System.Guid, global::Gardalor.ExternalSystemSync.IExternalSystemSettingsControlFactory> _settingsControlFactories = new global::System.Collections.Generic.Dictionary<global::System.Guid, global::Gardalor.ExternalSystemSync.IExternalSystemSettingsControlFactory>();
}
