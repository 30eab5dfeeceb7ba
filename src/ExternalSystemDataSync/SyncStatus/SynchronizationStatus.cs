using System;
using System.ComponentModel;

namespace ExternalSystemDataSync.SyncStatus
{
    /// <summary>
    /// Состояния синхронизации
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public enum SynchronizationStatus : Int32
    {
        /// <summary>
        /// Значение не определено
        /// </summary>
        [Description("Configurator.ServerSettingsEditor.ExternalSystemSync.SynchronizationStatus.Unknown")]
        Unknown,

        /// <summary>
        /// Ошибка подключения к модулю
        /// </summary>
        [Description("Configurator.ServerSettingsEditor.ExternalSystemSync.SynchronizationStatus.ErrorConnectingToModule")]
        ErrorConnectingToModule,

        /// <summary>
        /// Ошибка подключения к внешней системе
        /// </summary>
        [Description("Configurator.ServerSettingsEditor.ExternalSystemSync.SynchronizationStatus.ErrorConnectingToExternalSystem")]
        ErrorConnectingToExternalSystem,

        /// <summary>
        /// Синхронизация в процессе выполнения
        /// </summary>
        [Description("Configurator.ServerSettingsEditor.ExternalSystemSync.SynchronizationStatus.InProgress")]
        InProgress,

        /// <summary>
        /// Синхронизация успешно выполнена
        /// </summary>
        [Description("Configurator.ServerSettingsEditor.ExternalSystemSync.SynchronizationStatus.SuccessfullyCompleted")]
        SuccessfullyCompleted,

        /// <summary>
        /// Синхронизация выполнена с ошибками
        /// </summary>
        [Description("Configurator.ServerSettingsEditor.ExternalSystemSync.SynchronizationStatus.CompletedWithErrors")]
        CompletedWithErrors
    }

}
