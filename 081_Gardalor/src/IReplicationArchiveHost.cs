using System;
using Gardalor;
using Gardalor.Common;
using Gardalor.ConfigProviding;

/// <summary>
/// Хост архива репликации.
/// </summary>
public interface IReplicationArchiveHost : IReplicationArchiveProvider
{
    /// <summary>
    /// Событие об изменении доступности.
    /// </summary>
    event Action<AvailabilityStatus> AvailabilityStatusChanged;
    
    /// <summary>
    /// Current replication state of the archive.
    /// </summary>
    ReplicationStatus ReplicationState { get; }

    /// <summary>
    /// Сохранить составные части лицензионного ключа.
    /// </summary>
    void SaveLicenseParams(Gardalor.Config.LicParams licParams);

    /// <summary>
    /// Raised when an archive id is added to or removed from the host.
    /// </summary>
    event Action<Guid> ArchiveIdAdded;
    event Action<Guid> ArchiveIdRemoved;

    /// <summary>
    /// Изменить состояние сервера.
    /// </summary>
    void ChangeServerState(ServerStates state);


    /// <summary>
    /// Raised when the single-server configuration changes.
    /// </summary>
    event Action<SingleServerConfig> SingleServerConfigChanged;

    /// <summary>
    /// Указанные в параметрах лицензионные параметры некорректны.
    /// </summary>
    /// <param name="licParams">Лицензионные параметры.</param>
    /// <returns>Возвращает <see langword="true"/>, если указанные в параметрах лицензионные параметры
    /// некорректны.</returns>
    bool IsLicenseParamsIncorrect(Gardalor.Config.LicParams licParams);
}
