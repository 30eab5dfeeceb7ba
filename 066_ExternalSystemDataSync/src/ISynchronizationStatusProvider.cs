using Gardalor;
using ExternalSystemDataSync.SyncStatus;
using System;

/// <summary>
/// Интерфейс получения описания состояния синхронизации
/// </summary>
internal interface ISynchronizationStatusProvider : IService
{
    /// <summary>
    /// Интерфейсный метод доступа к получению вычисляемого свойства получения описания статуса синхронизации
    /// </summary>
    /// <param name="serviceId">Идентификатор объекта синхронизации</param>
    /// <returns>Собственно, описание статуса синхронизации</returns>
    SynchronizationStatusWithShortDescription GetSynchronizationStatus(Guid serviceId);
}
