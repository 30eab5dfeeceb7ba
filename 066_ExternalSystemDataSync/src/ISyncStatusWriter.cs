using Gardalor;
using ExternalSystemDataSync.SyncStatus;
using System;


/// <summary>
/// Интерфейс изменения состояния синхронизации
/// </summary>
internal interface ISyncStatusWriter : IService
{
    #region Вычисляемые свойства

    /// <summary>
    /// Интерфейсный метод доступа к определению вычисляемого свойства состояния синхронизации
    /// (Тип enum SynchronizationStatus)
    /// </summary>
    /// <param name="serviceId">Идентификатор объекта синхронизации</param>
    /// <param name="status">Вычисляемое свойство состояние синхронизации (Тип enum SynchronizationStatus)</param>
    void SetSynchronizationStatus(Guid serviceId, SynchronizationStatus status);

    #endregion

    #region Вспомогательные методы

    /// <summary>
    /// Сбрасывает состояние синхронизации
    /// </summary>
    /// <param name="serviceId">Идентификатор объекта синхронизации</param>
    void ClearSynchronizationStatus(Guid serviceId);
    #endregion

    #region Удаление состояния

    /// <summary>
    /// Удаляет состояние синхронизации
    /// </summary>
    /// <param name="serviceId">Идентификатор объекта синхронизации</param>
    void RemoveSynchronizationStatus(Guid serviceId);
    #endregion
}
