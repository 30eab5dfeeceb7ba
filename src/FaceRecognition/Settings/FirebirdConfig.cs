namespace FaceRecognition.Settings
{
    using System;
    using System.Windows;
    using Gardalor.Config;
    using GUISDK;


    /// <summary>
    /// Конфигурация Firebird-БД: локальной или удаленной.
    /// </summary>
    public class FirebirdConfig
    {
        /// <summary>
        /// Полный путь к файлу БД.
        /// </summary>
        public readonly string DatabaseFileFullPath;

        /// <summary>
        /// Получить имя файла БД.
        /// </summary>
        public string DatabaseFileName
        {
            get { return System.IO.Path.GetFileName(DatabaseFileFullPath); }
        }

        /// <summary>
        /// Полный путь к папке с БД.
        /// </summary>
        public string DatabaseLocalDirectory
        {
            get { return System.IO.Path.GetDirectoryName(DatabaseFileFullPath); }
        }

        /// <summary>
        /// Флаг, означает, что соединение с локальной БД.
        /// </summary>
        public readonly bool IsLocalDatabaseStorage = true;

        /// <summary>
        /// IP-адрес Firebird-БД, 127.0.0.1 - для локальной БД.
        /// </summary>
        public readonly string Host = "127.0.0.1";

        /// <summary>
        /// Порт Firebird-БД.
        /// </summary>
        public readonly int Port = 3050;

        /// <summary>
        /// Пользователь Firebird-БД.
        /// </summary>
        public readonly string User = "SYSDBA";

        /// <summary>
        /// Пароль Firebird-БД.
        /// </summary>
        public readonly string Password = "masterkey";

        /// <summary>
        /// Таймаут подключения к Firebird-БД.
        /// </summary>
        public readonly int ConnectionTimeoutSeconds = 60;

        /// <summary>
        /// Время существования пула соединений Firebird-БД.
        /// </summary>
        public readonly int ConnectionLifeTimeSeconds = 60;

        /// <summary>
        /// Инициализация нового экземпляра FirebirdConfig.
        /// </summary>
        /// <param name="databaseFileFullPath">Полный путь к файлу БД.</param>
        /// <param name="generalSettings">Настройки выделенного сервера.</param>
        /// <param name="databaseConfig">Настройки от SystemHost.</param>
        public FirebirdConfig(
            string databaseFileFullPath,
            GeneralSettings generalSettings,
            DatabaseConfig databaseConfig)
        {
            // The path is stored as given, whichever branch follows, so DatabaseFileName and
            // DatabaseLocalDirectory always derive from it and never from the host.
            DatabaseFileFullPath = databaseFileFullPath;
            if (generalSettings == null)
                return;

            // Each connection field below is picked by this one flag, so host, port, user and
            // password always come from the same source and are never mixed.
            var isDedicated = generalSettings.IsDedicated;
            // Only the dedicated-server address is trimmed, because it is typed by hand in the
            // general settings. The SystemHost address is used as it comes.
            Host = isDedicated
                       ? generalSettings.IpAddress.Trim()
                       : databaseConfig.Ip;
            Port = isDedicated
                       ? generalSettings.Port
                       : databaseConfig.Port;
            User = isDedicated
                       ? generalSettings.User
                       : databaseConfig.User;
            Password = isDedicated
                           ? generalSettings.Password
                           : databaseConfig.Password;
            // Storage counts as local whenever the SystemHost database is used, even though its Ip
            // may name another machine.
            IsLocalDatabaseStorage = !isDedicated;
        }
    }
}
