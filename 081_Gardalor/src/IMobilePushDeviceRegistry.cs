using System.Collections.Generic;
using Gardalor;
using Gardalor.MobilePush;

/// <summary>
/// Реестр мобильных устройств для push-уведомлений.
/// </summary>
public interface IMobilePushDeviceRegistry : IService
{
    /// <summary>
    /// Зарегистрированные устройства.
    /// </summary>
    IEnumerable<MobilePushDeviceInfo> MobilePushDevices { get; }

    /// <summary>
    /// Добавляет устройство.
    /// </summary>
    bool AddDevice(MobilePushDeviceInfo device);

    /// <summary>
    /// Удаляет устройство.
    /// </summary>
    bool RemoveDevice(MobilePushDeviceInfo device);

    /// <summary>
    /// Проверяет, зарегистрировано ли устройство.
    /// </summary>
    bool IsDeviceRegistered(MobilePushDeviceInfo device);
}
