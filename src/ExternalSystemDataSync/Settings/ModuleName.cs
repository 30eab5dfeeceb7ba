namespace ExternalSystemDataSync.Settings
{
    /// <summary>
    /// Имя лицевого модуля
    /// </summary>
    public enum ModuleName
    {
        /// <summary>
        /// Модуль лиц "Базовый"
        /// </summary>
        FaceModuleBasic,

        /// <summary>
        /// Модуль лиц "Расширенный"
        /// </summary>
        FaceModuleExpert,

        /// <summary>
        /// Модуль лиц "Простой"
        /// </summary>
        FaceModuleLight
    }
}
