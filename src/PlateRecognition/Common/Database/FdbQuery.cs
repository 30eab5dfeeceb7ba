/*
 * Stores and queries a Firebird database of cars, groups and a table that links cars to groups. A
 * shared static configuration decides the database file path and the connection string. Each
 * instance holds one connection, opened by Connect, which every table check, table creation and
 * read/write method uses. Connect therefore has to run first, or those methods catch the error and
 * return false. Batch writes run in one transaction per call on a reused command. A car's group
 * ids are stored twice, as a serialized blob in CARS and as rows in C_X_G; the filter queries
 * C_X_G, and reads deserialize the blob through a binder that allows only a few types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Database;
using FirebirdSql.Data.FirebirdClient;

namespace PlateRecognition.Common.Database
{
    using static PlateRecognition.Common.PlateRecognitionCommon;
    public class FdbQuery : IDisposable
    {
        /// <summary>
        /// Directory of the running executable, computed once when the type loads. Embedded and
        /// local databases are placed here rather than under the configured storage path.
        /// </summary>
        private static readonly string AppDirectory = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        /// <summary>
        /// Shared by all instances. Assigning a new Config affects every later path and connection
        /// string, but not connections that are already open.
        /// </summary>
        private static FirebirdConfig _config = new FirebirdConfig();
        /// <summary>
        /// Static flag, so the resolved database path is logged once per process, on the first
        /// GetDbPath call, whichever instance makes it.
        /// </summary>
        private static bool _writeToLog;

        public static FirebirdConfig Config { get { return _config; } set { _config = value; } }
        /// <summary>
        /// The single connection of this instance. Connect assigns it, and it is used by every
        /// table and data method. If it is null, BeginTransaction or command execution throws; each
        /// method catches that, logs it and returns false.
        /// </summary>
        private FbConnection _currConnection;

        /// <summary>
        /// Table names are uppercase because IsTableExists compares against the catalog with
        /// ToUpperInvariant, and Firebird stores the unquoted names from CREATE TABLE in uppercase.
        /// </summary>
        private const string CarsTableName = "CARS";
        private const string GroupsTableName = "GROUPS";
        /// <summary>
        /// Link table of car id and group id pairs. It repeats the groups blob of CARS in row form
        /// so that ApplyFilter can select cars by group in SQL.
        /// </summary>
        private const string CarsToGroupsMap = "C_X_G";
        /// <summary>
        /// Length given to every VARCHAR parameter. The DDL strings in CreateCarTable and
        /// CreateGroupsTable hard-code the same 64, so changing one means changing the other.
        /// </summary>
        public const int VarCharSize = 64;

        ~FdbQuery()
        {
            // Runs only when Dispose was never called, because Dispose suppresses finalization.
            Dispose();
        }

        /// <summary>
        /// Embedded and local modes combine DataBaseName, unchanged, with the executable directory,
        /// so subfolders in the name are kept. Server mode keeps only the file name and puts it
        /// under DatabaseStoragePath. For example, "db\cars.fdb" becomes "&lt;exe
        /// dir&gt;\db\cars.fdb" locally but "&lt;storage path&gt;\cars.fdb" in server mode. An
        /// absolute DataBaseName is returned as is by Path.Combine in the local branch.
        /// </summary>
        private static string GetDbPath()
        {
            var dbName = _config.DataBaseName;
            //Если задан режим local или embedded, то используем путь к запущенному файлу.
            string currFullPath;
            if ((_config.IsEmbedded) || (_config.IsLocalDatabaseStorage))
            {
                currFullPath = Path.Combine(AppDirectory, dbName);
            }
            else
            {
                currFullPath = Path.Combine(_config.DatabaseStoragePath, Path.GetFileName(dbName));
            }
            // Set before logging, so only the very first resolved path is written to the log, even
            // if Config changes later.
            if (!_writeToLog)
            {
                _writeToLog = true;
                Logger.LogInfo("DB Path: " + currFullPath);
            }
            return currFullPath;
        }

        /// <summary>
        /// Builds a fresh string from the current Config on every call, so Connect, CreateDatabase
        /// and IsDatabaseExists each see later config changes. The charset, dialect and packet size
        /// are fixed here and do not come from Config.
        /// </summary>
        private static string GenerateConnectionString()
        {
            var connString = new FbConnectionStringBuilder
            {
                ServerType = _config.IsEmbedded ? FbServerType.Embedded : FbServerType.Default,
                Port = _config.Port,
                DataSource = _config.Ip,
                UserID = _config.User,
                Password = _config.Password,
                Database = GetDbPath(),
                Charset = "UTF8",
                ConnectionTimeout = _config.ConnectionTimeoutSeconds,
                ConnectionLifeTime = _config.ConnectionLifeTimeSeconds,
                Dialect = 3,
                PacketSize = 16384
            };
            return connString.ToString();
        }

        public bool Connect()
        {
            try
            {
                // Each call assigns a new connection object. If opening fails, that object stays
                // assigned but is not open.
                _currConnection = new FbConnection(GenerateConnectionString());
                // Retries per TryFbOpen and may create the database on one specific error code.
                // When all attempts fail, the exception it rethrows is caught below and turned
                // into false.
                TryFbOpen(_currConnection);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                return false;
            }
        }
        
        /// <summary>
        /// Creates the database file at the path from GetDbPath. Only embedded and local modes
        /// create the folder first; in server mode the path goes to the server unchanged. TryFbOpen
        /// also calls this during a failed open, so a database can come into being while
        /// connecting.
        /// </summary>
        public bool CreateDatabase()
        {
            try {
                // The folder is taken from the full resolved path, so a name such as "db\cars.fdb"
                // makes the "db" subfolder exist before creation.
                var dbDir = Path.GetDirectoryName(GetDbPath());
                if ((_config.IsEmbedded)||(_config.IsLocalDatabaseStorage))
                {
                    if (!Directory.Exists(dbDir))
                    {
                        Directory.CreateDirectory(dbDir);
                    }
                }
                FbConnection.CreateDatabase(GenerateConnectionString());
                return true;
            }         
            catch (Exception ex)
            {
                // GetDbPath is called again only for the message; the one-time log flag keeps this
                // from logging a second path line.
                Logger.LogException(ex, "Не удалось создать БД : " + GetDbPath());
                return false;
            }
        }

        /// <summary>
        /// Works only in embedded or local mode. It copies a file named DataBaseName from the
        /// process's current working directory to the path GetDbPath resolves, and returns false
        /// when that mode is off or the source is absent.
        /// </summary>
        public bool ReplaceDatabaseFromServicePath()
        {
            try
            {
                if (!(_config.IsEmbedded || _config.IsLocalDatabaseStorage))
                {
                    return false;
                }
                // The working directory can differ from the executable directory that GetDbPath
                // uses; that difference is what makes source and target separate files.
                var workingDirectory = Directory.GetCurrentDirectory();
                var servicePath = Path.Combine(workingDirectory, _config.DataBaseName);
                if (!File.Exists(servicePath))
                {
                    return false;
                }
                var calculatedPath = GetDbPath();
                var dbDir = Path.GetDirectoryName(calculatedPath);
                if (!Directory.Exists(dbDir))
                {
                    Directory.CreateDirectory(dbDir);
                }
                // File.Copy without overwrite throws when the target exists, so an existing
                // database is never replaced. The exception is logged and false is returned; the
                // same happens when source and target are the same path.
                File.Copy(servicePath, calculatedPath);
                Logger.LogError("БД перенесена из " + servicePath + " в " + calculatedPath);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                return false;
            }
        }

        /// <summary>
        /// Opens the connection, retrying up to maxTryCnt times with delayBeetwenTry milliseconds
        /// between attempts. With the defaults this gives 10 attempts about 30 ms apart, roughly
        /// 0.3 s in total. If every attempt fails, the last error is logged and thrown to the
        /// caller.
        /// </summary>
        private void TryFbOpen(FbConnection c, int maxTryCnt = 10, int delayBeetwenTry = 30)
        {
            // Counts failed attempts. On success the loop breaks before the increment, so two
            // failures followed by a success leave tryCnt at 2, and that number is logged.
            int tryCnt = 0;
            bool success = false;
            // Keeps only the first IOException, which decides which log message is written.
            // lastError, by contrast, always holds the most recent failure, and that is what gets
            // thrown.
            IOException ioe = null;
            Exception lastError = null;
            do
            {
                try
                {
                    c.Open();
                    success = true;
                    break;
                }
                catch (FbException fbe)
                {
                    lastError = fbe;
                    // For this error code the database is created and the loop goes on to retry
                    // the open. The open can then succeed on a later attempt against the new file.
                    if (fbe.ErrorCode == 335544344)
                    {
                        CreateDatabase();
                    }
                    // This error code is rethrown at once, skipping the remaining attempts and the
                    // delay. Every other Firebird error is retried.
                    if (fbe.ErrorCode == 335544721)
                    {
                        throw fbe;
                    }
                }
                catch (IOException eio)
                {
                    // IOExceptions are retried, like Firebird errors other than the one rethrown
                    // above. Exceptions of any other type are not caught here and leave on the
                    // first attempt.
                    lastError = eio;
                    if (tryCnt == 0)
                    {
                        ioe = eio;
                    }
                    //По непонятной причине файлы базы данных могут оказаться заблокированы. 
                    /*Как выяснилось, заблокированы антивирусом при проверке файла. (разрыв произошёл после проверки)
                      Но лучше будет жать на try-retry */
                    //Ждём, вдруг файл разблокируется.
                }
                // Runs after every failed attempt, the last one included. With the defaults, ten
                // failures add ten 30 ms sleeps before the final error is thrown.
                Thread.Sleep(delayBeetwenTry);
                tryCnt++;
            } while (tryCnt < maxTryCnt);
            if (!success)
            {
                if (ioe != null)
                {
                    Logger.LogException(ioe, "Файл Бд заблокирован, возможно, антивирусом. Не удалось получить доступ к файлу.");
                }
                // Both catch blocks set lastError before the loop can end without success, so the
                // thrown value is the exception from the final attempt.
                throw lastError;
            }
            else
            {
                if (ioe != null)
                {
                    // The file was locked at least once, but a later attempt opened it; this is
                    // logged at debug level rather than as an error.
                    Logger.LogDebug(ioe.Message + "Файл Бд был ранее заблокирован, возможно, антивирусом. Удалось получить доступ к файлу после попытки номер " + tryCnt);
                } 
            }
        }
        /// <summary>
        /// For a file-based database, existence means the file is present. For a server, it means
        /// an open succeeds. A failed open is reported as false.
        /// </summary>
        public bool IsDatabaseExists()
        {
            if ((_config.IsEmbedded)|| (_config.IsLocalDatabaseStorage))
            {
                // For files, only the file's presence is checked; no open is attempted, so a
                // present but unreadable file still counts as existing.
                return File.Exists(GetDbPath());
            }

            try
            {
                using (var conn = new FbConnection(GenerateConnectionString()))
                {
                    // Goes through the same retry logic as Connect. For the error code that
                    // triggers CreateDatabase, this check itself can create the database and then
                    // report true.
                    TryFbOpen(conn);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                return false;
            }
        }

        /// <summary>
        /// Looks for a row with that relation name in the Firebird system table. The name is
        /// uppercased to match how unquoted identifiers are stored. Any error, including a missing
        /// connection, is logged and reported as false, so false means either that the table is
        /// absent or that the check failed.
        /// </summary>
        private bool IsTableExists(string tableName)
        {
            try
            {
                // The name is formatted straight into the SQL text; the callers in this class pass
                // only the table-name constants.
                using (var command = new FbCommand(string.Format("select * from rdb$relations where rdb$relation_name = '{0}';", tableName.ToUpperInvariant()), _currConnection))
                using (var reader = command.ExecuteReader())
                {
                    // True when at least one catalog row matches; no column of the row is read.
                    return reader.Read();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                return false;
            }
        }

        /// <summary>
        /// Disposes the connection but leaves the field assigned, so later calls on this instance
        /// fail inside their try blocks and return false. It can be called more than once.
        /// </summary>
        public void Dispose()
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (_currConnection != null)
            {
                _currConnection.Dispose();
            }
            // ReSharper restore ConditionIsAlwaysTrueOrFalse
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Same true/false meaning as IsTableExists, for CARS.
        /// </summary>
        public bool CarTableExists()
        {
            return IsTableExists(CarsTableName);
        }

        /// <summary>
        /// Same true/false meaning as IsTableExists, for GROUPS.
        /// </summary>
        public bool GroupsTableExists()
        {
            return IsTableExists(GroupsTableName);
        }

        /// <summary>
        /// Same true/false meaning as IsTableExists, for C_X_G.
        /// </summary>
        public bool MapTableExists()
        {
            return IsTableExists(CarsToGroupsMap);
        }

        /// <summary>
        /// Runs CREATE TABLE and then eight CREATE INDEX statements on one command, with no
        /// transaction object. A failure stops the sequence, is logged and returns false;
        /// statements already executed are not undone by this method.
        /// </summary>
        public bool CreateCarTable()
        {
            try
            {
                var createTableCmd = new StringBuilder();
                createTableCmd.AppendFormat("CREATE TABLE {0}", CarsTableName);
                createTableCmd.Append(" (");
                // id holds 16 raw bytes, matching the FbDbType.Guid parameters. Column order
                // matters: InsertCar writes with positional VALUES, and GetCars reads ordinals 0
                // to 14 from SELECT *.
                createTableCmd.AppendFormat("{0} {1}, ", "id", "CHAR(16) CHARACTER SET OCTETS NOT NULL PRIMARY KEY");
                createTableCmd.AppendFormat("{0} {1}, ", "userid", "BIGINT NOT NULL");
                createTableCmd.AppendFormat("{0} {1}, ", "plate", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                createTableCmd.AppendFormat("{0} {1}, ", "formatplate", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                createTableCmd.AppendFormat("{0} {1}, ", "lastname", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                createTableCmd.AppendFormat("{0} {1}, ", "firstname", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                createTableCmd.AppendFormat("{0} {1}, ", "patronymic", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                createTableCmd.AppendFormat("{0} {1}, ", "companyname", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                createTableCmd.AppendFormat("{0} {1}, ", "job", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                createTableCmd.AppendFormat("{0} {1}, ", "phone", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                createTableCmd.AppendFormat("{0} {1}, ", "additionalinfo", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                createTableCmd.AppendFormat("{0} {1}, ", "carvincode", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                createTableCmd.AppendFormat("{0} {1}, ", "carbrand", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                createTableCmd.AppendFormat("{0} {1}, ", "color", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                // Holds the BinaryFormatter bytes of GroupsIds written by InsertCar and UpdateCar
                // and read back in GetCars.
                createTableCmd.AppendFormat("{0} {1}", "groups", "BLOB");
                createTableCmd.Append(")");
                createTableCmd.Append(";");

                var cmd = new FbCommand(createTableCmd.ToString(), _currConnection);
                cmd.ExecuteNonQuery();

                createTableCmd.Clear();

                //Индексы
                createTableCmd.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CarsTableName, "plate", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                cmd.CommandText = createTableCmd.ToString();
                // The builder is cleared as soon as its text is assigned, so the next AppendFormat
                // starts from empty.
                createTableCmd.Clear();
                cmd.ExecuteNonQuery();

                createTableCmd.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CarsTableName, "lastname", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                cmd.CommandText = createTableCmd.ToString();
                createTableCmd.Clear();
                cmd.ExecuteNonQuery();

                createTableCmd.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CarsTableName, "firstname", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                cmd.CommandText = createTableCmd.ToString();
                createTableCmd.Clear();
                cmd.ExecuteNonQuery();

                createTableCmd.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CarsTableName, "patronymic", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                cmd.CommandText = createTableCmd.ToString();
                createTableCmd.Clear();
                cmd.ExecuteNonQuery();

                createTableCmd.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CarsTableName, "additionalinfo", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                cmd.CommandText = createTableCmd.ToString();
                createTableCmd.Clear();
                cmd.ExecuteNonQuery();

                createTableCmd.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CarsTableName, "carvincode", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                cmd.CommandText = createTableCmd.ToString();
                createTableCmd.Clear();
                cmd.ExecuteNonQuery();

                createTableCmd.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CarsTableName, "carbrand", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                cmd.CommandText = createTableCmd.ToString();
                createTableCmd.Clear();
                cmd.ExecuteNonQuery();

                createTableCmd.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CarsTableName, "color", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                cmd.CommandText = createTableCmd.ToString();
                createTableCmd.Clear();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates GROUPS with no indexes. The column order id, name, color, isalarm, isbarrier
        /// must stay in line with InsertGroup's positional VALUES and GetGroups' ordinal reads.
        /// </summary>
        public bool CreateGroupsTable()
        {
            try
            {
                var createTableCmd = new StringBuilder();
                createTableCmd.AppendFormat("CREATE TABLE {0}", GroupsTableName);
                createTableCmd.Append(" (");
                createTableCmd.AppendFormat("{0} {1}, ", "id", "CHAR(16) CHARACTER SET OCTETS NOT NULL PRIMARY KEY");
                createTableCmd.AppendFormat("{0} {1}, ", "name", "VARCHAR(64) CHARACTER SET UTF8");
                createTableCmd.AppendFormat("{0} {1}, ", "color", "INTEGER NOT NULL");
                createTableCmd.AppendFormat("{0} {1}, ", "isalarm", "INTEGER NOT NULL");
                createTableCmd.AppendFormat("{0} {1}", "isbarrier", "INTEGER NOT NULL");
                createTableCmd.Append(" )");
                createTableCmd.Append(" ;");

                var cmd = new FbCommand(createTableCmd.ToString(), _currConnection);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the link table with no key constraint, so the table itself does not reject
        /// repeated pairs. Both columns are indexed, for lookups by car in UpdateCar and RemoveCars
        /// and by group in ApplyFilter's subquery.
        /// </summary>
        public bool CreateMapTable()
        {
            try
            {
                var createTableCmd = new StringBuilder();
                createTableCmd.AppendFormat("CREATE TABLE {0}", CarsToGroupsMap);
                createTableCmd.Append(" (");
                createTableCmd.AppendFormat("{0} {1}, ", "car_id", "CHAR(16) CHARACTER SET OCTETS NOT NULL");
                createTableCmd.AppendFormat("{0} {1}", "group_id", "CHAR(16) CHARACTER SET OCTETS NOT NULL");
                createTableCmd.Append(")");
                createTableCmd.Append(";");

                var cmd = new FbCommand(createTableCmd.ToString(), _currConnection);
                cmd.ExecuteNonQuery();

                //Индексы
                createTableCmd.Clear();
                createTableCmd.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CarsToGroupsMap, "car_id", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                cmd.CommandText = createTableCmd.ToString();
                createTableCmd.Clear();
                cmd.ExecuteNonQuery();

                createTableCmd.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CarsToGroupsMap, "group_id", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                cmd.CommandText = createTableCmd.ToString();
                createTableCmd.Clear();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                return false;
            }
            return true;
        }

        #region Cars
        /// <summary>
        /// Uses the caller's command, so it takes part in the caller's transaction. It writes the
        /// CARS row and then one C_X_G row per group id. Parameters are cleared after each
        /// statement because the same command carries the next statement with its own parameter
        /// names.
        /// </summary>
        private void InsertCar(DbCar car, FbCommand command)
        {
            // Positional VALUES, so the parameter order here must follow the column order declared
            // in CreateCarTable.
            command.CommandText = string.Format("INSERT INTO {0} VALUES (@Id, @UID, @Plate, @PlateFormat, @LastName, @FirstName, @Patronymic, @CompanyName, @Job, @Phone, @AddInfo, @CarVinCode, @CarBrand, @Color, @Groups);", CarsTableName);

            var parameter = new FbParameter("@Id", FbDbType.Guid) { Value = car.Id };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@UID", FbDbType.BigInt) { Value = car.UserId };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Plate", FbDbType.VarChar, VarCharSize) { Value = car.SourcePlateString };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@PlateFormat", FbDbType.VarChar, VarCharSize) { Value = car.SourcePlateStringFormat };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@LastName", FbDbType.VarChar, VarCharSize) { Value = car.OwnerLastName };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@FirstName", FbDbType.VarChar, VarCharSize) { Value = car.OwnerFirstName };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Patronymic", FbDbType.VarChar, VarCharSize) { Value = car.OwnerPatronymic };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@CompanyName", FbDbType.VarChar, VarCharSize) { Value = car.CompanyName };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Job", FbDbType.VarChar, VarCharSize) { Value = car.Job };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Phone", FbDbType.VarChar, VarCharSize) { Value = car.Phone };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@AddInfo", FbDbType.VarChar, VarCharSize) { Value = car.AdditionalInfo };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@CarVinCode", FbDbType.VarChar, VarCharSize) { Value = car.CarVinCode };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@CarBrand", FbDbType.VarChar, VarCharSize) { Value = car.CarBrand };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Color", FbDbType.VarChar, VarCharSize) { Value = car.CarColor };
            command.Parameters.Add(parameter);

            // The group list is serialized with BinaryFormatter and passed as a byte array into
            // the BLOB column. GetCars accepts it only through GroupsIdsBinder.
            parameter = new FbParameter("@Groups", FbDbType.Array);
            var stream = new MemoryStream();
            var binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(stream, car.GroupsIds);
            parameter.Value = stream.ToArray();
            command.Parameters.Add(parameter);

            command.ExecuteNonQuery();
            command.Parameters.Clear();

            // GroupsIds must not be null, since it is enumerated here. With an empty list, only
            // the CARS row is written.
            foreach (var groupId in car.GroupsIds)
            {
                command.CommandText = string.Format("INSERT INTO {0} VALUES (@cid, @gid);", CarsToGroupsMap);

                parameter = new FbParameter("@cid", FbDbType.Guid) { Value = car.Id };
                command.Parameters.Add(parameter);
                parameter = new FbParameter("@gid", FbDbType.Guid) { Value = groupId };
                command.Parameters.Add(parameter);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        /// <summary>
        /// Matches the row on id. An id with no row updates nothing and raises no error, yet the
        /// link rows below are still deleted and written again for that id.
        /// </summary>
        private void UpdateCar(DbCar car, FbCommand command)
        {
            command.CommandText = string.Format("UPDATE {0} SET userid=@UID, plate=@Plate, formatplate=@PlateFormat, lastname=@LastName, firstname=@FirstName, patronymic=@Patronymic, companyname=@CompanyName, job=@Job, phone=@Phone, additionalinfo=@AddInfo, carvincode=@CarVinCode, carbrand=@CarBrand, color=@Color, groups=@Groups WHERE id=@Id;", CarsTableName);

            var parameter = new FbParameter("@Id", FbDbType.Guid) { Value = car.Id };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@UID", FbDbType.BigInt) { Value = car.UserId };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Plate", FbDbType.VarChar, VarCharSize) { Value = car.SourcePlateString };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@PlateFormat", FbDbType.VarChar, VarCharSize) { Value = car.SourcePlateStringFormat };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@LastName", FbDbType.VarChar, VarCharSize) { Value = car.OwnerLastName };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@FirstName", FbDbType.VarChar, VarCharSize) { Value = car.OwnerFirstName };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Patronymic", FbDbType.VarChar, VarCharSize) { Value = car.OwnerPatronymic };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@CompanyName", FbDbType.VarChar, VarCharSize) { Value = car.CompanyName };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Job", FbDbType.VarChar, VarCharSize) { Value = car.Job };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Phone", FbDbType.VarChar, VarCharSize) { Value = car.Phone };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@AddInfo", FbDbType.VarChar, VarCharSize) { Value = car.AdditionalInfo };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@CarVinCode", FbDbType.VarChar, VarCharSize) { Value = car.CarVinCode };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@CarBrand", FbDbType.VarChar, VarCharSize) { Value = car.CarBrand };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Color", FbDbType.VarChar, VarCharSize) { Value = car.CarColor };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Groups", FbDbType.Array);
            var stream = new MemoryStream();
            var binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(stream, car.GroupsIds);
            parameter.Value = stream.ToArray();
            command.Parameters.Add(parameter);
            command.ExecuteNonQuery();
            command.Parameters.Clear();

            // Link rows are replaced as a whole: every row for the car is deleted, then the
            // current GroupsIds are inserted. After this call C_X_G mirrors the list just stored
            // in the blob.
            command.CommandText = string.Format("DELETE FROM {0} WHERE car_id=@cid", CarsToGroupsMap);

            parameter = new FbParameter("@cid", FbDbType.Guid) { Value = car.Id };
            command.Parameters.Add(parameter);
            command.ExecuteNonQuery();
            command.Parameters.Clear();

            foreach (var groupId in car.GroupsIds)
            {
                command.CommandText = string.Format("INSERT INTO {0} VALUES (@cid, @gid);", CarsToGroupsMap);

                parameter = new FbParameter("@cid", FbDbType.Guid) { Value = car.Id };
                command.Parameters.Add(parameter);
                parameter = new FbParameter("@gid", FbDbType.Guid) { Value = groupId };
                command.Parameters.Add(parameter);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        /// <summary>
        /// The whole batch shares one transaction. If any insert throws, Commit is never reached
        /// and the disposed transaction discards the batch. An empty list commits nothing and
        /// returns true; a null list throws inside the try block and yields false.
        /// </summary>
        public bool AddCars(List<DbCar> cars)
        {
            try
            {
                using (var transaction = _currConnection.BeginTransaction())
                {
                    using (var command = new FbCommand(string.Empty, _currConnection, transaction))
                    {
                        foreach (var car in cars)
                        {
                            InsertCar(car, command);
                        }
                    }
                    // Commit runs only after the command has been disposed and every car has been
                    // written.
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same all-or-nothing batch as AddCars, with UpdateCar replacing each car's row and link
        /// rows.
        /// </summary>
        public bool UpdateCars(List<DbCar> cars)
        {
            try
            {
                using (var transaction = _currConnection.BeginTransaction())
                {
                    using (var command = new FbCommand(string.Empty, _currConnection, transaction))
                    {
                        foreach (var car in cars)
                        {
                            UpdateCar(car, command);
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Per id, deletes the CARS row and then its C_X_G rows, all in one transaction. An id that
        /// matches nothing deletes nothing and is not an error.
        /// </summary>
        public bool RemoveCars(List<Guid> carsIds)
        {
            try
            {
                using (var transaction = _currConnection.BeginTransaction())
                {
                    using (var command = new FbCommand(string.Empty, _currConnection, transaction))
                    {
                        foreach (var carId in carsIds)
                        {
                            command.CommandText = string.Format("DELETE FROM {0} WHERE id=@Id", CarsTableName);

                            // Cleared at the start of each iteration, so only the current car's
                            // @Id is bound.
                            command.Parameters.Clear();
                            var parameter = new FbParameter("@Id", FbDbType.Guid) { Value = carId };
                            command.Parameters.Add(parameter);
                            command.ExecuteNonQuery();

                            // The @Id parameter added for the first delete is still on the
                            // command, so this statement binds the same car id without adding it
                            // again.
                            command.CommandText = string.Format("DELETE FROM {0} WHERE car_id=@Id", CarsToGroupsMap);
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                return false;
            }
            return true;
        }

        private void ApplyFilter(DbFilter filter, StringBuilder query, FbCommand cmd)
        {
            if (filter != null)
            {
                bool first = true;
                int addCount = 0;
                if (Guid.Empty != filter.Id)
                {
                    query.Append(" WHERE ");
                    first = false;
                    if (addCount++ != 0)
                    {
                        query.Append(" and ");
                    }
                    // The id condition uses LIKE with a Guid parameter and no wildcards added.
                    query.Append(@"id like @Id");
                    var idParameter = new FbParameter("@Id", FbDbType.Guid) { Value = filter.Id };
                    cmd.Parameters.Add(idParameter);
                }
                if (!string.IsNullOrEmpty(filter.PlateString))
                {
                    if (first)
                    {
                        query.Append(" WHERE ");
                        first = false;
                    }
                    if (addCount++ != 0)
                    {
                        query.Append(" and ");
                    }

                    query.Append(@"plate like @Plate");
                    // The value is wrapped in % on both sides, so the text matches anywhere in the
                    // column. Any % or _ typed in the filter also acts as a LIKE wildcard.
                    var pParam = new FbParameter("@Plate", FbDbType.VarChar, VarCharSize) { Value = string.Format("%{0}%", filter.PlateString) };
                    cmd.Parameters.Add(pParam);
                }
                if (!string.IsNullOrEmpty(filter.LastName))
                {
                    if (first)
                    {
                        query.Append(" WHERE ");
                        first = false;
                    }
                    if (addCount++ != 0)
                    {
                        query.Append(" and ");
                    }

                    query.Append(@"lastname like @Lastname");
                    var fParam = new FbParameter("@Lastname", FbDbType.VarChar, VarCharSize) { Value = string.Format("%{0}%", filter.LastName) };
                    cmd.Parameters.Add(fParam);
                }
                if (!string.IsNullOrEmpty(filter.FirstName))
                {
                    if (first)
                    {
                        query.Append(" WHERE ");
                        first = false;
                    }
                    if (addCount++ != 0)
                    {
                        query.Append(" and ");
                    }

                    query.Append(@"firstname like @Firstname");
                    var fParam = new FbParameter("@Firstname", FbDbType.VarChar, VarCharSize) { Value = string.Format("%{0}%", filter.FirstName) };
                    cmd.Parameters.Add(fParam);
                }
                if (!string.IsNullOrEmpty(filter.Patronymic))
                {
                    if (first)
                    {
                        query.Append(" WHERE ");
                        first = false;
                    }
                    if (addCount++ != 0)
                    {
                        query.Append(" and ");
                    }

                    query.Append(@"patronymic like @Patronymic");
                    var fParam = new FbParameter("@Patronymic", FbDbType.VarChar, VarCharSize) { Value = string.Format("%{0}%", filter.Patronymic) };
                    cmd.Parameters.Add(fParam);
                }
                if (!string.IsNullOrEmpty(filter.AdditionalInfo))
                {
                    if (first)
                    {
                        query.Append(" WHERE ");
                        first = false;
                    }
                    if (addCount++ != 0)
                    {
                        query.Append(" and ");
                    }

                    query.Append(@"additionalinfo like @AddInfo");
                    var fParam = new FbParameter("@AddInfo", FbDbType.VarChar, VarCharSize) { Value = string.Format("%{0}%", filter.AdditionalInfo) };
                    cmd.Parameters.Add(fParam);
                }
                if (!string.IsNullOrEmpty(filter.CarVinCode))
                {
                    if (first)
                    {
                        query.Append(" WHERE ");
                        first = false;
                    }
                    if (addCount++ != 0)
                    {
                        query.Append(" and ");
                    }

                    query.Append(@"carvincode like @CarVinCode");
                    var fParam = new FbParameter("@CarVinCode", FbDbType.VarChar, VarCharSize) { Value = string.Format("%{0}%", filter.CarVinCode) };
                    cmd.Parameters.Add(fParam);
                }
                if (!string.IsNullOrEmpty(filter.CarBrand))
                {
                    if (first)
                    {
                        query.Append(" WHERE ");
                        first = false;
                    }
                    if (addCount++ != 0)
                    {
                        query.Append(" and ");
                    }

                    query.Append(@"carbrand like @CarBrand");
                    var fParam = new FbParameter("@CarBrand", FbDbType.VarChar, VarCharSize) { Value = string.Format("%{0}%", filter.CarBrand) };
                    cmd.Parameters.Add(fParam);
                }
                if (!string.IsNullOrEmpty(filter.CarColor))
                {
                    if (first)
                    {
                        query.Append(" WHERE ");
                        first = false;
                    }
                    if (addCount++ != 0)
                    {
                        query.Append(" and ");
                    }

                    query.Append(@"color like @Color");
                    var fParam = new FbParameter("@Color", FbDbType.VarChar, VarCharSize) { Value = string.Format("%{0}%", filter.CarColor) };
                    cmd.Parameters.Add(fParam);
                }
                // Groups must not be null. The condition is a subquery on C_X_G, so a car matches
                // when it belongs to any listed group, and this is combined by AND with the other
                // conditions. This is the last condition, so first is not updated afterwards.
                if (filter.Groups.Count != 0)
                {
                    if (first)
                    {
                        query.Append(" WHERE ");
                    }
                    if (addCount++ != 0)
                    {
                        query.Append(" and ");
                    }

                    query.AppendFormat(@"id in (SELECT car_id FROM {0} WHERE group_id in (", CarsToGroupsMap);
                    for (int pos = 0, lenth = filter.Groups.Count; pos < lenth; pos++)
                    {
                        if (pos != 0)
                        {
                            query.Append(",");
                        }
                        // Parameter names are numbered by position. Two groups give "group_id in
                        // (@grId0,@grId1)" and two Guid parameters.
                        var groupName = @"@grId" + pos;
                        query.Append(groupName);

                        var idParameter = new FbParameter(groupName, FbDbType.Guid) { Value = filter.Groups[pos] };
                        cmd.Parameters.Add(idParameter);
                    }
                    query.Append("))");
                }
            }
        }

        /// <summary>
        /// Pages rows with FIRST and SKIP. A maxCount of 0 means no limit, and an offset of 0 means
        /// no skip. One extra row is requested so that more data can be detected. For example,
        /// offset 20 and maxCount 10 give "SELECT FIRST 11 SKIP 20 * FROM CARS"; if 11 rows arrive,
        /// 10 are returned and canBeExtended is true. On failure cars is null and false is
        /// returned; an empty result is returned as true.
        /// </summary>
        public bool GetCars(DbFilter filter, int offset, int maxCount, out List<DbCar> cars, out bool canBeExtended)
        {
            var list = new List<DbCar>();
            canBeExtended = false;
            try
            {
                using (var command = new FbCommand(string.Empty, _currConnection))
                {
                    var commandText = new StringBuilder();

                    commandText.Append("SELECT");
                    if (maxCount != 0)
                    {
                        commandText.AppendFormat(" FIRST {0}", maxCount + 1);
                    }
                    if (offset != 0)
                    {
                        commandText.AppendFormat(" SKIP {0}", offset);
                    }
                    commandText.AppendFormat(" * FROM {0}", CarsTableName);
                    ApplyFilter(filter, commandText, command);

                    command.CommandText = commandText.ToString();
                    using (var reader = command.ExecuteReader())
                    {
                        // One formatter serves all rows. Its binder limits the types the blob may
                        // contain.
                        var fb = new BinaryFormatter { Binder = new GroupsIdsBinder() };
                        int result = 0;
                        while (reader.Read())
                        {
                            if (maxCount != 0)
                            {
                                // The row past maxCount is not turned into a car; it only sets
                                // canBeExtended and ends the read.
                                if (++result > maxCount)
                                {
                                    canBeExtended = true;
                                    break;
                                }
                            }
                            // Reads by ordinal, relying on SELECT * returning columns in the order
                            // CreateCarTable declared them.
                            var car = new DbCar
                            {
                                Id = reader.GetGuid(0),
                                UserId = reader.GetInt32(1),
                                SourcePlateString = reader.GetString(2),
                                SourcePlateStringFormat = reader.GetString(3),
                                OwnerLastName = reader.GetString(4),
                                OwnerFirstName = reader.GetString(5),
                                OwnerPatronymic = reader.GetString(6),
                                CompanyName = reader.GetString(7),
                                Job = reader.GetString(8),
                                Phone = reader.GetString(9),
                                AdditionalInfo = reader.GetString(10),
                                CarVinCode = reader.GetString(11),
                                CarBrand = reader.GetString(12),
                                CarColor = reader.GetString(13)
                            };
                            // Column 14 is the groups blob. A type outside the binder's list makes
                            // Deserialize throw, which the catch below turns into false for the
                            // whole call, with no cars returned.
                            var s = new MemoryStream((reader.GetValue(14) as byte[]));
                            car.GroupsIds = (List<Guid>)fb.Deserialize(s);
                            list.Add(car);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                cars = null;
                return false;
            }
            cars = list;
            return true;
        }
        #endregion

        #region Groups
        /// <summary>
        /// Writes a GROUPS row with positional VALUES. The color is stored as the integer from
        /// GetNativeColor, which GetGroups turns back with SetColor.
        /// </summary>
        private void InsertGroup(DBGroup @group, FbCommand command)
        {
            command.CommandText = string.Format("INSERT INTO {0} VALUES (@Id, @Name, @Color,@Alarm,@Barrier);", GroupsTableName);

            var parameter = new FbParameter("@Id", FbDbType.Guid) { Value = group.Id };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Name", FbDbType.VarChar, VarCharSize) { Value = group.Name };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Color", FbDbType.Integer) { Value = group.GetNativeColor() };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Alarm", FbDbType.Boolean) { Value = group.IsAlarm};
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Barrier", FbDbType.Boolean) { Value = group.IsBarrierAccess };
            command.Parameters.Add(parameter);

            command.ExecuteNonQuery();
            command.Parameters.Clear();
        }

        /// <summary>
        /// Matches on id. An id with no row updates nothing and raises no error.
        /// </summary>
        private void UpdateGroup(DBGroup @group, FbCommand command)
        {
            command.CommandText = string.Format("UPDATE {0} SET name=@Name, color=@Color, isalarm=@Alarm, isbarrier=@Barrier WHERE id=@Id", GroupsTableName);

            var parameter = new FbParameter("@Id", FbDbType.Guid) { Value = group.Id };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Name", FbDbType.VarChar, VarCharSize) { Value = group.Name };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Color", FbDbType.Integer) { Value = group.GetNativeColor() };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Alarm", FbDbType.Boolean) { Value = group.IsAlarm };
            command.Parameters.Add(parameter);

            parameter = new FbParameter("@Barrier", FbDbType.Boolean) { Value = group.IsBarrierAccess };
            command.Parameters.Add(parameter);

            command.ExecuteNonQuery();
            command.Parameters.Clear();
        }

        /// <summary>
        /// Inserts all groups in one transaction. Any failure means no commit, so none of the batch
        /// is kept, and false is returned.
        /// </summary>
        public bool AddGroups(List<DBGroup> groups)
        {
            try
            {
                using (var transaction = _currConnection.BeginTransaction())
                {
                    using (var command = new FbCommand(string.Empty, _currConnection, transaction))
                    {
                        foreach (var group in groups)
                        {
                            InsertGroup(group, command);
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only GROUPS rows are deleted. C_X_G rows and the groups blobs in CARS are not changed by
        /// this method, so cars keep those group ids.
        /// </summary>
        public bool RemoveGroups(List<Guid> groups)
        {
            try
            {
                using (var transaction = _currConnection.BeginTransaction())
                {
                    using (var command = new FbCommand(string.Empty, _currConnection, transaction))
                    {
                        foreach (var groupId in groups)
                        {
                            command.CommandText = string.Format("DELETE FROM {0} WHERE id=@Id", GroupsTableName);

                            command.Parameters.Clear();
                            var parameter = new FbParameter("@Id", FbDbType.Guid){ Value = groupId };
                            command.Parameters.Add(parameter);
                            command.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads every group, with no filter or paging. On failure groups is null and false is
        /// returned.
        /// </summary>
        public bool GetGroups(out List<DBGroup> groups)
        {
            List<DBGroup> resultList = new List<DBGroup>();
            try
            {
                using (var command = new FbCommand(string.Format("SELECT * FROM {0}", GroupsTableName),
                    _currConnection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var group = new DBGroup();
                            group.Id = reader.GetGuid(0);
                            group.Name = reader.GetString(1);
                            // Column 2 holds the integer written from GetNativeColor; SetColor
                            // converts it back.
                            group.SetColor(reader.GetInt32(2));
                            group.IsAlarm = reader.GetBoolean(3);
                            group.IsBarrierAccess = reader.GetBoolean(4);

                            resultList.Add(group);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                groups = null;
                return false;
            }
            groups = resultList;
            return true;
        }

        /// <summary>
        /// Runs UpdateGroup for each group in one transaction, all or nothing.
        /// </summary>
        public bool UpdateGroups(List<DBGroup> groups)
        {
            try
            {
                using (var transaction = _currConnection.BeginTransaction())
                {
                    using (var command = new FbCommand(string.Empty, _currConnection, transaction))
                    {
                        foreach (var group in groups)
                        {
                            UpdateGroup(group, command);
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Empty);
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Limits BinaryFormatter in GetCars to List&lt;Guid&gt;, Guid and Guid[], matched by full
        /// type name with the assembly name ignored. A serialized List&lt;Guid&gt; contains its
        /// Guid[] backing array and its Guid elements, which is why those two types are also
        /// allowed.
        /// </summary>
        private sealed class GroupsIdsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(List<Guid>).FullName)
                {
                    return typeof(List<Guid>);
                }
                if (typeName == typeof(Guid).FullName)
                {
                    return typeof(Guid);
                }
                if (typeName == typeof(Guid[]).FullName)
                {
                    return typeof(Guid[]);
                }
                // Any other type name stops deserialization with this exception, which GetCars
                // catches and logs.
                throw new SerializationException("Unexpected type in groups data: " + typeName);
            }
        }
    }
}
