/*
 * Adds a direction column to a Firebird "plates" table, at most once per object key, with
 * success-or-retry bookkeeping. A dictionary keyed by object holds one entry per table name, and
 * IsPending marks whether the migration still has to run. All state access and the database work
 * run under one lock. A failed attempt leaves the entry pending so the next call retries it. Calls
 * for other tables, and calls after a success, return true without touching the database.
 */
using System;
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;

public class PlateDirectionMigration
{
    readonly Dictionary<Guid, List<PlateMigrationEntry>> _dictionary = new Dictionary<Guid, List<PlateMigrationEntry>>();
    readonly object _lock = new object();

    public bool MigratePlatesTable(FirebirdTable eF, FbConnection connection, Guid objKey)
    {
        // Any table other than plates needs no migration, so it is reported as success.
        if (eF.GetTableName() != "plates")
            return true;
        // The lock spans the database check as well, so concurrent callers for the same key wait
        // instead of migrating twice.
        lock (_lock)
        {
            var mustCheck = false;
            if (_dictionary.ContainsKey(objKey))
            {
                var i = _dictionary[objKey].FindIndex(a =>
                    a.TableName == eF.GetTableName());
                if (_dictionary[objKey][i].IsPending)
                    mustCheck = true;
            }
            else
            {
                // The first call for a key registers a pending entry and forces a check.
                _dictionary.Add(objKey, new List<PlateMigrationEntry>
                {
                    new PlateMigrationEntry
                    {
                        IsPending = true,
                        TableName = eF.GetTableName(),
                    }
                });
                mustCheck = true;
            }

            if (mustCheck)
            {
                var success = PlatesTableDirMustBeUpdated(connection);
                // A failure keeps the entry pending so a later call tries again.
                _dictionary[objKey].Find(a =>
                        a.TableName == eF.GetTableName()).IsPending = !success;

                return success;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true when the column already exists or was added, and false only when an exception
    /// was caught.
    /// </summary>
    bool PlatesTableDirMustBeUpdated(FbConnection connection)
    {
        try
        {
            using var fCommand = new FbCommand("", connection);
            // Reads Firebird's system table of columns. Unquoted identifiers are stored in upper
            // case, so the names are passed in upper case.
            fCommand.CommandText =
                "SELECT RDB$RELATION_FIELDS.RDB$FIELD_NAME FROM RDB$RELATION_FIELDS WHERE RDB$RELATION_FIELDS.RDB$RELATION_NAME = @plates AND RDB$RELATION_FIELDS.RDB$FIELD_NAME = @dir";
            fCommand.Parameters.AddWithValue("@plates", "PLATES");
            fCommand.Parameters.AddWithValue("@dir", "DIRECTION");
            using var fbTransaction = connection.BeginTransaction();
            fCommand.Transaction = fbTransaction;
            bool directionExists;
            using (var dbDataReader = fCommand.ExecuteReader())
                directionExists = dbDataReader.Read();
            if (directionExists) return true;
            LoggerFactory.GetLogger("ErrorAutoVPRS").LogDebug("Начали добавлять в таблицу новое поле: Direction");
            // The add, reposition and index statements share one transaction and are committed
            // together only after all three succeed.
            fCommand.CommandText = "ALTER TABLE plates add direction integer";
            fCommand.ExecuteNonQuery();
            fCommand.CommandText = "ALTER TABLE plates ALTER direction POSITION 21";
            fCommand.ExecuteNonQuery();
            fCommand.CommandText =
                "CREATE INDEX IA4BB77D2C14F4A873BE2B0A1D2BD7D ON plates COMPUTED BY (direction)";
            fCommand.ExecuteNonQuery();
            fbTransaction.Commit();
            LoggerFactory.GetLogger("ErrorAutoVPRS").LogDebug("В таблицу добавлено новое поле: Direction");
        }
        catch (Exception ex)
        {
            // The error is logged and false is returned, leaving the caller's entry pending.
            LoggerFactory.GetLogger("ErrorAutoVPRS").LogException(ex, " Не удалось обновить таблицу БД автономеров");
            return false;
        }

        return true;
    }
}

/// <summary>
/// Per-key, per-table migration state kept in PlateDirectionMigration's dictionary.
/// </summary>
public class PlateMigrationEntry
{
    public string TableName;
    public bool IsPending;
}
