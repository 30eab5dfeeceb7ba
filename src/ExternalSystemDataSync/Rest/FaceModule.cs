namespace ExternalSystemDataSync.Rest
{
    /// <summary>
    /// Типы модуля лиц
    /// </summary>
    enum FaceModule
    {
        /// <summary>
        /// Модуль лиц "Базовый"
        /// </summary>
        Basic,

        /// <summary>
        /// Модуль лиц "Расширенный"
        /// </summary>
        Complete,

        /// <summary>
        /// Модуль лиц "Простой"
        /// </summary>
        Light,
    }
}
