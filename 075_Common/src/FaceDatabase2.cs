/*
 * Manages a Firebird face database with three tables: people (names plus serialized face patterns
 * and portrait), groups, and a person-to-group link table. CreateFaceDatabase sets things up in a
 * fixed order. It creates the database file first, then the persons table, then the groups table
 * (seeding two default groups when that table is new), then the link table. The public read and
 * write methods do not share a connection. Each one opens its own unpooled connection through
 * ConnectToDatabase, and each write runs its statements in one transaction that commits only at
 * the end. A person's group ids are stored twice, as a BinaryFormatter blob in the persons row and
 * as link-table rows. Every write rewrites both together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using FaceRecognition;
using FaceRecognition.Common;
using static FaceRecognition.LogManager;
using FirebirdSql.Data.FirebirdClient;

internal class FaceDatabase2 : IDisposable
{
    /// <summary>
    /// Used as the size of every VARCHAR parameter for names and info, matching the VARCHAR(64)
    /// columns declared in CreatePersonsTable and CreateGroupsTable.
    /// </summary>
    public const int NameMaxLength = 64;
    /// <summary>
    /// The only state the instance keeps. No connection is held between calls, so instances can be
    /// created and discarded freely.
    /// </summary>
    private readonly FirebirdConnectionSettings _parameters;
    /// <summary>
    /// Table names are unquoted in all DDL and DML, so Firebird stores them in upper case.
    /// TableExists upper-cases its argument to match the names in rdb$relations.
    /// </summary>
    private readonly String _personsTable = "PERSONS";
    private readonly String _groupsTable = "GROUPS";
    private readonly String _personsxgroupsTable = "P_X_G";

    public FaceDatabase2(FirebirdConnectionSettings parameters)
    {
        _parameters = parameters;
    }

    /// <summary>
    /// Packs four values into one int, most significant first. For example, (255, 0, 255, 0) gives
    /// 0xFF00FF00, which is -16711936 as a signed int, and (255, 255, 0, 0) gives 0xFFFF0000, or
    /// -65536. Both fit the signed INTEGER color column. Arguments above 255 would overlap the
    /// neighbouring byte because nothing masks them.
    /// </summary>
    private static int BytesToInt(int b1, int b2, int b3, int b4)
    {
        return (b1 << 24) | (b2 << 16) | (b3 << 8) | b4;
    }

    /// <summary>
    /// Brings the database up to the expected schema step by step and returns false at the first
    /// step that fails, logging which one. Each step first checks for existence, so calling this
    /// against an already complete database opens a connection, finds all three tables, and returns
    /// true without changes.
    /// </summary>
    public static bool CreateFaceDatabase(FirebirdConnectionSettings ini)
    {
        using (var fdb = new FaceDatabase2(ini))
        {
            LogMgr.LogInfo("DB Path: " + ini.ResolveDatabasePath());
            // Short-circuit order matters: CreateDatabase runs only when DatabaseExists reports
            // false. A successful create falls through to the table checks on a new connection.
            if (!fdb.DatabaseExists() && !fdb.CreateDatabase())
            {
                LogMgr.LogError("Не удалось создать БД лиц.");
                return false;
            }
            using (var con = fdb.ConnectToDatabase())
            {
                if (!fdb.PersonsTableExists(con) && !fdb.CreatePersonsTable(con))
                {
                    LogMgr.LogError("Не удалось создать таблицу людей.");
                    return false;
                }
                // Default groups are inserted only in the branch where the groups table was just
                // created. An existing groups table, even an empty one, is never reseeded.
                if (!fdb.GroupsTableExists(con))
                {
                    if (!fdb.CreateGroupsTable(con))
                    {
                        LogMgr.LogError("Не удалось создать таблицу групп.");
                        return false;
                    }
                    // Создать по умолчанию две группы
                    var defaultSettings = new List<FaceGroup>
                    {
                        new FaceGroup(Guid.NewGuid(), string.Empty, Localization.Strings.FaceRecognitionPlugin.Catalog.GroupName1,
                            BytesToInt(255, 0, 255, 0), false),
                        new FaceGroup(Guid.NewGuid(), string.Empty, Localization.Strings.FaceRecognitionPlugin.Catalog.GroupName2,
                            BytesToInt(255, 255, 0, 0), true)
                    };
                    // AddGroups opens a second connection of its own while con is still open. It
                    // commits in its own transaction, independent of the table creation done on
                    // con.
                    fdb.AddGroups(defaultSettings);
                }
                if (!fdb.PersonGroupTableExists(con) && !fdb.CreatePersonGroupTable(con))
                {
                    LogMgr.LogError("Не удалось создать таблицу пересечения PxG.");
                    return false;
                }
            }
        }
        return true;
    }

    private string GetConnectionString()
    {
        var dbFile = _parameters.ResolveDatabasePath();
        // Pooling is disabled, so every ConnectToDatabase call opens and later closes a real
        // server connection. The charset is UTF8 and the dialect is 3. Host, port, credentials and
        // timeouts all come from the settings object, and the database path is resolved on every
        // call.
        FbConnectionStringBuilder cstringBuilder = new FbConnectionStringBuilder
        {
            ServerType = FbServerType.Default,
            Port = _parameters.ServerPort,
            DataSource = _parameters.ServerHost,
            UserID = _parameters.UserName,
            Password = _parameters.Password,
            Charset = "UTF8",
            ConnectionTimeout = _parameters.ConnectionTimeout,
            ConnectionLifeTime = _parameters.ConnectionLifeTime,
            Dialect = 3,
            PacketSize = 16384,
            Database = dbFile,
            Pooling = false
        };
        return cstringBuilder.ToString();
    }

    // Метод, создающий файл БД
    public bool CreateDatabase()
    {
        try
        {
            CreateDirectoryIfNeeded();
            // Creates the directory first when needed, then asks the Firebird client to create the
            // database with a 4096 page size. Any exception, such as an unreachable server or a
            // bad path, is logged with the resolved path and turned into false.
            FbConnection.CreateDatabase(GetConnectionString(), 4096, true, false);
            return true;
        }
        catch (Exception e)
        {
            LogMgr.LogException(e, "Не удалось создать БД : " + _parameters.ResolveDatabasePath());
            return false;
        }
    }
    private void CreateDirectoryIfNeeded()
    {
        // The directory is created only when UseOriginalPath is set; otherwise the path is left to
        // the server. A null or empty directory and an existing directory both return without
        // action.
        if (!_parameters.UseOriginalPath)
        {
            return;
        }
        var pathToDbFile = _parameters.GetDatabaseDirectory();
        if (string.IsNullOrEmpty(pathToDbFile))
            return;
        if (Directory.Exists(pathToDbFile))
            return;
        Directory.CreateDirectory(pathToDbFile);
    }

    /// <summary>
    /// Tries to open a new connection up to attemptCount times and returns the first one that
    /// opens. The caller owns the returned connection and must dispose it. With the defaults, there
    /// is a single attempt followed by a 30 ms sleep. With attemptCount 3, up to three attempts run
    /// with a 30 ms sleep after each failure. When no attempt succeeds, a FaceException is thrown,
    /// so callers never receive null.
    /// </summary>
    private FbConnection ConnectToDatabase(int attemptCount = 1, int attemptInterval = 30)
    {
        var attempt = 0;
        var fileReached = false;
        Exception lastException = null;
        var connString = GetConnectionString();
        do
        {
            try
            {
                var connection = new FbConnection(connString);
                connection.Open();
                fileReached = true;
                return connection;
            }
            catch (IOException ex)
            {
                LogMgr.LogException(ex, "OPEN DATABASE FILE EXCEPTION");
                // Only the exception from the first attempt is kept for the final log message.
                // Exceptions from later attempts are logged individually but not kept.
                if (attempt == 0) { lastException = ex; }
            }
            catch (Exception ex)
            {
                LogMgr.LogException(ex, "OPEN DATABASE GENERAL EXCEPTION");
                if (attempt == 0) { lastException = ex; }
            }
            ++attempt;
            // The sleep follows every failed attempt, including the last, so a total failure costs
            // attemptCount times attemptInterval milliseconds of waiting before the throw.
            Thread.Sleep(attemptInterval);
        } while (attempt < attemptCount);
        if (!fileReached)
        {
            if (lastException != null)
            {
                LogMgr.LogException(lastException, "Файл Бд заблокирован, возможно, антивирусом. Не удалось получить доступ к файлу.");
            }
        }
        else
        {
            if (lastException != null)
            {
                LogMgr.LogDebug(lastException.Message + "Файл Бд был ранее заблокирован, возможно, антивирусом. Удалось получить доступ к файлу после попытки номер " + attempt);
            }
        }
        // Reached only after every attempt has failed. The successful path returns from inside the
        // loop.
        throw new FaceException("OPEN DATABASE FILE UNKNOWN ERROR");
    }

    // Метод, проверяющий, существует ли файл БД
    public bool DatabaseExists()
    {
        // With UseOriginalPath, existence is a plain file check on the resolved path, with no
        // server contact. Otherwise existence is judged by whether a connection can be opened and
        // closed. Any failure there, including a down server, counts as "does not exist" and leads
        // CreateFaceDatabase to attempt creation.
        if (_parameters.UseOriginalPath)
            return File.Exists(_parameters.ResolveDatabasePath());
        try
        {
            // The connection is opened only as a probe and is disposed immediately.
            using (ConnectToDatabase()) { }
            return true;
        }
        catch (Exception e)
        {
            LogMgr.LogException(e, string.Empty);
            return false;
        }
    }

    // Метод, удаляющий файл базы данных
    public bool DropDatabase(string removedFilePath)
    {
        // Удалить БД
        try
        {
            // With UseOriginalPath, the server-side drop runs only when the given file exists.
            // Without it, the drop always runs against the configured database, and
            // removedFilePath is not used at all.
            if (!_parameters.UseOriginalPath || File.Exists(removedFilePath))
                FbConnection.DropDatabase(GetConnectionString());
        }
        catch (Exception e)
        {
            // With UseOriginalPath, a drop failure is only logged, and the method goes on to
            // delete the file directly. Without it, the failure is returned as false.
            if (_parameters.UseOriginalPath)
                LogMgr.LogException(e, string.Empty);
            else
                return false;
        }
        // Server-only mode ends here with success once the drop has not thrown.
        if (!_parameters.UseOriginalPath)
            return true;
        // Удалить файл БД
        if (File.Exists(removedFilePath))
            File.Delete(removedFilePath);
        // The result reflects only whether the file is gone afterwards. For example, when the file
        // never existed, the method returns true.
        return !File.Exists(removedFilePath);
    }

    // Метод, возвращающий значение существует ли таблица
    private bool TableExists(String table, FbConnection connection)
    {
        try
        {
            // Looks the table up in the rdb$relations system table, where unquoted names are
            // stored upper-cased. For example, "p_x_g" and "P_X_G" both match. The name is
            // formatted into the SQL text and comes only from the class's table-name fields. A row
            // present means the table exists.
            using (var reader =
                new FbCommand(
                    string.Format("select * from rdb$relations where rdb$relation_name = '{0}';",
                        table.ToUpperInvariant()), connection).ExecuteReader())
            {
                return reader.Read();
            }
        }
        catch (Exception ex)
        {
            LogMgr.LogException(ex, string.Empty);
            // Query errors are logged and reported as "no table", which sends CreateFaceDatabase
            // down the create path.
            return false;
        }
    }

    // Освобождение ресурсов
    public void Dispose()
    {

    }

    // Методы, проверящие существуют ли таблицы
    public bool PersonsTableExists(FbConnection con)
    {
        return TableExists(_personsTable, con);
    }

    public bool GroupsTableExists(FbConnection con)
    {
        return TableExists(_groupsTable, con);
    }

    public bool PersonGroupTableExists(FbConnection con)
    {
        return TableExists(_personsxgroupsTable, con);
    }

    // Методы, создающие таблицы
    public bool CreatePersonsTable(FbConnection con)
    {
        try
        {
            // Составляем запрос
            var builder = new StringBuilder();
            // Column order here is a contract. InsertRecordCore uses INSERT without a column list,
            // so its thirteen parameters must stay in exactly this order: id, userid, lastname,
            // firstname, patronymic, companyname, job, phone, additionalinfo, groups, patterns,
            // fir, portrait. Adding or moving a column means changing that insert too.
            builder.AppendFormat("CREATE TABLE {0}", _personsTable);
            builder.Append(" (");
            // CHAR(16) OCTETS holds the 16 raw bytes of a Guid, which is what FbDbType.Guid
            // parameters and reader.GetGuid read and write.
            builder.AppendFormat("{0} {1}, ", "id", "CHAR(16) CHARACTER SET OCTETS NOT NULL PRIMARY KEY");
            builder.AppendFormat("{0} {1}, ", "userid", "BIGINT NOT NULL");
            // The UNICODE_CI_AI collation makes comparisons and ordering on these text columns
            // case-insensitive and accent-insensitive.
            builder.AppendFormat("{0} {1}, ", "lastname", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            builder.AppendFormat("{0} {1}, ", "firstname", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            builder.AppendFormat("{0} {1}, ", "patronymic", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            builder.AppendFormat("{0} {1}, ", "companyname", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            builder.AppendFormat("{0} {1}, ", "job", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            builder.AppendFormat("{0} {1}, ", "phone", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            builder.AppendFormat("{0} {1}, ", "additionalinfo", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            // The four BLOB columns hold BinaryFormatter output, or an empty array for fir. They
            // are opaque to SQL and are decoded only in C#.
            builder.AppendFormat("{0} {1}, ", "groups", "BLOB");
            builder.AppendFormat("{0} {1}, ", "patterns", "BLOB");
            builder.AppendFormat("{0} {1}, ", "fir", "BLOB");
            builder.AppendFormat("{0} {1}", "portrait", "BLOB");
            builder.Append(" )");
            builder.Append(" ;");

            var createPersonsTable = new FbCommand(builder.ToString(), con);

            // И выполняем его
            createPersonsTable.ExecuteNonQuery();

            // Очищаем строку запроса, создаем индексы
            builder.Clear();

            // Index names are "ia" plus a lowercased 32-hex-digit Guid with its first three digits
            // dropped, giving 2 + 29 = 31 characters. The random part keeps repeated schema
            // creation from colliding with existing index names. Each index is computed by a
            // single column expression.
            builder.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", _personsTable, "lastname",
                "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));

            // ToString produced an independent string, so clearing the builder afterwards does not
            // alter the CommandText already assigned. The same command object is reused for all
            // four index statements.
            createPersonsTable.CommandText = builder.ToString();

            builder.Clear();

            createPersonsTable.ExecuteNonQuery();

            builder.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", _personsTable, "firstname",
                "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));

            createPersonsTable.CommandText = builder.ToString();

            builder.Clear();

            createPersonsTable.ExecuteNonQuery();

            builder.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", _personsTable, "patronymic",
                "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));

            createPersonsTable.CommandText = builder.ToString();

            builder.Clear();

            createPersonsTable.ExecuteNonQuery();

            builder.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", _personsTable, "additionalinfo",
                "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));

            createPersonsTable.CommandText = builder.ToString();

            builder.Clear();

            createPersonsTable.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            LogMgr.LogException(ex, string.Empty);
            return false;
        }
        return true;
    }

    public bool CreateGroupsTable(FbConnection con)
    {
        try
        {
            // Составляем запрос
            var builder = new StringBuilder();

            builder.AppendFormat("CREATE TABLE {0}", _groupsTable);
            builder.Append(" (");
            // Positional inserts in InsertGroupInfoCore and ordinal reads in ReadGroups both
            // depend on this exact column order: id, name, color, isalarm.
            builder.AppendFormat("{0} {1}, ", "id", "CHAR(16) CHARACTER SET OCTETS NOT NULL PRIMARY KEY");
            builder.AppendFormat("{0} {1}, ", "name", "VARCHAR(64) CHARACTER SET UTF8");
            builder.AppendFormat("{0} {1}, ", "color", "INTEGER NOT NULL");
            // The last column is filled from FaceGroup.Intercept through a Boolean parameter and
            // read back with GetBoolean.
            builder.AppendFormat("{0} {1}", "isalarm", "INTEGER NOT NULL");
            builder.Append(" )");
            builder.Append(" ;");


            var createGroupsTable = new FbCommand(builder.ToString(), con);

            // И выполняем его
            createGroupsTable.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            LogMgr.LogException(ex, string.Empty);
            return false;
        }
        return true;
    }

    public bool CreatePersonGroupTable(FbConnection con)
    {
        try
        {
            // Составляем запрос
            var builder = new StringBuilder();

            builder.AppendFormat("CREATE TABLE {0}", _personsxgroupsTable);
            builder.Append(" (");
            // The link table has no key or uniqueness constraint. Duplicate pairs are prevented
            // only because the update paths delete a person's rows before reinserting them. The
            // two indexes that follow support lookups and deletes by person_id and by group_id.
            builder.AppendFormat("{0} {1}, ", "person_id", "CHAR(16) CHARACTER SET OCTETS NOT NULL");
            builder.AppendFormat("{0} {1}", "group_id", "CHAR(16) CHARACTER SET OCTETS NOT NULL");
            builder.Append(" )");
            builder.Append(" ;");

            var createPersonsGroupsTable = new FbCommand(builder.ToString(), con);

            // И выполняем его
            createPersonsGroupsTable.ExecuteNonQuery();

            // Очищаем строку запроса, создаем индексы
            builder.Clear();

            builder.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", _personsxgroupsTable, "person_id",
                "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));

            createPersonsGroupsTable.CommandText = builder.ToString();

            builder.Clear();

            createPersonsGroupsTable.ExecuteNonQuery();

            builder.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", _personsxgroupsTable, "group_id",
                "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));

            createPersonsGroupsTable.CommandText = builder.ToString();

            builder.Clear();

            createPersonsGroupsTable.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            LogMgr.LogException(ex, string.Empty);
            return false;
        }
        return true;
    }


    /// <summary>
    /// Writes one persons row, then one link row per group, all through the caller's command. That
    /// command carries the caller's transaction, so AddPerson commits the row and its links
    /// together or not at all. The INSERT is positional and relies on the column order from
    /// CreatePersonsTable.
    /// </summary>
    private void InsertRecordCore(FaceRecord record, FacePatterns facePatterns, FbCommand fbCommand)
    {
        fbCommand.CommandText = string.Format("INSERT INTO {0} VALUES (@Id, @UID, @LastName, @FirstName, @Patronymic, @CompanyName, @Job, @Phone, @AddInfo, @Groups, @Patterns, @FIR, @Portrait);", _personsTable);
        // Добавляем критерии
        var p1 = new FbParameter("@Id", FbDbType.Guid);
        p1.Value = record.Id;
        fbCommand.Parameters.Add(p1);

        var p2 = new FbParameter("@UID", FbDbType.BigInt);
        // userid is always written as 0 here and in both update paths.
        p2.Value = 0;
        fbCommand.Parameters.Add(p2);

        var p3 = new FbParameter("@LastName", FbDbType.VarChar, NameMaxLength);
        p3.Value = record.LastName;
        fbCommand.Parameters.Add(p3);

        var p4 = new FbParameter("@FirstName", FbDbType.VarChar, NameMaxLength);
        p4.Value = record.FirstName;
        fbCommand.Parameters.Add(p4);

        var p5 = new FbParameter("@Patronymic", FbDbType.VarChar, NameMaxLength);
        p5.Value = record.Patronymic;
        fbCommand.Parameters.Add(p5);

        var p6 = new FbParameter("@CompanyName", FbDbType.VarChar, NameMaxLength);
        // companyname, job and phone are always written as null, and ReadPersons never reads them
        // back.
        p6.Value = null;
        fbCommand.Parameters.Add(p6);

        var p7 = new FbParameter("@Job", FbDbType.VarChar, NameMaxLength);
        p7.Value = null;
        fbCommand.Parameters.Add(p7);

        var p8 = new FbParameter("@Phone", FbDbType.VarChar, NameMaxLength);
        p8.Value = null;
        fbCommand.Parameters.Add(p8);

        var p9 = new FbParameter("@AddInfo", FbDbType.VarChar, NameMaxLength);
        p9.Value = record.AdditionalInfo;
        fbCommand.Parameters.Add(p9);

        FbParameter p10 = new FbParameter("@Groups", FbDbType.Array);
        MemoryStream memstreamGroups = new MemoryStream();
        BinaryFormatter formatterGroups = new BinaryFormatter();
        // The group membership blob is a BinaryFormatter-serialized List<Guid> of group ids, in
        // record.Groups order. An empty group list still yields a serialized empty list rather
        // than a null column. ReadPersons decodes this blob, not the link table.
        var list = record.Groups.Select(group => group.Id).ToList();
        memstreamGroups = new MemoryStream();
        formatterGroups.Serialize(memstreamGroups, list);
        p10.Value = memstreamGroups.ToArray();
        fbCommand.Parameters.Add(p10);

        var p11 = new FbParameter("@Patterns", FbDbType.Array);
        byte[] patterns;
        MemoryStream memstreamPattern = new MemoryStream();
        BinaryFormatter formatterPattern = new BinaryFormatter();
        // The whole FacePatterns object is serialized into the patterns column. GetFacePatterns
        // deserializes it back with a cast to FacePatterns.
        formatterPattern.Serialize(memstreamPattern, facePatterns);
        patterns = memstreamPattern.ToArray();
        p11.Value = patterns;
        fbCommand.Parameters.Add(p11);

        var p12 = new FbParameter("@Portrait", FbDbType.Array);
        // The portrait is taken from the patterns object and stored separately, so it can be read
        // without deserializing all patterns.
        var portrait = facePatterns.GetPortrait();
        memstreamPattern = new MemoryStream();
        formatterPattern.Serialize(memstreamPattern, portrait);
        p12.Value = memstreamPattern.ToArray();
        fbCommand.Parameters.Add(p12);

        var p13 = new FbParameter("@FIR", FbDbType.Array);
        // fir is always stored as an empty byte array, never null.
        p13.Value = new byte[0];
        fbCommand.Parameters.Add(p13);

        fbCommand.ExecuteNonQuery();
        // Parameters must be cleared before the link-table statements reuse the same command.
        // Otherwise the thirteen insert parameters would still be attached.
        fbCommand.Parameters.Clear();

        // One INSERT per group, with fresh @pid and @gid parameters each time. Two groups give two
        // link rows with the same person_id.
        foreach (var group in record.Groups)
        {
            fbCommand.CommandText = string.Format("INSERT INTO {0} VALUES (@pid, @gid);",
                _personsxgroupsTable);

            var p = new FbParameter("@pid", FbDbType.Guid);
            p.Value = record.Id;
            fbCommand.Parameters.Add(p);

            p = new FbParameter("@gid", FbDbType.Guid);
            p.Value = group.Id;
            fbCommand.Parameters.Add(p);

            fbCommand.ExecuteNonQuery();
            fbCommand.Parameters.Clear();
        }
    }

    /// <summary>
    /// Overwrites every persons column except id with the same values InsertRecordCore would write,
    /// then replaces the person's link rows. An UPDATE that matches no row raises no error here, so
    /// the link rows are still deleted and reinserted for that id.
    /// </summary>
    private void UpdateRecordCore(FaceRecord record, FacePatterns facePatterns, FbCommand fbCommand)
    {
        // Составляем запрос
        fbCommand.CommandText = string.Format("UPDATE {0} SET userid=@UID, lastname=@LastName, firstname=@FirstName, patronymic=@Patronymic, companyname=@CompanyName, job=@Job, phone=@Phone, additionalinfo=@AddInfo, groups=@Groups, patterns=@Patterns, fir=@FIR, portrait=@Portrait WHERE id=@Id;", _personsTable);

        // Добавляем критерии
        var p1 = new FbParameter("@Id", FbDbType.Guid);
        p1.Value = record.Id;
        fbCommand.Parameters.Add(p1);

        var p2 = new FbParameter("@UID", FbDbType.BigInt);
        p2.Value = 0;
        fbCommand.Parameters.Add(p2);

        var p3 = new FbParameter("@LastName", FbDbType.VarChar, NameMaxLength);
        p3.Value = record.LastName;
        fbCommand.Parameters.Add(p3);

        var p4 = new FbParameter("@FirstName", FbDbType.VarChar, NameMaxLength);
        p4.Value = record.FirstName;
        fbCommand.Parameters.Add(p4);

        var p5 = new FbParameter("@Patronymic", FbDbType.VarChar, NameMaxLength);
        p5.Value = record.Patronymic;
        fbCommand.Parameters.Add(p5);

        var p6 = new FbParameter("@CompanyName", FbDbType.VarChar, NameMaxLength);
        p6.Value = null;
        fbCommand.Parameters.Add(p6);

        var p7 = new FbParameter("@Job", FbDbType.VarChar, NameMaxLength);
        p7.Value = null;
        fbCommand.Parameters.Add(p7);

        var p8 = new FbParameter("@Phone", FbDbType.VarChar, NameMaxLength);
        p8.Value = null;
        fbCommand.Parameters.Add(p8);

        var p9 = new FbParameter("@AddInfo", FbDbType.VarChar, NameMaxLength);
        p9.Value = record.AdditionalInfo;
        fbCommand.Parameters.Add(p9);

        FbParameter p10 = new FbParameter("@Groups", FbDbType.Array);
        MemoryStream memstreamGroups = new MemoryStream();
        BinaryFormatter formatterGroups = new BinaryFormatter();
        var list = record.Groups.Select(group => group.Id).ToList();
        memstreamGroups = new MemoryStream();
        formatterGroups.Serialize(memstreamGroups, list);
        p10.Value = memstreamGroups.ToArray();
        fbCommand.Parameters.Add(p10);

        var p11 = new FbParameter("@Patterns", FbDbType.Array);
        byte[] patterns;
        MemoryStream memstreamPattern = new MemoryStream();
        BinaryFormatter formatterPattern = new BinaryFormatter();
        formatterPattern.Serialize(memstreamPattern, facePatterns);
        patterns = memstreamPattern.ToArray();
        p11.Value = patterns;
        fbCommand.Parameters.Add(p11);

        var p12 = new FbParameter("@Portrait", FbDbType.Array);
        var portrait = facePatterns.GetPortrait();
        memstreamPattern = new MemoryStream();
        formatterPattern.Serialize(memstreamPattern, portrait);
        p12.Value = memstreamPattern.ToArray();
        fbCommand.Parameters.Add(p12);

        var p13 = new FbParameter("@FIR", FbDbType.Array);
        p13.Value = new byte[0];
        fbCommand.Parameters.Add(p13);
        // Выполняем запрос
        fbCommand.ExecuteNonQuery();
        // Очищаем коллекцию параметров
        fbCommand.Parameters.Clear();

        // Сначала очищаем таблицу пересечения для этого человека, чтобы сделать сопоставление с новыми группами
        fbCommand.CommandText = string.Format("DELETE FROM {0} WHERE person_id=@pid", _personsxgroupsTable);
        // Deleting every existing link row for the person before inserting makes the link table
        // mirror record.Groups exactly. For example, moving from groups {A, B} to {B} deletes both
        // rows and inserts only B.
        var p = new FbParameter("@pid", FbDbType.Guid);
        p.Value = record.Id;
        fbCommand.Parameters.Add(p);
        fbCommand.ExecuteNonQuery();
        fbCommand.Parameters.Clear();

        // Вставляем в таблицу пересечения
        foreach (var group in record.Groups)
        {
            fbCommand.CommandText = string.Format("INSERT INTO {0} VALUES (@pid, @gid);",
                _personsxgroupsTable);

            p = new FbParameter("@pid", FbDbType.Guid);
            p.Value = record.Id;
            fbCommand.Parameters.Add(p);

            p = new FbParameter("@gid", FbDbType.Guid);
            p.Value = group.Id;
            fbCommand.Parameters.Add(p);

            fbCommand.ExecuteNonQuery();
            fbCommand.Parameters.Clear();
        }
    }

    /// <summary>
    /// Same as UpdateRecordCore, but it leaves patterns, fir and portrait untouched. Names, info,
    /// the groups blob and the link rows are rewritten.
    /// </summary>
    private void UpdateRecordInfoOnlyCore(FaceRecord record, FbCommand fbCommand)
    {
        fbCommand.CommandText = string.Format("UPDATE {0} SET userid=@UID, lastname=@LastName, firstname=@FirstName, patronymic=@Patronymic, companyname=@CompanyName, job=@Job, phone=@Phone, additionalinfo=@AddInfo, groups=@Groups WHERE id=@Id;", _personsTable);

        // Добавляем критерии
        var p1 = new FbParameter("@Id", FbDbType.Guid);
        p1.Value = record.Id;
        fbCommand.Parameters.Add(p1);

        var p2 = new FbParameter("@UID", FbDbType.BigInt);
        p2.Value = 0;
        fbCommand.Parameters.Add(p2);

        var p3 = new FbParameter("@LastName", FbDbType.VarChar, NameMaxLength);
        p3.Value = record.LastName;
        fbCommand.Parameters.Add(p3);

        var p4 = new FbParameter("@FirstName", FbDbType.VarChar, NameMaxLength);
        p4.Value = record.FirstName;
        fbCommand.Parameters.Add(p4);

        var p5 = new FbParameter("@Patronymic", FbDbType.VarChar, NameMaxLength);
        p5.Value = record.Patronymic;
        fbCommand.Parameters.Add(p5);

        var p6 = new FbParameter("@CompanyName", FbDbType.VarChar, NameMaxLength);
        p6.Value = null;
        fbCommand.Parameters.Add(p6);

        var p7 = new FbParameter("@Job", FbDbType.VarChar, NameMaxLength);
        p7.Value = null;
        fbCommand.Parameters.Add(p7);

        var p8 = new FbParameter("@Phone", FbDbType.VarChar, NameMaxLength);
        p8.Value = null;
        fbCommand.Parameters.Add(p8);

        var p9 = new FbParameter("@AddInfo", FbDbType.VarChar, NameMaxLength);
        p9.Value = record.AdditionalInfo;
        fbCommand.Parameters.Add(p9);

        FbParameter p10 = new FbParameter("@Groups", FbDbType.Array);
        MemoryStream memstreamGroups = new MemoryStream();
        BinaryFormatter formatterGroups = new BinaryFormatter();
        // The groups blob is rebuilt from record.Groups so that it stays consistent with the link
        // rows rewritten below.
        var list = record.Groups.Select(group => group.Id).ToList();
        memstreamGroups = new MemoryStream();
        formatterGroups.Serialize(memstreamGroups, list);
        p10.Value = memstreamGroups.ToArray();
        fbCommand.Parameters.Add(p10);

        // Выполняем запрос
        fbCommand.ExecuteNonQuery();
        // Очищаем коллекцию параметров
        fbCommand.Parameters.Clear();


        // Сначала очищаем таблицу пересечения для этого человека, чтобы сделать сопоставление с новыми группами
        fbCommand.CommandText = string.Format("DELETE FROM {0} WHERE person_id=@pid", _personsxgroupsTable);
        var p = new FbParameter("@pid", FbDbType.Guid);
        p.Value = record.Id;
        fbCommand.Parameters.Add(p);
        fbCommand.ExecuteNonQuery();
        fbCommand.Parameters.Clear();


        // Вставляем в таблицу пересечения
        foreach (var group in record.Groups)
        {
            fbCommand.CommandText = string.Format("INSERT INTO {0} VALUES (@pid, @gid);",
                _personsxgroupsTable);

            p = new FbParameter("@pid", FbDbType.Guid);
            p.Value = record.Id;
            fbCommand.Parameters.Add(p);

            p = new FbParameter("@gid", FbDbType.Guid);
            p.Value = group.Id;
            fbCommand.Parameters.Add(p);

            fbCommand.ExecuteNonQuery();
            fbCommand.Parameters.Clear();
        }

    }

    // Удалить запись из БД
    public bool DeletePersons(List<Guid> guids)
    {
        // All deletions run in one transaction on one connection. If any statement throws, nothing
        // is committed, the exception is logged, and false is returned. An empty list commits an
        // empty transaction and returns true.
        try
        {
            using (var con = ConnectToDatabase())
            using (var transaction = con.BeginTransaction())
            {
                using (var fbCommand = new FbCommand(String.Empty, con, transaction))
                {
                    foreach (var id in guids)
                    {
                        // Parameters are cleared at the top of each iteration, not after the
                        // link-table delete, because that second statement depends on @Id still
                        // being bound.
                        fbCommand.CommandText = string.Format("DELETE FROM {0} WHERE id=@Id", _personsTable);
                        // Сначала очищаем коллекцию параметров
                        fbCommand.Parameters.Clear();
                        // Добавляем критерий
                        var p = new FbParameter("@Id", FbDbType.Guid);
                        p.Value = id;
                        fbCommand.Parameters.Add(p);
                        // Выполнение запроса
                        fbCommand.ExecuteNonQuery();

                        //Удаляем из таблицы соответствия
                        fbCommand.CommandText = string.Format("DELETE FROM {0} WHERE person_id=@Id",
                            _personsxgroupsTable);
                        // Reuses the @Id parameter bound for the persons delete, so the same Guid
                        // removes the person's link rows.
                        fbCommand.ExecuteNonQuery();
                    }
                }
                // Disposing the transaction without this commit, as happens on any exception,
                // rolls all of the deletions back.
                transaction.Commit();
            }
        }
        catch (Exception ex)
        {
            LogMgr.LogException(ex, string.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Loads every person with names, info and group memberships, but not patterns, so it stays
    /// light. Group ids from each row's blob are resolved against the caller's groups list. Ids
    /// with no match, for example those of a group removed by DeleteGroups, are silently dropped.
    /// Connection or read errors are not caught and propagate to the caller.
    /// </summary>
    public List<FaceRecord> ReadPersons(List<FaceGroup> groups)
    {
        List<FaceRecord> list = new List<FaceRecord>();
        using (var con = ConnectToDatabase())
        using (var command = new FbCommand(String.Empty, con))
        {
            var builder = new StringBuilder();
            builder.Append("SELECT");
            builder.Append(
                " id, userid, lastname, firstname, patronymic, companyname, job, phone, additionalinfo, groups, ");
            // patterns is not selected. fir and portrait are selected but never read below, and
            // GetFacePatterns fetches patterns per person on demand.
            builder.Append("fir, portrait");
            builder.AppendFormat(" FROM {0}", _personsTable);
            command.CommandText = builder.ToString();
            using (var reader = command.ExecuteReader())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                while (reader.Read())
                {
                    // Ordinals follow the SELECT list: 0 id, 2 lastname, 3 firstname, 4
                    // patronymic, 8 additionalinfo. Null text columns become null strings.
                    FaceRecord record = new FaceRecord
                    {
                        Id = reader.GetGuid(0),
                        LastName = reader.IsDBNull(2) ? null : reader.GetString(2),
                        FirstName = reader.IsDBNull(3) ? null : reader.GetString(3),
                        Patronymic = reader.IsDBNull(4) ? null : reader.GetString(4),
                        Groups = new List<FaceGroup>(),
                        AdditionalInfo = reader.IsDBNull(8) ? null : reader.GetString(8)
                    };
                    // A NULL blob arrives as DBNull, which the as-cast turns into null. That
                    // leaves the record with an empty, non-null Groups list.
                    var pluginIds = reader.GetValue(9) as byte[];
                    if (pluginIds != null)
                    {
                        using (MemoryStream memStream = new MemoryStream(pluginIds))
                        {
                            foreach (var id in (List<Guid>)formatter.Deserialize(memStream))
                            {
                                var currentId = id;
                                // Linear lookup per id. For example, a blob holding {A, B} read
                                // with a groups list containing only A yields Groups = [A].
                                var group = groups.FirstOrDefault(g => g.Id == currentId);
                                if (group != null)
                                {
                                    record.Groups.Add(group);
                                }
                            }
                        }
                    }
                    list.Add(record);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Returns the deserialized patterns for one person id. It returns null when no row matches and
    /// also when anything fails, such as a connection error or undecodable blob, after logging the
    /// failure. Callers cannot tell "no such person" from "read failed".
    /// </summary>
    public FacePatterns GetFacePatterns(Guid guid)
    {
        try
        {
            using (var con = ConnectToDatabase())
            using (var command = new FbCommand(String.Empty, con))
            {
                command.CommandText = string.Format("SELECT FIRST 1 id, patterns FROM {0} WHERE id = @Id",
                    _personsTable);
                var idParam = new FbParameter("@Id", FbDbType.Guid) { Value = guid };
                command.Parameters.Add(idParam);
                using (var reader = command.ExecuteReader())
                {
                    var formatterPattern = new BinaryFormatter();

                    // No matching row ends the method with null before any deserialization.
                    if (!reader.Read())
                        return null;
                    // A NULL patterns column makes the as-cast produce null, and MemoryStream
                    // rejects a null buffer. That exception is caught below, so the method returns
                    // null.
                    using (var memstream = new MemoryStream(reader.GetValue(1) as byte[]))
                    {
                        return formatterPattern.Deserialize(memstream) as FacePatterns;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogMgr.LogException(ex, "GetFacePatterns");
            return null;
        }

    }

    /// <summary>
    /// Inserts the person and its link rows on a fresh connection in a single transaction. Any
    /// failure, including a duplicate id violating the primary key, is logged and reported as
    /// false, with nothing committed.
    /// </summary>
    public bool AddPerson(FaceRecord record, FacePatterns facePatterns)
    {
        try
        {
            using (var con = ConnectToDatabase())
            using (var transaction = con.BeginTransaction())
            {
                using (var fbCommand = new FbCommand(String.Empty, con, transaction))
                {
                    InsertRecordCore(record, facePatterns, fbCommand);
                }
                transaction.Commit();
            }
        }
        catch (Exception ex)
        {
            LogMgr.LogException(ex, string.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Transactional wrapper around UpdateRecordCore. The row update, link deletion and link
    /// inserts either all commit or all roll back.
    /// </summary>
    public bool UpdatePerson(FaceRecord record, FacePatterns facePatterns)
    {
        try
        {
            using (var con = ConnectToDatabase())
            using (var transaction = con.BeginTransaction())
            {
                using (var fbCommand = new FbCommand(String.Empty, con, transaction))
                {
                    UpdateRecordCore(record, facePatterns, fbCommand);
                }
                transaction.Commit();
            }
        }
        catch (Exception ex)
        {
            LogMgr.LogException(ex, string.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Transactional wrapper around UpdateRecordInfoOnlyCore. It runs synchronously on the calling
    /// thread and returns true only after the commit.
    /// </summary>
    public bool UpdatePersonNoPatternsAsync(FaceRecord record)
    {
        try
        {
            using (var con = ConnectToDatabase())
            using (var transaction = con.BeginTransaction())
            {
                using (var fbCommand = new FbCommand(String.Empty, con, transaction))
                {
                    UpdateRecordInfoOnlyCore(record, fbCommand);
                }
                transaction.Commit();
            }
        }
        catch (Exception ex)
        {
            LogMgr.LogException(ex, string.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Inserts one group row positionally, in the order id, name, color, isalarm. Parameters are
    /// cleared afterwards so the shared command can be reused for the next group in the loop of
    /// AddGroups.
    /// </summary>
    private void InsertGroupInfoCore(FaceGroup group, FbCommand fbCommand)
    {
        // Составляем запрос
        fbCommand.CommandText = string.Format("INSERT INTO {0} VALUES (@Id, @Name, @Color, @Alarm);", _groupsTable);

        // Добавляем критерии
        var p1 = new FbParameter("@Id", FbDbType.Guid);
        p1.Value = group.Id;
        fbCommand.Parameters.Add(p1);

        var p2 = new FbParameter("@Name", FbDbType.VarChar, NameMaxLength);
        p2.Value = group.Name;
        fbCommand.Parameters.Add(p2);

        var p3 = new FbParameter("@Color", FbDbType.Integer);
        p3.Value = group.Color;
        fbCommand.Parameters.Add(p3);

        var p4 = new FbParameter("@Alarm", FbDbType.Boolean);
        p4.Value = group.Intercept;
        fbCommand.Parameters.Add(p4);

        // Выполняем запрос
        fbCommand.ExecuteNonQuery();
        // Очищаем коллекцию параметров
        fbCommand.Parameters.Clear();
    }

    /// <summary>
    /// Rewrites name, color and the alarm flag for the row whose id matches. A group id not in the
    /// table updates nothing and raises no error.
    /// </summary>
    private void UpdateGroupInfoCore(FaceGroup group, FbCommand fbCommand)
    {
        // Составляем запрос
        fbCommand.CommandText = string.Format(
            "UPDATE {0} SET name=@Name, color=@Color, isalarm=@Alarm WHERE id=@Id", _groupsTable);

        // Добавляем критерии
        var p1 = new FbParameter("@Id", FbDbType.Guid);
        p1.Value = group.Id;
        fbCommand.Parameters.Add(p1);

        var p2 = new FbParameter("@Name", FbDbType.VarChar, NameMaxLength);
        p2.Value = group.Name;
        fbCommand.Parameters.Add(p2);

        var p3 = new FbParameter("@Color", FbDbType.Integer);
        p3.Value = group.Color;
        fbCommand.Parameters.Add(p3);

        var p4 = new FbParameter("@Alarm", FbDbType.Boolean);
        p4.Value = group.Intercept;
        fbCommand.Parameters.Add(p4);

        // Выполняем запрос
        fbCommand.ExecuteNonQuery();
        // Очищаем коллекцию параметров
        fbCommand.Parameters.Clear();
    }

    /// <summary>
    /// Inserts all groups in one transaction, so a failure on any one, such as a duplicate id,
    /// leaves none of them stored. It is also used by CreateFaceDatabase to seed the two default
    /// groups.
    /// </summary>
    public bool AddGroups(List<FaceGroup> groups)
    {
        try
        {
            using (var con = ConnectToDatabase())
            using (var transaction = con.BeginTransaction())
            {
                using (var fbCommand = new FbCommand(String.Empty, con, transaction))
                {
                    foreach (var group in groups)
                    {
                        InsertGroupInfoCore(group, fbCommand);
                    }
                }
                transaction.Commit();
            }
        }
        catch (Exception ex)
        {
            LogMgr.LogException(ex, string.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Removes only rows from the groups table. Link rows and persons' group blobs that still name
    /// a deleted id are left in place. ReadPersons ignores such ids because they no longer match
    /// any group read by ReadGroups.
    /// </summary>
    public bool DeleteGroups(List<Guid> ids)
    {
        try
        {
            using (var con = ConnectToDatabase())
            using (var transaction = con.BeginTransaction())
            {
                using (var fbCommand = new FbCommand(String.Empty, con, transaction))
                {
                    foreach (var id in ids)
                    {
                        fbCommand.CommandText = string.Format("DELETE FROM {0} WHERE id=@Id", _groupsTable);
                        // Сначала очищаем коллекцию параметров
                        fbCommand.Parameters.Clear();
                        // Добавляем критерий
                        var p = new FbParameter("@Id", FbDbType.Guid);
                        p.Value = id;
                        fbCommand.Parameters.Add(p);
                        // Выполнение запроса
                        fbCommand.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }
        catch (Exception ex)
        {
            LogMgr.LogException(ex, string.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Reads all groups using SELECT * with fixed ordinals, so the column order set in
    /// CreateGroupsTable must be kept. Errors are not caught and propagate to the caller. The
    /// second FaceGroup argument is always an empty string, as in the defaults seeded at creation.
    /// </summary>
    public List<FaceGroup> ReadGroups()
    {
        List<FaceGroup> list = new List<FaceGroup>();
        String query = String.Format("SELECT * FROM {0}", _groupsTable);
        using (var con = ConnectToDatabase())
        using (var command = new FbCommand(query, con))
        using (var reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                // Ordinal 0 is id, 1 name, 2 color and 3 the alarm flag.
                var id = reader.GetGuid(0);
                var name = reader.GetString(1);
                var color = reader.GetInt32(2);
                var alarmLimit = reader.GetBoolean(3);
                var group = new FaceGroup(id, string.Empty, name, color, alarmLimit);
                list.Add(group);
            }
        }
        return list;
    }

    /// <summary>
    /// Applies every group update in a single transaction. An exception from any one update rolls
    /// back all of them and returns false.
    /// </summary>
    public bool UpdateGroups(List<FaceGroup> groups)
    {
        try
        {
            using (var con = ConnectToDatabase())
            using (var transaction = con.BeginTransaction())
            {
                using (var fbCommand = new FbCommand(String.Empty, con, transaction))
                {
                    foreach (var group in groups)
                    {
                        UpdateGroupInfoCore(group, fbCommand);
                    }
                }
                transaction.Commit();
            }
        }
        catch (Exception ex)
        {
            LogMgr.LogException(ex, string.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Builds an in-memory copy of the whole database. Groups are read first, because ReadPersons
    /// needs them to resolve membership ids, and then each person's patterns are fetched with a
    /// separate query. Every step opens its own connection, so a database with N persons uses N + 2
    /// connections in sequence. Exceptions from ReadGroups or ReadPersons escape, while pattern
    /// failures only skip that person's binary data.
    /// </summary>
    public FaceDatabase GetDatabaseSnapshot()
    {
        var groupList = ReadGroups();
        var personList = ReadPersons(groupList);
        var binaryDataList = new List<FaceRecordBinaryData>();
        foreach (var person in personList)
        {
            // A null result, whether from a missing row or a failed read, skips only the binary
            // data. The person still appears in personList.
            var patterns = GetFacePatterns(person.Id);
            if (patterns == null)
                continue;
            // Each stored pattern becomes one binary-data entry tagged with the person's id. For
            // example, a person with three patterns contributes three entries.
            foreach (var facePattern in patterns.Array)
            {
                binaryDataList.Add(new FaceRecordBinaryData(person.Id, facePattern.CompressedPhoto,
                    facePattern.BinaryIndex));
            }
        }
        return new FaceDatabase(groupList, personList, binaryDataList);
    }
}
