using System.ComponentModel;

namespace OrionPlugin.GUI
{
    /// <summary>
    /// Результат проверки подключения
    /// </summary>
    internal enum ConnectionTestStatus
    {
        /// <summary>
        /// Подключение еще не проверялось
        /// </summary>
        [Description("Plugins.Integration.Orion.Settings.NotTested")]
        NotTested,

        /// <summary>
        /// Подключение выполнено успешно
        /// </summary>
        [Description("Plugins.Integration.Orion.Settings.TestSuccessful")]
        TestSuccessful,

        /// <summary>
        /// Подключиться не удалось, выполните проверку подключения
        /// </summary>
        [Description("Plugins.Integration.Orion.Settings.TestFailure")]
        TestFailure,

        /// <summary>
        /// Пользователь не найден в системе или неверный пароль. Либо пользователю не присвоена роль "WebService client"
        /// </summary>
        [Description("Plugins.Integration.Orion.Settings.WrongAuth")]
        WrongAuth,

        /// <summary>
        /// Продолжается выполнение проверки авторизации (выявление устройств)
        /// </summary>
        [Description("Plugins.Integration.Orion.Settings.DevicesLoading")]
        DevicesLoading,

        /// <summary>
        /// В настройках Орион неверно указано подключение
        /// </summary>
        [Description("Plugins.Integration.Orion.Settings.IntegrModuleDisabled")]
        IntegrModuleDisabled,

        /// <summary>
        /// В настройках Орион неверно указано подключение.
        /// Значение "Подключение Macroscop: Да", но выбран тип подключения "Локальный";
        /// </summary>
        [Description("Plugins.Integration.Orion.Settings.RemotePcDisabled")]
        RemotePcDisabled,

        /// <summary>
        /// Хост недоступен
        /// </summary>
        [Description("Plugins.Integration.Orion.Settings.NetworkError")]
        NetworkError,

        /// <summary>
        /// Неверный протокол
        /// </summary>
        [Description("Plugins.Integration.Orion.Settings.WrongProtocol")]
        WrongProtocol

    }
}
