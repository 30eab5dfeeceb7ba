/*
 * Wraps one ArchiveDatabaseConfig and opens Npgsql connections from it. Each OpenConnection call
 * builds the connection string and returns a new open connection, which the caller owns and must
 * dispose or pass to CloseConnection.
 */
using System;
using System.Net.Sockets;
using Npgsql;


class PostgresConnector
{
    private readonly ArchiveDatabaseConfig _observerConfig;

    public PostgresConnector(ArchiveDatabaseConfig observerConfig)
    {
        _observerConfig = observerConfig;
    }

    public ArchiveDatabaseConfig Config => _observerConfig;


    /// <summary>
    /// Failures are logged with a message chosen by exception type, with Postgres errors translated
    /// from their SqlState. The exception is then rethrown unchanged, so callers still see it and
    /// must handle it.
    /// </summary>
    public NpgsqlConnection OpenConnection()
    {
        var connectionString = BuildConnectionString();
        try
        {
            var conn = new NpgsqlConnection(connectionString);
            conn.Open();

            return conn;
        }
        catch (PostgresException sqlException)
        {
            PluginContext.LogManager?.LogException(sqlException, $"Connect to PostgreSQL DB: {SearchHelpers.TranslateDbError(sqlException.SqlState)}");
            throw;
        }
        catch (SocketException socketException)
        {
            PluginContext.LogManager?.LogException(socketException, "Connect to PostgreSQL DB: Wrong IP address or server is not running");
            throw;
        }
        catch (Exception e)
        {
            PluginContext.LogManager?.LogException(e, "Connect to PostgreSQL DB: OPEN DATABASE GENERAL EXCEPTION");
            throw;
        }
    }

    /// <summary>
    /// Errors on close are only logged at debug level and never propagate.
    /// </summary>
    public static void CloseConnection(NpgsqlConnection conn)
    {
        try
        {
            conn.Close();
        }
        catch (Exception ex)
        {
            PluginContext.LogManager?.LogDebug(ex.Message + "Cannot close DB connection");
        }
    }


    public string BuildConnectionString()
    {
        return
            $"Host={_observerConfig.Host};Port={_observerConfig.Port};Username={_observerConfig.User};Password={_observerConfig.Password};Database={_observerConfig.DatabaseName}";
    }
}
