namespace PlateRecognition.Common.Settings.LannoNia
{
    /// <summary>
    /// Состояние модуля авторномеров.
    /// </summary>
    public enum ModuleState
    {
        /// <summary>
        /// Модуль авторномеров не найден.
        /// </summary>
        NotFound,

        /// <summary>
        /// Лицензия модуля отсутвует.
        /// </summary>
        LicenseFileOrUsbKeyNotFound,

        /// <summary>
        /// Ошибка возникшая при работе с модулем.
        /// </summary>
        Error,

        /// <summary>
        /// Модуль готов к работе.
        /// </summary>
        Ready
    }
}
