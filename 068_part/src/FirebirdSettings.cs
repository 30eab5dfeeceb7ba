class FirebirdSettings
{
    public FirebirdSettings(string path)
    {
        DatabasePath = path;
    }
    /// <summary>
    ///     Использовать ли путь до базы в исходном виде.
    /// </summary>
    public bool UseOriginalPath = true;

    /// <summary>
    /// Путь до базы
    /// </summary>
    public string DefaultDatabaseFile = "Databases\\PRDatabase.fdb";
    /// <summary>
    /// ip_адрес на котором будет запущен Firebird
    /// </summary>
    public string Host = "127.0.0.1";
    /// <summary>
    /// Порт на котором запущен сервер Firebird
    /// </summary>
    public int Port = 3050;
    /// <summary>
    /// Имя пользователя для подключения к серверу Firebird. По умолчанию SYSDBA
    /// </summary>
    public string UserName = "SYSDBA";
    /// <summary>
    /// Пароль пользователя для подключения к серверу Firebird. По умолчанию masterkey
    /// </summary>
    public string Password = "masterkey";
    /// <summary>
    /// Путь до папки, в которой лежит файл базы
    /// </summary>
    public string RootFolder = "c:\\";
    /// <summary>
    /// Путь до файла базы
    /// </summary>
    public readonly string DatabasePath;
    /// <summary>
    /// Таймаут подключения в секундах
    /// </summary>
    public readonly int ConnectTimeoutSeconds = 60;
    public readonly int TimeToSaveAfterRecognition = 60;
    /// <summary>How long a connection lives, in seconds (0: as long as it is used; connections are not pooled).</summary>
    public readonly int ConnectionLifeTime = 0;

    /// <summary>
    /// Метод возвращает путь до файла базы
    /// </summary>
    public string ResolveDatabasePath()
    {
        // When UseOriginalPath is false, only the file name of DatabasePath is kept and joined to
        // RootFolder, so any folder part of DatabasePath is dropped.
        if (UseOriginalPath)
            return DatabasePath;


        // Example: "D:\data\base.fdb" with RootFolder "c:\" gives "c:\base.fdb".
        var nameFile = System.IO.Path.GetFileName(DatabasePath);

        return System.IO.Path.Combine(this.RootFolder, nameFile);
    }
    /// <summary>
    /// Метод возвращает путь до папки с файлом базы
    /// </summary>
    public string GetDatabaseFolder()
    {
        // Follows the same choice as ResolveDatabasePath, so the folder changes when
        // UseOriginalPath is switched.
        return System.IO.Path.GetDirectoryName(ResolveDatabasePath());
    }
}
