/*
 * Adds an indexed integer Direction column to the Firebird PLATES table when it is missing, and
 * tracks per integration Guid whether that update is still pending. EnsurePlateColumn decides
 * under a lock whether to call CreateDirectionFieldInPlatesTable, then stores the result so a
 * failure is retried on the next call and a success is skipped.
 */
using System;
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;

public class PlateTableMigration
{
    /// <summary>
    /// Returns true when the column already exists or was added and committed, and false after any
    /// exception, which is logged and not rethrown.
    /// </summary>
    private bool CreateDirectionFieldInPlatesTable(FbConnection connection)
    {
        try
        {
            using (var sqlCommand = new FbCommand("", connection))
            {
                //Определяет, содержится ли в таблице с автономерами поле Direction и создает само поле, если его там нету

                sqlCommand.CommandText = "SELECT RDB$RELATION_FIELDS.RDB$FIELD_NAME FROM RDB$RELATION_FIELDS WHERE RDB$RELATION_FIELDS.RDB$RELATION_NAME = @plates AND RDB$RELATION_FIELDS.RDB$FIELD_NAME = @dir";
                sqlCommand.Parameters.AddWithValue("@plates", "PLATES");
                sqlCommand.Parameters.AddWithValue("@dir", "DIRECTION");

                // If the column already exists, the transaction is disposed without a commit.
                using (FbTransaction sqlTransaction = connection.BeginTransaction())
                {
                    sqlCommand.Transaction = sqlTransaction;
                    using (var reader = sqlCommand.ExecuteReader())
                        if (!reader.Read())
                        {
                            reader.Close();
                            // не существует колонки

                            Logger.GetLogger("ErrorAutoVPRS").LogDebug("Начали добавлять в таблицу новое поле: Direction");
                            sqlCommand.CommandText = "ALTER TABLE plates add direction integer";
                            sqlCommand.ExecuteNonQuery();

                            //Устанавливаем поле Direction в положение 21, что бы не нарушать порядок следования и индексирования
                            sqlCommand.CommandText = "ALTER TABLE plates ALTER direction POSITION 21";
                            sqlCommand.ExecuteNonQuery();

                            //Создает вычисляемый индекс
                            sqlCommand.CommandText = "CREATE INDEX IA4BB77D2C14F4A873BE2B0A1D2BD7D ON plates COMPUTED BY (direction)";
                            sqlCommand.ExecuteNonQuery();

                            // The three DDL steps are committed together; an exception before this
                            // point skips the commit.
                            sqlTransaction.Commit();
                            Logger.GetLogger("ErrorAutoVPRS").LogDebug("В таблицу добавлено новое поле: Direction");
                        }
                }
            }
        }
        catch (Exception e)
        {
            Logger.GetLogger("ErrorAutoVPRS").LogException(e, " Не удалось обновить таблицу БД автономеров");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Keyed by integration Guid; PlateNumber holds a table name, and IsSaved being true means the
    /// column update is still pending.
    /// </summary>
    private readonly Dictionary<Guid, List<PlateRecord>> _collectionUpadatedTables = new Dictionary<Guid, List<PlateRecord>>();

    //Для потокобезопасности
    private readonly object _lockTablesObject = new object();

    public bool EnsurePlateColumn(ArchiveQuery table, FbConnection connection, Guid guidIntegration)
    {
        // Tables other than plates need no migration and count as success.
        if (table.GetTableName() != "plates")
            return true;

        lock (_lockTablesObject)
        {
            var needEditingInTable = false;
            // A known Guid needs work only while its record is still flagged; a new Guid gets a
            // flagged record and is migrated at once.
            if (_collectionUpadatedTables.ContainsKey(guidIntegration))
            {
                var index = _collectionUpadatedTables[guidIntegration].FindIndex((t) => t.PlateNumber == table.GetTableName());
                if (_collectionUpadatedTables[guidIntegration][index].IsSaved)
                    needEditingInTable = true;
            }
            else
            {
                _collectionUpadatedTables.Add(guidIntegration, new List<PlateRecord>
                {
                    new PlateRecord
                    {
                        IsSaved = true,
                        PlateNumber = table.GetTableName()
                    }
                });
                needEditingInTable = true;
            }

            if (needEditingInTable)
            {
                var updated = CreateDirectionFieldInPlatesTable(connection);
                // IsSaved becomes the negation of the result: after a success later calls return
                // true without touching the database, and after a failure it stays true so the
                // next call retries.
                _collectionUpadatedTables[guidIntegration].Find((t) => t.PlateNumber == table.GetTableName()).IsSaved = !updated;
                return updated;
            }
        }
        return true;
    }
}
