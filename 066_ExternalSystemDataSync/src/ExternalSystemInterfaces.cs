using System;
using System.Collections.Generic;

/// <summary>The external-system data synchronization the server runs (started at its start, stopped at its end).</summary>
internal interface IExternalSystemSynchronizer : Gardalor.IService
{
    void Start();

    void Stop();
}

/// <summary>The synchronizations' settings kept by their id (JSON).</summary>
internal interface ISynchronizationSettingsRegistry : Gardalor.IService
{
    void AddSynchronizationSettings(Guid synchronizationId, string settingsJson);

    IEnumerable<SynchronizationSettingsRecord> GetSynchronizationSettings();
}

/// <summary>The external systems' face provider factories and settings-control factories, by the system's type id.</summary>
internal interface IExternalSystemStorage : Gardalor.IService
{
    void AddFaceProviderFactory(Guid externalSystemType, Gardalor.ExternalSystemSync.IExternalFaceProviderFactory factory);

    void AddSettingsControlFactory(Guid externalSystemType, Gardalor.ExternalSystemSync.IExternalSystemSettingsControlFactory factory);

    Gardalor.ExternalSystemSync.IExternalFaceProviderFactory GetFaceProviderFactory(Guid externalSystemType);

    Gardalor.ExternalSystemSync.IExternalSystemSettingsControlFactory GetSettingsControlFactory(Guid externalSystemType);
}

/// <summary>One synchronization's settings (JSON) under its id.</summary>
internal class SynchronizationSettingsRecord
{
    private Guid _synchronizationId;
    private string _settingsJson;

    public Guid GetSynchronizationId() => _synchronizationId;
    public void SetSynchronizationId(Guid synchronizationId) => _synchronizationId = synchronizationId;
    public string GetSettingsJson() => _settingsJson;
    public void SetSettingsJson(string settingsJson) => _settingsJson = settingsJson;
}

/// <summary>The address of this server's own REST API (the face module's), on this machine.</summary>
internal static class ServerAddressBuilder
{
    public static string BuildAddress(int port) => "http://127.0.0.1:" + port;
}
