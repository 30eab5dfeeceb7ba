/*
 * Keeps person records and groups in a Firebird database, reached embedded, as a local file or
 * through a server whose storage folder holds the file. A person row holds name fields, a
 * serialized group-id list, serialized face patterns, a raw byte field and a portrait scaled to
 * 128 by 128. Every connection string comes from the static config. A caller creates or finds the
 * database, calls Connect, creates any missing tables, then adds, updates or removes persons and
 * groups in batches of one transaction each and reads persons with a filter and paging. Group
 * membership is stored twice: as the serialized list in PERSONS and as rows in P_X_G, and only the
 * rows are used for SQL filtering. Most public methods log a failure and return false instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FaceVACSPlugin.Log;
using FirebirdSql.Data.FirebirdClient;

namespace FaceVACSPlugin.Database
{
    /// <summary>
    /// Wraps one connection in currConnection, which Connect opens; the table, person and group
    /// methods all run on it, so Connect must succeed before any of them is called.
    /// </summary>
    public class FDBQuery : IDisposable
    {
        /// <summary>
        /// These names are written straight into SQL text; IsTableExists upper-cases them because
        /// Firebird keeps unquoted identifiers upper-case in rdb$relations.
        /// </summary>
        string personsTableName = "PERSONS";
        string groupsTableName = "GROUPS";
        /// <summary>
        /// P_X_G holds one row per person-group pair and is what ApplyFilter searches when
        /// filtering by group.
        /// </summary>
        string personsToGroupsMap = "P_X_G";

        /// <summary>
        /// Set by Connect; a second Connect replaces the reference with a new connection.
        /// </summary>
        FbConnection currConnection;

        /// <summary>
        /// Width of every VARCHAR text column and of the VarChar parameters bound to them, so table
        /// and parameters agree.
        /// </summary>
        public const int VarCharSize = 64;

        /// <summary>
        /// Shared by every instance and read each time a connection string is built, so a new value
        /// applies to later Connect, CreateDatabase, IsDatabaseExists and DropDatabase calls, not
        /// to a connection already open.
        /// </summary>
        private static FirebirdConfig config = new FirebirdConfig();
        public static FirebirdConfig Config { get { return config; } set { config = value; } }

        /// <summary>
        /// Releases the connection when the object is collected without an explicit Dispose call.
        /// </summary>
        ~FDBQuery()
        {
            Dispose();
        }

        /// <summary>
        /// Turns the static config plus a database path into a Firebird connection string.
        /// </summary>
        private static string GenerateConnectionString(string databaseFileName)
        {
            FbConnectionStringBuilder connectionStringBuilder = new FbConnectionStringBuilder();
            if (config.IsEmbedded) {
                connectionStringBuilder.ServerType = FbServerType.Embedded;
            } else {
                connectionStringBuilder.ServerType = FbServerType.Default;
            }
            // Port, host, user and password are set in every mode; which of them the embedded
            // server type uses is decided by the client library.
            connectionStringBuilder.Port = config.Port;
            connectionStringBuilder.DataSource = config.Ip;
            connectionStringBuilder.UserID = config.User;
            connectionStringBuilder.Password = config.Password;
            // Embedded and local modes use the path as given; server mode keeps only the file name
            // and puts it under the server's storage folder, e.g. "D:\x\base.fdb" with storage
            // "E:\store" becomes "E:\store\base.fdb".
            if (config.IsEmbedded || config.IsLocalDatabaseStorage) {
                connectionStringBuilder.Database = databaseFileName;
            } else {
                connectionStringBuilder.Database = Path.Combine(config.DatabaseStoragePath, Path.GetFileName(databaseFileName));
            }
            // UTF8 matches the UTF8 text columns; dialect 3 is the current SQL dialect; the packet
            // size is 16 * 1024 = 16384 bytes.
            connectionStringBuilder.Charset = "UTF8";
            connectionStringBuilder.ConnectionTimeout = config.ConnectionTimeoutSeconds;
            connectionStringBuilder.ConnectionLifeTime = config.ConnectionLifeTimeSeconds;
            connectionStringBuilder.Dialect = 3;
            connectionStringBuilder.PacketSize = 16 * 1024;
            return connectionStringBuilder.ToString();
        }

        /// <summary>
        /// Returns true once the connection is open; a null name falls back to config.DataBaseName,
        /// and any failure, including one rethrown by TryFbOpen, is logged and gives false.
        /// </summary>
        public bool Connect(string databaseFileName)
        {
            try {
                if (databaseFileName == null) {
                    databaseFileName = config.DataBaseName;
                }

                currConnection = new FbConnection(GenerateConnectionString(databaseFileName));
                TryFbOpen(currConnection);

                return true;
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Creates an empty database file, using config.DataBaseName when the name is null; tables
        /// are made later through the Create*Table methods after Connect.
        /// </summary>
        public bool CreateDatabase(string databaseFileName)
        {
            try {
                if (databaseFileName == null) {
                    databaseFileName = config.DataBaseName;
                }

                // A local file needs its folder to exist first; in server mode the path belongs to
                // the server's file system, so no folder is created here.
                if (config.IsEmbedded || config.IsLocalDatabaseStorage) {
                    if (!Directory.Exists(Path.GetDirectoryName(databaseFileName))) {
                        Directory.CreateDirectory(Path.GetDirectoryName(databaseFileName));
                    }
                }
                FbConnection.CreateDatabase(GenerateConnectionString(databaseFileName));
                return true;
            } catch (Exception e) {
                AlrLogMgr.LogException(e, "Не удалось создать БД : " + databaseFileName);
                return false;
            }
        }

        /// <summary>
        /// Opens a connection, retrying when the file is locked: by default up to 10 attempts with
        /// 30 ms sleeps, about 300 ms in all.
        /// </summary>
        private static void TryFbOpen(FbConnection c, int maxTryCnt = 10, int delayBeetwenTry = 30 /*ms*/)
        {
            int iTry = 0;
            bool bWasOpen = false;
            IOException firstTryEx = null;
            // The loop leaves by break on success or after maxTryCnt failed attempts; a sleep
            // follows each failure, including the last one.
            do {
                try {
                    c.Open();
                    bWasOpen = true;
                    break;
                } catch (IOException ex) {
                    if (iTry == 0)
                        firstTryEx = ex;
                }

                ++iTry;
                System.Threading.Thread.Sleep(delayBeetwenTry);
            } while (iTry < maxTryCnt);

            // When the connection never opened, firstTryEx is always set, because the first pass
            // either opened the connection or caught an IOException; that first exception is
            // logged and rethrown to the caller.
            if (!bWasOpen) {
                if (firstTryEx != null) {
                    AlrLogMgr.LogException(firstTryEx,
                        "Файл Бд заблокирован, возможно, антивирусом. Не удалось получить доступ к файлу.");
                    throw firstTryEx;
                }
            } else {
                // After a late success iTry counts the failed attempts: two failures then success
                // leaves iTry at 2, which goes into the debug message.
                if (firstTryEx != null) {
                    AlrLogMgr.LogDebug(firstTryEx.Message
                        + "Файл Бд был ранее заблокирован, возможно, антивирусом. Удалось получить доступ к файлу после попытки номер " + iTry);
                }
            }
        }

        /// <summary>
        /// Answers whether the database can be reached; a null name falls back to
        /// config.DataBaseName.
        /// </summary>
        public bool IsDatabaseExists(string databaseFileName)
        {
            if (databaseFileName == null) {
                databaseFileName = config.DataBaseName;
            }

            // For a local or embedded file the answer is only whether the file exists; no
            // connection is tried.
            if (config.IsEmbedded || config.IsLocalDatabaseStorage) {
                return File.Exists(databaseFileName);
            }

            // In server mode the only test is to open and dispose a connection, so any failure,
            // such as a wrong password or an unreachable host, is reported as a missing database.
            try {
                using (FbConnection connection = new FbConnection(GenerateConnectionString(databaseFileName))) {
                    TryFbOpen(connection);
                    return true;
                }
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Unlike the other methods, a null name is not replaced with config.DataBaseName here; in
        /// local mode File.Exists(null) is false, so a null name leads straight to a true result.
        /// </summary>
        public bool DropDatabase(string databaseFileName)
        {
            try {
                // A local file that is already gone is not passed to DropDatabase; the Russian
                // comment notes this avoids a "directory does not exist" error.
                if ((config.IsEmbedded || config.IsLocalDatabaseStorage) && !File.Exists(databaseFileName)) {
                    //иначе будет ошибка "директория не существует"
                } else {
                    FbConnection.DropDatabase(GenerateConnectionString(databaseFileName));
                }
            } catch (Exception e) {
                // In server mode a failed drop ends with false; in local mode the error is only
                // logged and the file is deleted below instead.
                if (!config.IsEmbedded && !config.IsLocalDatabaseStorage)
                    return false;
                else {
                    AlrLogMgr.LogException(e);
                }
            }

            // In server mode success is returned without checking any file, since the path lives
            // on the server.
            if (!config.IsEmbedded && !config.IsLocalDatabaseStorage)
                return true;

            // Deletes whatever file is left after the drop and returns whether it is gone;
            // File.Delete sits outside the try, so its exceptions reach the caller.
            if (File.Exists(databaseFileName)) {
                File.Delete(databaseFileName);
                return !File.Exists(databaseFileName);
            }
            return true;
        }

        /// <summary>
        /// Checks Firebird's system table rdb$relations for a row with the given name; a query
        /// failure is logged and also gives false, so false does not always mean the table is
        /// absent.
        /// </summary>
        private bool IsTableExists(string tableName)
        {
            try {
                // The name is placed into the SQL text, not bound as a parameter; the callers pass
                // only the three table-name fields.
                using (FbCommand command = new FbCommand(string.Format("select * from rdb$relations where rdb$relation_name = '{0}';", tableName.ToUpperInvariant()), currConnection)) {

                    using (FbDataReader reader = command.ExecuteReader()) {
                        return reader.Read();
                    }
                }
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Disposes the connection if Connect ever set one and tells the GC to skip the finalizer,
        /// so the finalizer's Dispose call runs only when this was never called.
        /// </summary>
        public void Dispose()
        {
            if (currConnection != null)
                currConnection.Dispose();

            GC.SuppressFinalize(this);
        }

        public bool PersonsTableExists()
        {
            return IsTableExists(personsTableName);
        }

        public bool GroupsTableExists()
        {
            return IsTableExists(groupsTableName);
        }

        public bool MapTableExists()
        {
            return IsTableExists(personsToGroupsMap);
        }

        /// <summary>
        /// Creates PERSONS and its four name indexes. InsertPerson inserts without a column list,
        /// so its VALUES order must stay the same as the column order here, and GetPersons reads
        /// the columns by position.
        /// </summary>
        public bool CreatePersonsTable()
        {
            try {
                StringBuilder query = new StringBuilder();
                query.AppendFormat("CREATE TABLE {0}", personsTableName);
                query.Append(" (");
                // Sixteen raw bytes hold a Guid; every person id is bound with FbDbType.Guid.
                query.AppendFormat("{0} {1}, ", "id", "CHAR(16) CHARACTER SET OCTETS NOT NULL PRIMARY KEY");
                query.AppendFormat("{0} {1}, ", "userid", "BIGINT NOT NULL");
                // UNICODE_CI_AI makes comparisons ignore case and accents, so the LIKE filters in
                // ApplyFilter match names regardless of either.
                query.AppendFormat("{0} {1}, ", "lastname", "VARCHAR("+VarCharSize+") CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                query.AppendFormat("{0} {1}, ", "firstname", "VARCHAR("+VarCharSize+") CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                query.AppendFormat("{0} {1}, ", "patronymic", "VARCHAR("+VarCharSize+") CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                query.AppendFormat("{0} {1}, ", "companyname", "VARCHAR(" + VarCharSize + ") CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                query.AppendFormat("{0} {1}, ", "job", "VARCHAR(" + VarCharSize + ") CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                query.AppendFormat("{0} {1}, ", "phone", "VARCHAR(" + VarCharSize + ") CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                query.AppendFormat("{0} {1}, ", "additionalinfo", "VARCHAR("+VarCharSize+") CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
                // The groups and patterns blobs hold BinaryFormatter data, fir holds raw bytes,
                // and portrait holds a serialized compressed 128 by 128 image.
                query.AppendFormat("{0} {1}, ", "groups", "BLOB");
                query.AppendFormat("{0} {1}, ", "patterns", "BLOB");
                query.AppendFormat("{0} {1}, ", "fir", "BLOB");
                query.AppendFormat("{0} {1}", "portrait", "BLOB");
                query.Append(" )");
                query.Append(" ;");

                using (FbCommand command = new FbCommand(query.ToString(), currConnection)) {
                    command.ExecuteNonQuery();

                    query.Clear();
                    // Each index gets "ia" plus a random 32-character hex Guid with its first 3
                    // characters dropped, 31 characters in all, so its name never clashes with an
                    // earlier index.
                    query.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", personsTableName, "lastname", "ia"+Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                    command.CommandText = query.ToString();
                    query.Clear();
                    command.ExecuteNonQuery();
                    query.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", personsTableName, "firstname", "ia"+Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                    command.CommandText = query.ToString();
                    query.Clear();
                    command.ExecuteNonQuery();
                    query.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", personsTableName, "patronymic", "ia"+Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                    command.CommandText = query.ToString();
                    query.Clear();
                    command.ExecuteNonQuery();
                    query.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", personsTableName, "additionalinfo", "ia"+Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                    command.CommandText = query.ToString();
                    query.Clear();
                    command.ExecuteNonQuery();
                }
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates GROUPS; InsertGroup's VALUES and GetGroups' SELECT * both rely on the order id,
        /// name, color, isalarm.
        /// </summary>
        public bool CreateGroupsTable()
        {
            try {
                StringBuilder query = new StringBuilder();
                query.AppendFormat("CREATE TABLE {0}", groupsTableName);
                query.Append(" (");
                query.AppendFormat("{0} {1}, ", "id", "CHAR(16) CHARACTER SET OCTETS NOT NULL PRIMARY KEY");
                query.AppendFormat("{0} {1}, ", "name", "VARCHAR("+VarCharSize+") CHARACTER SET UTF8");
                // color holds the integer from DBGroup.GetNativeColor; isalarm is an INTEGER
                // written from a Boolean parameter and read back with GetBoolean.
                query.AppendFormat("{0} {1}, ", "color", "INTEGER NOT NULL");
                query.AppendFormat("{0} {1}", "isalarm", "INTEGER NOT NULL");
                query.Append(" )");
                query.Append(" ;");

                using (FbCommand command = new FbCommand(query.ToString(), currConnection)) {
                    command.ExecuteNonQuery();
                }
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates P_X_G with no key, so duplicate pairs are allowed; the two indexes serve the
        /// person_id deletes and the group_id subquery in ApplyFilter.
        /// </summary>
        public bool CreateMapTable()
        {
            try {
                StringBuilder query = new StringBuilder();
                query.AppendFormat("CREATE TABLE {0}", personsToGroupsMap);
                query.Append(" (");
                query.AppendFormat("{0} {1}, ", "person_id", "CHAR(16) CHARACTER SET OCTETS NOT NULL");
                query.AppendFormat("{0} {1}", "group_id", "CHAR(16) CHARACTER SET OCTETS NOT NULL");
                query.Append(" )");
                query.Append(" ;");

                using (FbCommand command = new FbCommand(query.ToString(), currConnection)) {
                    command.ExecuteNonQuery();

                    query.Clear();
                    query.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", personsToGroupsMap, "person_id", "ia"+Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                    command.CommandText = query.ToString();
                    query.Clear();
                    command.ExecuteNonQuery();
                    query.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", personsToGroupsMap, "group_id", "ia"+Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
                    command.CommandText = query.ToString();
                    query.Clear();
                    command.ExecuteNonQuery();
                }
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one person and its P_X_G rows with the caller's command, so the statements join
        /// the caller's transaction; exceptions are not caught here, so AddPersons can fail the
        /// whole batch.
        /// </summary>
        private void InsertPerson(DBPerson person, FbCommand command)
        {
            command.CommandText = string.Format("INSERT INTO {0} VALUES (@Id, @UID, @LastName, @FirstName, @Patronymic, @CompanyName, @Job, @Phone, @AddInfo, @Groups, @Patterns, @FIR, @Portrait);", personsTableName);

            FbParameter param = new FbParameter("@Id", FbDbType.Guid);
            param.Value = person.Id;
            command.Parameters.Add(param);
            param = new FbParameter("@UID", FbDbType.BigInt);
            param.Value = person.UserId;
            command.Parameters.Add(param);
            param = new FbParameter("@LastName", FbDbType.VarChar, VarCharSize);
            param.Value = person.LastName;
            command.Parameters.Add(param);
            param = new FbParameter("@FirstName", FbDbType.VarChar, VarCharSize);
            param.Value = person.FirstName;
            command.Parameters.Add(param);
            param = new FbParameter("@Patronymic", FbDbType.VarChar, VarCharSize);
            param.Value = person.Patronymic;
            command.Parameters.Add(param);
            param = new FbParameter("@CompanyName", FbDbType.VarChar, VarCharSize);
            param.Value = person.CompanyName;
            command.Parameters.Add(param);
            param = new FbParameter("@Job", FbDbType.VarChar, VarCharSize);
            param.Value = person.Job;
            command.Parameters.Add(param);
            param = new FbParameter("@Phone", FbDbType.VarChar, VarCharSize);
            param.Value = person.Phone;
            command.Parameters.Add(param);
            param = new FbParameter("@AddInfo", FbDbType.VarChar, VarCharSize);
            param.Value = person.AdditionalInfo;
            command.Parameters.Add(param);
            // The group-id list is stored with BinaryFormatter; GetPersons casts it back to
            // List<Guid>, so the stored type must stay a List<Guid>.
            param = new FbParameter("@Groups", FbDbType.Array);
            MemoryStream ms = new MemoryStream();
            var bf = new BinaryFormatter();
            ms = new MemoryStream();
            bf.Serialize(ms, person.GroupsIds);
            param.Value = ms.ToArray();
            command.Parameters.Add(param);
            param = new FbParameter("@Patterns", FbDbType.Array);
            ms = new MemoryStream();
            bf.Serialize(ms, person.FacePatterns);
            param.Value = ms.ToArray();
            command.Parameters.Add(param);
            param = new FbParameter("@Portrait", FbDbType.Array);
            // The portrait is scaled on each axis to 128 pixels whatever its aspect: a 640 by 480
            // image gets factors 0.2 and about 0.267 and ends at 128 by 128.
            BitmapFrame bf1 = person.FacePatterns.GetPortrait().GetDecompressedImage();
            DB24BitImageCompressed compressedPortrait = DB24BitImageCompressed.GetCompressedImage(
                BitmapFrame.Create(new TransformedBitmap(bf1, new ScaleTransform(128.0 / bf1.Width, 128.0 / bf1.Height))));
            ms = new MemoryStream();
            bf.Serialize(ms, compressedPortrait);
            param.Value = ms.ToArray();
            // The compressed thumbnail is also written back to the person, so after the call the
            // caller holds exactly what was stored.
            person.CompressedPortrait = compressedPortrait;
            command.Parameters.Add(param);
            param = new FbParameter("@FIR", FbDbType.Array);
            param.Value = person.IndexBytes;
            command.Parameters.Add(param);

            command.ExecuteNonQuery();
            // The command is reused for the next statement; clearing drops this statement's
            // parameters before the map inserts add @pid and @gid.
            command.Parameters.Clear();

            // One P_X_G row per entry in GroupsIds; an empty list adds none, and a repeated id
            // adds a repeated row.
            foreach (Guid gid in person.GroupsIds) {
                command.CommandText = string.Format("INSERT INTO {0} VALUES (@pid, @gid);", personsToGroupsMap);
                param = new FbParameter("@pid", FbDbType.Guid);
                param.Value = person.Id;
                command.Parameters.Add(param);
                param = new FbParameter("@gid", FbDbType.Guid);
                param.Value = gid;
                command.Parameters.Add(param);

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        /// <summary>
        /// Rewrites every column except id for the row matching person.Id, then rebuilds that
        /// person's P_X_G rows from GroupsIds.
        /// </summary>
        private void UpdatePerson(DBPerson person, FbCommand command)
        {
            command.CommandText = string.Format("UPDATE {0} SET userid=@UID, lastname=@LastName, firstname=@FirstName, patronymic=@Patronymic, companyname=@CompanyName, job=@Job, phone=@Phone, additionalinfo=@AddInfo, groups=@Groups, patterns=@Patterns, fir=@FIR, portrait=@Portrait WHERE id=@Id;", personsTableName);

            FbParameter param = new FbParameter("@Id", FbDbType.Guid);
            param.Value = person.Id;
            command.Parameters.Add(param);
            param = new FbParameter("@UID", FbDbType.BigInt);
            param.Value = person.UserId;
            command.Parameters.Add(param);
            param = new FbParameter("@LastName", FbDbType.VarChar, VarCharSize);
            param.Value = person.LastName;
            command.Parameters.Add(param);
            param = new FbParameter("@FirstName", FbDbType.VarChar, VarCharSize);
            param.Value = person.FirstName;
            command.Parameters.Add(param);
            param = new FbParameter("@Patronymic", FbDbType.VarChar, VarCharSize);
            param.Value = person.Patronymic;
            command.Parameters.Add(param);
            param = new FbParameter("@CompanyName", FbDbType.VarChar, VarCharSize);
            param.Value = person.CompanyName;
            command.Parameters.Add(param);
            param = new FbParameter("@Job", FbDbType.VarChar, VarCharSize);
            param.Value = person.Job;
            command.Parameters.Add(param);
            param = new FbParameter("@Phone", FbDbType.VarChar, VarCharSize);
            param.Value = person.Phone;
            command.Parameters.Add(param);
            param = new FbParameter("@AddInfo", FbDbType.VarChar, VarCharSize);
            param.Value = person.AdditionalInfo;
            command.Parameters.Add(param);
            param = new FbParameter("@Groups", FbDbType.Array);
            MemoryStream ms = new MemoryStream();
            var bf = new BinaryFormatter();
            ms = new MemoryStream();
            bf.Serialize(ms, person.GroupsIds);
            param.Value = ms.ToArray();
            command.Parameters.Add(param);
            param = new FbParameter("@Patterns", FbDbType.Array);
            ms = new MemoryStream();
            bf = new BinaryFormatter();
            bf.Serialize(ms, person.FacePatterns);
            param.Value = ms.ToArray();
            command.Parameters.Add(param);
            param = new FbParameter("@Portrait", FbDbType.Array);
            BitmapFrame bf1 = person.FacePatterns.GetPortrait().GetDecompressedImage();
            DB24BitImageCompressed compressedPortrait = DB24BitImageCompressed.GetCompressedImage(
                BitmapFrame.Create(new TransformedBitmap(bf1, new ScaleTransform(128.0 / bf1.Width, 128.0 / bf1.Height))));
            ms = new MemoryStream();
            bf.Serialize(ms, compressedPortrait);
            param.Value = ms.ToArray();
            person.CompressedPortrait = compressedPortrait;
            command.Parameters.Add(param);
            param = new FbParameter("@FIR", FbDbType.Array);
            param.Value = person.IndexBytes;
            command.Parameters.Add(param);

            command.ExecuteNonQuery();
            command.Parameters.Clear();

            // Deleting all of the person's map rows before inserting the new ones leaves P_X_G
            // matching GroupsIds exactly, with removed groups gone and none doubled.
            command.CommandText = string.Format("DELETE FROM {0} WHERE person_id=@pid", personsToGroupsMap);
            param = new FbParameter("@pid", FbDbType.Guid);
            param.Value = person.Id;
            command.Parameters.Add(param);

            command.ExecuteNonQuery();
            command.Parameters.Clear();

            foreach (Guid gid in person.GroupsIds) {
                command.CommandText = string.Format("INSERT INTO {0} VALUES (@pid, @gid);", personsToGroupsMap);
                param = new FbParameter("@pid", FbDbType.Guid);
                param.Value = person.Id;
                command.Parameters.Add(param);
                param = new FbParameter("@gid", FbDbType.Guid);
                param.Value = gid;
                command.Parameters.Add(param);

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        /// <summary>
        /// Inserts every person in one transaction: an exception in any insert skips Commit, is
        /// logged and gives false, so the batch is not committed; an empty list commits nothing and
        /// gives true.
        /// </summary>
        public bool AddPersons(List<DBPerson> persons)
        {
            try {
                using (FbTransaction transaction = currConnection.BeginTransaction()) {
                    using (FbCommand command = new FbCommand(string.Empty, currConnection, transaction)) {
                        foreach (DBPerson person in persons) {
                            InsertPerson(person, command);
                        }
                    }
                    transaction.Commit();
                }
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same single-transaction pattern as AddPersons, with UpdatePerson for each entry.
        /// </summary>
        public bool UpdatePersons(List<DBPerson> persons)
        {
            try {
                using (FbTransaction transaction = currConnection.BeginTransaction()) {
                    using (FbCommand command = new FbCommand(string.Empty, currConnection, transaction)) {
                        foreach (DBPerson person in persons) {
                            UpdatePerson(person, command);
                        }
                    }
                    transaction.Commit();
                }
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// For each id, deletes the PERSONS row and then its P_X_G rows inside one transaction, so
        /// a failure means none of the batch is committed.
        /// </summary>
        public bool RemovePersons(List<Guid> personsIds)
        {
            try {
                using (FbTransaction transaction = currConnection.BeginTransaction()) {
                    using (FbCommand command = new FbCommand(string.Empty, currConnection, transaction)) {
                        foreach (Guid id in personsIds) {
                            command.CommandText = string.Format("DELETE FROM {0} WHERE id=@Id", personsTableName);
                            // Clearing at the top of each pass drops the previous id's parameter
                            // before the new one is bound.
                            command.Parameters.Clear();
                            FbParameter param = new FbParameter("@Id", FbDbType.Guid);
                            param.Value = id;
                            command.Parameters.Add(param);

                            command.ExecuteNonQuery();

                            // Parameters are not cleared between the two deletes, so the same @Id
                            // value is compared with person_id here.
                            command.CommandText = string.Format("DELETE FROM {0} WHERE person_id=@Id", personsToGroupsMap);

                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends a WHERE clause for the filter to query and binds its values on cmd; a null
        /// filter adds nothing, so every row is returned.
        /// </summary>
        private void ApplyFilter(DBFilter filter, StringBuilder query, FbCommand cmd)
        {
            if (filter != null) {
                bool first = true;
                int filterCount = 0;
                // A non-empty id list is used on its own: the return skips every name and group
                // criterion.
                if (filter.Ids != null && filter.Ids.Count != 0) {
                    if (first) {
                        query.Append(" WHERE ");
                        first = false;
                    }

                    query.Append("id in (");
                    for (int i = 0, cnt = filter.Ids.Count; i < cnt; ++i) {
                        if (i != 0) {
                            query.Append(",");
                        }
                        // Parameters are numbered by position: two ids give "id in (@Id0,@Id1)".
                        string pName = string.Format("@Id{0}", i);
                        query.Append(pName);
                        FbParameter param = new FbParameter(pName, FbDbType.Guid);
                        param.Value = filter.Ids[i];
                        cmd.Parameters.Add(param);
                    }
                    query.Append(")");
                    ++filterCount;
                    return;
                }

                // Each following criterion adds " and " whenever filterCount is non-zero: lastname
                // "Pe" with firstname "An" gives " WHERE lastname like @Lastname and firstname
                // like @Firstname".
                if (!string.IsNullOrEmpty(filter.LastName)) {
                    if (first) {
                        query.Append(" WHERE ");
                        first = false;
                    }
                    if (filterCount++ != 0)
                        query.Append(" and ");
                    query.Append("lastname like @Lastname");
                    FbParameter param = new FbParameter("@Lastname", FbDbType.VarChar, VarCharSize);
                    // Wrapping the value in % makes a substring match: "iva" becomes "%iva%".
                    param.Value = string.Format("%{0}%", filter.LastName);
                    cmd.Parameters.Add(param);
                    ++filterCount;
                }
                if (!string.IsNullOrEmpty(filter.FirstName)) {
                    if (first) {
                        query.Append(" WHERE ");
                        first = false;
                    }
                    if (filterCount++ != 0)
                        query.Append(" and ");
                    query.Append("firstname like @Firstname");
                    FbParameter param = new FbParameter("@Firstname", FbDbType.VarChar, VarCharSize);
                    param.Value = string.Format("%{0}%", filter.FirstName);
                    cmd.Parameters.Add(param);
                }
                if (!string.IsNullOrEmpty(filter.Patronymic)) {
                    if (first) {
                        query.Append(" WHERE ");
                        first = false;
                    }
                    if (filterCount++ != 0)
                        query.Append(" and ");
                    query.Append("patronymic like @Patronymic");
                    FbParameter param = new FbParameter("@Patronymic", FbDbType.VarChar, VarCharSize);
                    param.Value = string.Format("%{0}%", filter.Patronymic);
                    cmd.Parameters.Add(param);
                }
                if (!string.IsNullOrEmpty(filter.AdditionalInfo)) {
                    if (first) {
                        query.Append(" WHERE ");
                        first = false;
                    }
                    if (filterCount++ != 0)
                        query.Append(" and ");
                    query.Append("additionalinfo like @AddInfo");
                    FbParameter param = new FbParameter("@AddInfo", FbDbType.VarChar, VarCharSize);
                    param.Value = string.Format("%{0}%", filter.AdditionalInfo);
                    cmd.Parameters.Add(param);
                }
                // Groups is read without a null check, so a null list throws; in GetPersons that
                // exception is caught, logged, and the call returns false.
                if (filter.Groups.Count != 0) {
                    if (first) {
                        query.Append(" WHERE ");
                        first = false;
                    }
                    if (filterCount++ != 0)
                        query.Append(" and ");

                    // A list holding only Guid.Empty selects persons with no row in P_X_G, that
                    // is, persons in no group.
                    if (filter.Groups.Count == 1 && filter.Groups[0] == Guid.Empty) 
                    {
                        //не в какой группе
                        query.AppendFormat("id not in (select person_id from P_X_G)", personsToGroupsMap);
                    }
                    else 
                    { 
                        //в группах
                        query.AppendFormat("id in (SELECT person_id FROM {0} WHERE group_id in (", personsToGroupsMap);
                        // Otherwise a person matches if it has a row for any listed group: two
                        // groups give "id in (SELECT person_id FROM P_X_G WHERE group_id in
                        // (@grId0,@grId1))", and a person in both still appears once.
                        for (int i = 0, cnt = filter.Groups.Count; i < cnt; ++i) {
                            if (i != 0) {
                                query.Append(",");
                            }
                            string pName = "@grId" + i;
                            query.Append(pName);
                            FbParameter param = new FbParameter(pName, FbDbType.Guid);
                            param.Value = filter.Groups[i];
                            cmd.Parameters.Add(param);
                        }
                        // Closes both the inner group_id list and the outer subquery.
                        query.Append("))");
                    }
                }
            }
        }

        /// <summary>
        /// Reads one page of persons matching the filter and sets canBeExtended when more rows
        /// follow the page; the three flags choose which blob columns are fetched and filled in.
        /// </summary>
        public bool GetPersons(DBFilter filter, int offset, int maxCount, out List<DBPerson> persons, out bool canBeExtended, bool loadPortrait, bool loadPatterns, bool loadFIR)
        {
            List<DBPerson> resultPersons = new List<DBPerson>();
            canBeExtended = false;
            try {
                using (FbCommand command = new FbCommand(string.Empty, currConnection)) {

                    StringBuilder query = new StringBuilder();
                    query.Append("SELECT");
                    // One row more than the page is fetched to detect a further page: maxCount 20
                    // gives FIRST 21. A maxCount of 0 means no limit.
                    if (maxCount != 0) {
                        query.AppendFormat(" FIRST {0}", maxCount + 1);
                    }
                    // Firebird needs FIRST before SKIP, which is why the two clauses are appended
                    // in this order.
                    if (offset != 0) {
                        query.AppendFormat(" SKIP {0}", offset);
                    }
                    query.Append(" id, userid, lastname, firstname, patronymic, companyname, job, phone, additionalinfo, groups");
                    // colCount starts at 1 because the fixed column list always comes first, so a
                    // comma is always placed before portrait and patterns.
                    int colCount = 1;
                    if (loadFIR) {
                        query.Append(",fir");
                        ++colCount;
                    }
                    if (loadPortrait) {
                        if (colCount++ != 0)
                            query.Append(",");
                        query.Append("portrait");
                    }
                    if (loadPatterns) {
                        if (colCount++ != 0)
                            query.Append(",");
                        query.Append("patterns");
                    }
                    query.AppendFormat(" FROM {0}", personsTableName);

                    // Appended after FROM so any WHERE clause comes last in the statement.
                    ApplyFilter(filter, query, command);

                    command.CommandText = query.ToString();
                    using (FbDataReader reader = command.ExecuteReader()) {
                        var bf = new BinaryFormatter();
                        int i = 0;
                        while (reader.Read()) {
                            // With maxCount 20, the 21st row sets canBeExtended and is dropped, so
                            // at most 20 persons are returned.
                            if (maxCount != 0) {
                                ++i;
                                if (i > maxCount) {
                                    canBeExtended = true;
                                    break;
                                }
                            }

                            DBPerson person = new DBPerson();
                            // Columns 0 to 8 are read by position in the order of the SELECT list
                            // above.
                            person.Id = reader.GetGuid(0);
                            person.UserId = reader.GetInt32(1);
                            person.LastName = reader.GetString(2);
                            person.FirstName = reader.GetString(3);
                            person.Patronymic = reader.GetString(4);
                            person.CompanyName = reader.GetString(5);
                            person.Job = reader.GetString(6);
                            person.Phone = reader.GetString(7);
                            person.AdditionalInfo = reader.GetString(8);
                            // Column 9 always holds the serialized group-id list, whatever flags
                            // are set.
                            var msG = new MemoryStream(reader.GetValue(9) as byte[]);
                            person.GroupsIds = (List<Guid>)bf.Deserialize(msG);
                            // Optional columns follow in the order they were selected, fir,
                            // portrait, then patterns, and colToRead moves with them, so a skipped
                            // column does not shift the ones after it.
                            int colToRead = 10;
                            if (loadFIR) {
                                person.IndexBytes = reader.GetValue(colToRead++) as byte[];
                            }
                            if (loadPortrait) {
                                var msP = new MemoryStream(reader.GetValue(colToRead++) as byte[]);
                                person.CompressedPortrait = bf.Deserialize(msP) as DB24BitImageCompressed;
                            }
                            if (loadPatterns) {
                                var msPat = new MemoryStream(reader.GetValue(colToRead++) as byte[]);
                                person.FacePatterns = bf.Deserialize(msPat) as FacePatterns;
                            }
                            resultPersons.Add(person);
                        }
                    }
                }
            } catch (Cognitec.FRsdk.Exception e) {
                AlrLogMgr.LogException(e);
                persons = null;
                return false;
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                persons = null;
                return false;
            }
            // persons is a list, possibly empty, only on success; on any failure it is null.
            persons = resultPersons;
            return true;
        }

        /// <summary>
        /// Inserts one group with the caller's command; parameters are cleared afterward so the
        /// command can be reused for the next group.
        /// </summary>
        private void InsertGroup(DBGroup group, FbCommand command)
        {
            command.CommandText = string.Format("INSERT INTO {0} VALUES (@Id, @Name, @Color, @Alarm);", groupsTableName);

            FbParameter param = new FbParameter("@Id", FbDbType.Guid);
            param.Value = group.Id;
            command.Parameters.Add(param);
            param = new FbParameter("@Name", FbDbType.VarChar, VarCharSize);
            param.Value = group.Name;
            command.Parameters.Add(param);
            param = new FbParameter("@Color", FbDbType.Integer);
            // The color is stored as an integer; GetGroups turns it back with SetColor.
            param.Value = group.GetNativeColor();
            command.Parameters.Add(param);
            param = new FbParameter("@Alarm", FbDbType.Boolean);
            param.Value = group.IsAlarm;
            command.Parameters.Add(param);

            command.ExecuteNonQuery();
            command.Parameters.Clear();
        }

        /// <summary>
        /// Rewrites name, color and alarm flag for the row matching group.Id; if no row has that
        /// id, the UPDATE matches nothing and no error follows.
        /// </summary>
        private void UpdateGroup(DBGroup group, FbCommand command)
        {
            command.CommandText = string.Format("UPDATE {0} SET name=@Name, color=@Color, isalarm=@Alarm WHERE id=@Id", groupsTableName);

            FbParameter param = new FbParameter("@Id", FbDbType.Guid);
            param.Value = group.Id;
            command.Parameters.Add(param);
            param = new FbParameter("@Name", FbDbType.VarChar, VarCharSize);
            param.Value = group.Name;
            command.Parameters.Add(param);
            param = new FbParameter("@Color", FbDbType.Integer);
            param.Value = group.GetNativeColor();
            command.Parameters.Add(param);
            param = new FbParameter("@Alarm", FbDbType.Boolean);
            param.Value = group.IsAlarm;
            command.Parameters.Add(param);

            command.ExecuteNonQuery();
            command.Parameters.Clear();
        }

        /// <summary>
        /// Inserts every group in one transaction; any failure skips Commit, is logged and gives
        /// false.
        /// </summary>
        public bool AddGroups(List<DBGroup> groups)
        {
            try {
                using (FbTransaction transaction = currConnection.BeginTransaction()) {
                    using (FbCommand command = new FbCommand(string.Empty, currConnection, transaction)) {
                        foreach (DBGroup group in groups) {
                            InsertGroup(group, command);
                        }
                    }
                    transaction.Commit();
                }
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes only GROUPS rows in one transaction; P_X_G rows and the group lists serialized
        /// in PERSONS are not touched by this method.
        /// </summary>
        public bool RemoveGroups(List<Guid> groups)
        {
            try {
                using (FbTransaction transaction = currConnection.BeginTransaction()) {
                    using (FbCommand command = new FbCommand(string.Empty, currConnection, transaction)) {
                        foreach (Guid group in groups) {
                            command.CommandText = string.Format("DELETE FROM {0} WHERE id=@Id", groupsTableName);
                            command.Parameters.Clear();
                            FbParameter param = new FbParameter("@Id", FbDbType.Guid);
                            param.Value = group;
                            command.Parameters.Add(param);

                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads every group; SELECT * is read by position, so it depends on the column order of
        /// CreateGroupsTable.
        /// </summary>
        public bool GetGroups(out List<DBGroup> groups)
        {
            List<DBGroup> resultGroups = new List<DBGroup>();

            try {
                using (FbCommand command = new FbCommand(string.Format("SELECT * FROM {0}", groupsTableName), currConnection)) {

                    using (FbDataReader reader = command.ExecuteReader()) {
                        while (reader.Read()) {
                            DBGroup group = new DBGroup();
                            group.Id = reader.GetGuid(0);
                            group.Name = reader.GetString(1);
                            group.SetColor(reader.GetInt32(2));
                            // isalarm is an INTEGER column read here as a bool.
                            group.IsAlarm = reader.GetBoolean(3);
                            resultGroups.Add(group);
                        }
                    }
                }
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                groups = null;
                return false;
            }
            // groups is a list, possibly empty, only on success and null after a logged failure.
            groups = resultGroups;
            return true;
        }

        /// <summary>
        /// Same single-transaction pattern as AddGroups, with UpdateGroup for each entry.
        /// </summary>
        public bool UpdateGroups(List<DBGroup> groups)
        {
            try {
                using (FbTransaction transaction = currConnection.BeginTransaction()) {
                    using (FbCommand command = new FbCommand(string.Empty, currConnection, transaction)) {
                        foreach (DBGroup group in groups) {
                            UpdateGroup(group, command);
                        }
                    }
                    transaction.Commit();
                }
            } catch (Exception e) {
                AlrLogMgr.LogException(e);
                return false;
            }
            return true;
        }
    }
}
