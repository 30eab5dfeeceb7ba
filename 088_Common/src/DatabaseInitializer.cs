/*
 * Prepares the archive database. Initialize first tries to open a connection with the configured
 * settings and returns success if that works. Otherwise it creates the database through a second
 * connector, built from the same host, port, user and password via
 * ArchiveDatabaseConfig.CreateDefaultConfig, and then creates the tables and indexes. Each step
 * logs its own exception and reports failure as false, so Initialize stops at the first failed
 * step and logs which one failed.
 */
using System;
using Npgsql;


class DatabaseInitializer
{
    private readonly PostgresConnector _connector;

    public DatabaseInitializer(PostgresConnector connector)
    {
        _connector = connector;
    }

    /// <summary>
    /// Tables are created only right after the database itself is created, so an existing database
    /// that accepts connections is reported as ready without any check of its schema.
    /// </summary>
    public bool Initialize()
    {
        if (CheckDbConnection())
            return true;

        if (!CreateDatabase())
        {
            PluginContext.LogManager?.LogError("PostgreSQL: Не удалось создать базу данных MoDb");
            return false;
        }

        if (!CreateTables())
        {
            PluginContext.LogManager?.LogError("PostgreSQL: Не удалось создать таблицы в базе данных MoDb");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Opens one connection and disposes it at once as a reachability probe. Any exception becomes
    /// false, including those that OpenConnection has already logged and rethrown.
    /// </summary>
    public bool CheckDbConnection()
    {
        try
        {
            using (_connector.OpenConnection())
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            PluginContext.LogManager?.LogException(ex, string.Empty);
            return false;
        }
    }

    private bool CreateDatabase()
    {
        // This connector uses the default config rather than _connector's, because Initialize only
        // gets here after connecting with _connector's settings has failed.
        var dbController = new PostgresConnector(ArchiveDatabaseConfig.CreateDefaultConfig(_connector.Config.Host, _connector.Config.Port, _connector.Config.User, _connector.Config.Password));
        try
        {
            using (var connection = dbController.OpenConnection())
            using (var command    = new NpgsqlCommand("create database modb;", connection))
                command.ExecuteNonQuery();

            return true;
        }
        catch (Exception ex)
        {
            PluginContext.LogManager?.LogException(ex, string.Empty);
            return false;
        }
    }

    private bool CreateTables()
    {
        try
        {
            using (var connection = _connector.OpenConnection())
            using (var command    = new NpgsqlCommand(string.Empty, connection))
            {
                // The statements run one after another without a transaction, so a failure partway
                // through leaves in place the objects created before it. Cube comes first because
                // the search queries compare embeddings with cube distance.
                command.CommandText = "CREATE EXTENSION cube;";
                command.ExecuteNonQuery();
                command.CommandText =
                    "create table motionobjects (timestmp bigint, srcid varchar(40), comment text, alarm int, id varchar(40), trackid varchar(40), l double precision, t double precision, r double precision, b double precision, data bytea, objtype int, objsubtype int) partition by range (timestmp);";
                command.ExecuteNonQuery();
                command.CommandText =
                    "create index mo_i1 on motionobjects(timestmp);";
                command.ExecuteNonQuery();
                command.CommandText =
                    "create index mo_i2 on motionobjects(srcid);";
                command.ExecuteNonQuery();
                command.CommandText =
                    "create index mo_i3 on motionobjects(id);";
                command.ExecuteNonQuery();

                command.CommandText =
                    "create table moembeddings (timestmp bigint, moid varchar(40), feat1 real array, feat2 real array) partition by range (timestmp);";
                command.ExecuteNonQuery();
                command.CommandText =
                    "create index me_i1 on moembeddings(moid);";
                command.ExecuteNonQuery();
                command.CommandText =
                    "create index me_i2 on moembeddings(timestmp);";
                command.ExecuteNonQuery();
            }

            return true;
        }
        catch (Exception ex)
        {
            PluginContext.LogManager?.LogException(ex, "");
            return false;
        }
    }
}
