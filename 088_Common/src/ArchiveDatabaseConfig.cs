/// <summary>
/// Immutable connection settings for one named database, built only through the two factory methods
/// because the constructor is private. The factories differ only in the database name they pass,
/// and both timeouts stay at 60 seconds.
/// </summary>
public class ArchiveDatabaseConfig
{
    public const string ModbDatabaseName = "modb";
    private const string DefaultDatabaseName = "postgres";

    public static ArchiveDatabaseConfig CreateModbConfig(string host, int port, string user, string password) => new(ModbDatabaseName, host, port, user, password);

    public static ArchiveDatabaseConfig CreateDefaultConfig(string host, int port, string user, string password) => new(DefaultDatabaseName, host, port, user, password);


    public readonly string DatabaseName;
    public readonly string Host;
    public readonly int Port;
    public readonly string User;
    public readonly string Password;
    public readonly int ConnectionTimeoutSeconds = 60;
    public readonly int CommandTimeoutSeconds = 60;

    private ArchiveDatabaseConfig(string databaseName, string host, int port, string user, string password)
    {
        Host = host;
        Port = port;
        User = user;
        Password = password;
        DatabaseName = databaseName;
    }
}
