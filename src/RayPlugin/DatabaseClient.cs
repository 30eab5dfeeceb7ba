/*
 * Wraps one MySQL connection that reads the newest plate records from the targets table. Every
 * member serializes on _syncObj, including the whole background read. ReadLatestAsync throws at
 * once when the connection is closed, which lets callers reconnect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using MySqlConnector;
using RayPlugin;
namespace RayPlugin {

class DatabaseClient : IDisposable
{
    #region Constants

    /// <summary>
    /// The placeholder order server, user, password, port matches the argument order in the
    /// constructor.
    /// </summary>
    private const string ConnectionStringForamt = "SERVER={0};PORT={3};DATABASE=main;UID={1};PASSWORD={2};";
    /// <summary>
    /// Returns at most the 100 newest rows, highest id first; Connection relies on this ordering.
    /// </summary>
    private const string ReadQuery = "SELECT * FROM targets order by id desc Limit 100 ";

    #endregion

    #region Fields

    private readonly MySqlConnection _connection;
    private readonly object _syncObj = new object();

    #endregion

    #region Constructor/destructor

    public DatabaseClient(ConnectionSettings connectionSettings)
    {
        var connectionString = string.Format(ConnectionStringForamt,
            connectionSettings.ServerIp,
            connectionSettings.UserName,
            connectionSettings.UserPassword, connectionSettings.Port);

        _connection = new MySqlConnection(connectionString);
    }

    #endregion

    #region Public methods

    public bool IsOpen
    {
        get
        {
            lock (_syncObj)
            {
                return _connection.State == ConnectionState.Open;
            }
        }
    }

    public ConnectionStatus Connect()
    {
        lock (_syncObj)
        {
            try
            {
                _connection.Open();
                return ConnectionStatus.Success;
            }
            catch (MySqlException ex)
            {
                // Only error numbers 0 and 1045 are logged; other MySqlException numbers fall
                // through to Failed below without a log entry.
                switch (ex.Number)
                {
                    case 0:
                        RayPluginDefinition.Logger.LogInfo("Ошибка соединения с сервером базы данных");
                        return ConnectionStatus.Failed;
                    case 1045:
                        RayPluginDefinition.Logger.LogInfo("Неправильный логин/пароль");
                        return ConnectionStatus.AuthenticationFailed;
                }
            }
            catch (TimeoutException ex)
            {
                RayPluginDefinition.Logger.LogInfoException(ex, "Истекло время ожидания операции");
            }
            return ConnectionStatus.Failed;
        }
    }

    public void Close2()
    {
        lock (_syncObj)
        {
            if (!IsOpen) return;

            _connection.Close();
        }
    }

    public Task<List<PlateRecord>> ReadLatestAsync()
    {
        // The lock is re-entrant, so calling IsOpen while holding it does not deadlock.
        lock (_syncObj)
        {
            if (!IsOpen)
                throw new InvalidOperationException("Соединение с базой небыло установлено");
        }

        // The read runs on a pool thread, and the returned task carries the rows.
        return Task.Factory.StartNew(ReadCore);
    }

    private List<PlateRecord> ReadCore()
    {
        // The lock is held for the entire query, so Connect, IsOpen and Dispose wait until the
        // read finishes. A timeout yields an empty list instead of a faulted task.
        lock (_syncObj)
        {
            try
            {
                return ReadEntry();
            }
            catch (TimeoutException ex)
            {
                RayPluginDefinition.Logger.LogInfoException(ex, "Истекло время ожидания операции");
            }

            return new List<PlateRecord>();
        }
    }

    private List<PlateRecord> ReadEntry()
    {
        using (var reader = new MySqlCommand(ReadQuery, _connection).ExecuteReader())
        {
            if (!reader.HasRows)
                return new List<PlateRecord>();

            var result = new List<PlateRecord>();

            // A mapping failure ends the loop but keeps the rows already read. If the third row
            // fails, two records are returned.
            try
            {
                while (reader.Read())
                {
                    var row = RecordMapper.MapRecord(reader);
                    result.Add(row);
                }
            }
            catch (Exception ex)
            {
                RayPluginDefinition.Logger.LogInfoException(ex, "Ошибка при чтении событий из базы");
            }

            return result;
        }
    }

    public void Dispose()
    {
        lock (_syncObj)
        {
            // Closes only an open connection, so calling Dispose twice does nothing the second
            // time.
            if (_connection.State == ConnectionState.Open)
            {
                _connection.Close();
            }
        }
    }

    #endregion
}
}
