namespace FaceRecognition.Settings
{
    /// <summary>
    /// This pairs the main and replicated database configurations.
    /// </summary>
    public class FirebirdDbSettings
    {
        /// <summary>
        /// Конфигурация основной БД.
        /// </summary>
        public readonly FirebirdConfig MainDbConfig;

        /// <summary>
        /// Конфигурация резервной БД.
        /// </summary>
        public readonly FirebirdConfig ReplicatedDbConfig;

        /// <summary>
        /// Флаг означающий, что подключение используется удаленный сервер Firebird БД.
        /// </summary>
        public readonly bool IsRemoteDbConnection;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="FirebirdDbSettings" />.
        /// </summary>
        public FirebirdDbSettings(FirebirdConfig mainDbConfig, FirebirdConfig replicatedDbConfig)
        {
            MainDbConfig = mainDbConfig;
            ReplicatedDbConfig = replicatedDbConfig;
            // The remote flag is taken from the main configuration only. The replicated
            // configuration does not affect it.
            IsRemoteDbConnection = !mainDbConfig.IsLocalDatabaseStorage;
        }
    }
}
