/*
 * Keeps a vehicle catalogue in a Firebird database through the FirebirdSql client: car records,
 * car groups, and a link table joining cars to groups. Init must run first: it makes sure the
 * database exists (check, then copy from the working directory, then create) and creates any
 * missing table, seeding three groups when it creates the groups table. Every other operation
 * opens its own unpooled connection through OpenConnection, which retries, and batch writes run
 * inside one transaction per call. A car's group ids are stored twice, as a serialized List<Guid>
 * in the cars table's blob column and as rows in the link table. Reads use only the blob, resolved
 * against the group list that LoadCatalog loads first.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using PlateRecognition;
using PlateRecognition.Common;
using FirebirdSql.Data.FirebirdClient;
using Localization;
using Strings = Localization.Strings;

/// <summary>
/// Instances hold nothing but the settings. Each call opens and closes its own connection, so the
/// empty Dispose releases nothing and an instance can be reused for many calls.
/// </summary>
internal class CarCatalogStorage : IDisposable
{
    /// <summary>
    /// Table names are spliced into SQL text. IsTableExist upper-cases the name before comparing it
    /// with rdb$relations, so these must stay plain unquoted identifiers.
    /// </summary>
    const string CARSTABLE = "CARS";
    const string GROUPSTABLE = "GROUPS";
    const string CARXGROUPS = "C_X_G";

    /// <summary>
    /// Declared size for every VARCHAR parameter. It matches the VARCHAR(64) columns that
    /// CreateCarsTable and CreateGroupsTable define.
    /// </summary>
    const int PLATEFLDSIZE = 64;

    /// <summary>
    /// The only state. It is read on every call to build the connection string and to resolve paths
    /// and folders.
    /// </summary>
    private readonly FirebirdSettings m_settings;

    /// <summary>
    /// The settings editor's check of a dedicated database server: whether the catalogue opens there with the connection
    /// settings the analyst takes for a dedicated setup (the server's address and credentials, the file under its root).
    /// </summary>
    static public bool IsRemoteDbAvailable(AutoVPRSPlugin.GeneralSettings generalSettings)
    {
        // UseOriginalPath is false here, so IsDbExists skips the local file check and makes a real
        // connection attempt against the given host and port.
        var settings = new FirebirdSettings(Path.Combine(PlateRecognitionCommon.AppInfo.AppPath, "Databases", "PRDatabase.fdb"))
        {
            Host = generalSettings.IpAddress,
            Port = generalSettings.Port,
            UserName = generalSettings.User,
            Password = generalSettings.Password,
            UseOriginalPath = false
        };
        // IsDbExists catches and logs connection failures, so an unreachable server yields false
        // here rather than an exception.
        using (var catalogDb = new CarCatalogStorage(settings))
            return catalogDb.IsDbExists();
    }

    #region ConstructorsDestructor

    /// <summary>
    /// Intentionally empty, because no connection or transaction outlives a single method call.
    /// </summary>
    public void Dispose()
    {
    }

    public CarCatalogStorage(FirebirdSettings settings)
    {
        m_settings = settings;
    }

    #endregion

    #region Interface

    /// <summary>
    /// Returns true only when the database can be opened and all three tables already existed or
    /// were created. It returns false at the first failing step, after logging it. Running it again
    /// on a complete database only repeats the checks.
    /// </summary>
    static public bool Init(FirebirdSettings settings)
    {
        using (var catalogDb = new CarCatalogStorage(settings))
        {
            PlateRecognitionCommon.Logger.LogInfo("DB Path: " + settings.ResolveDatabasePath());

            // In remote mode CopyDb returns false at once, so a missing database goes straight to
            // CreateDb. In local mode, a database file found in the working directory is copied in
            // before any attempt to create a new one.
            if (!catalogDb.IsDbExists())
            {
                if (!catalogDb.CopyDb())
                {
                    if (!catalogDb.CreateDb())
                    {
                        PlateRecognitionCommon.Logger.LogError("Не удалось создать БД каталога.");
                        return false;
                    }
                }
            }

            // OpenConnection throws a CarException once all its attempts fail, so the call is
            // wrapped here to turn that into a logged false.
            FbConnection openedConnection;
            try
            {
                openedConnection = catalogDb.OpenConnection();
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "Не удалось подключиться к БД каталога.");
                return false;
            }

            // The existence checks and CREATE statements share this one connection. AddGroups
            // opens a separate connection of its own.
            using (var connection = openedConnection)
            {

                if (!catalogDb.IsTableExist(CARSTABLE, connection))
                {
                    if (!catalogDb.CreateCarsTable(connection))
                    {
                        PlateRecognitionCommon.Logger.LogError("Не удалось создать таблицу машин.");
                        return false;
                    }
                }

                // Default groups are seeded only at the moment the groups table is created. A
                // table that already exists, even an empty one, is left as it is.
                if (!catalogDb.IsTableExist(GROUPSTABLE, connection))
                {
                    if (catalogDb.CreateGroupsTable(connection))
                    {
                        // The constructor arguments are id, name, packed colour and two flags. The
                        // fourth and fifth positions are the ones GetGroups fills from the isalarm
                        // and isbarrier columns, so the second group is the alarm one and the
                        // third the barrier one. Colours are opaque green, red and yellow.
                        var defaultGroups = new List<CarGroup>
                        {
                            new CarGroup(Guid.NewGuid(), Strings.AutoVPRSPlugin.CarCatalog.GroupTrusted, Color(255, 0, 255, 0), false, false),
                            new CarGroup(Guid.NewGuid(), Strings.AutoVPRSPlugin.CarCatalog.GroupIntercept, Color(255, 255, 0, 0), true, false),
                            new CarGroup(Guid.NewGuid(), Strings.AutoVPRSPlugin.CarCatalog.GroupBarrier, Color(255, 255, 255, 0), false, true)
                        };
                        if (!catalogDb.AddGroups(defaultGroups))
                        {
                            PlateRecognitionCommon.Logger.LogError("Не удалось добавить группы по умолчанию.");
                            return false;
                        }
                    }
                    else
                    {
                        PlateRecognitionCommon.Logger.LogError("Не удалось создать таблицу групп.");
                        return false;
                    }
                }

                if (!catalogDb.IsTableExist(CARXGROUPS, connection))
                {
                    if (!catalogDb.CreateCxGTable(connection))
                    {
                        PlateRecognitionCommon.Logger.LogError("Не удалось создать таблицу пересечения СxG.");
                        return false;
                    }
                }

                return true;
            }
        }
    }

    /// <summary>
    /// Packs ARGB bytes into one int. For example, Color(255, 255, 0, 0) gives 0xFFFF0000, which is
    /// -65536 as an int: an alpha of 255 sets the sign bit, so opaque colours are negative.
    /// Components are not masked, so each one must already be in the range 0–255.
    /// </summary>
    private static int Color(int a, int r, int g, int b)
    {
        return (a << 24) | (r << 16) | (g << 8) | b;
    }

    /// <summary>
    /// The single-record wrappers wrap the item in a one-element list and reuse the batch path.
    /// They return false on any failure, which the batch method has already logged.
    /// </summary>
    public bool UpdateCar(CarRecord record)
    {
        return EditCars(new List<CarRecord> { record });
    }

    public bool InsertCar(CarRecord record)
    {
        return AddCars(new List<CarRecord>{record});
    }

    public bool DeleteCar(CarRecord record)
    {
        return DeleteCars(new List<CarRecord> { record });
    }

    public bool UpdateGroup(CarGroup record)
    {
        return EditGroups(new List<CarGroup> {record});
    }

    public bool InsertGroup(CarGroup record)
    {
        return AddGroups(new List<CarGroup> { record });
    }

    /// <summary>
    /// Only the id is passed on. DeleteGroups removes the group row alone, leaving link rows and
    /// ids in cars' blobs in place. GetCarsPage later drops any id that is missing from the loaded
    /// group list.
    /// </summary>
    public bool DeleteGroup(CarGroup record)
    {
        return DeleteGroups(new List<Guid> {record.Id});
    }

    /// <summary>
    /// Builds a snapshot that never contains null lists: a failed group or car read leaves the
    /// matching list empty. Groups load first because GetCarsPage resolves each car's stored ids
    /// against them. If groups fail to load, every car comes back with no groups.
    /// </summary>
    internal CarGroupSnapshot LoadCatalog()
    {
        var groups = new List<CarGroup>();
        if (GetGroups(out var groupList))
        {
            groups = groupList.ToList();
        }

        var lpmaLprs = new List<CarRecord>();
        // Skip 0 and limit 0 add no FIRST or SKIP clause, so every car row is read in a single
        // query.
        if (GetCarsPage(0, 0, groups, out var records,
            out _))
        {
            lpmaLprs = records.ToList();
        }

        return new CarGroupSnapshot(groups, lpmaLprs);
    }
    #endregion


    #region General

    /// <summary>
    /// Builds the connection string from the current settings on each call. Pooling is off, so
    /// disposing a connection closes it on the server side. UTF8 matches the character set of the
    /// text columns. Dialect 3 is the SQL dialect used for all statements here.
    /// </summary>
    private string GetConnectionString()
    {
        var path = m_settings.ResolveDatabasePath();
        var cs =
            new FbConnectionStringBuilder
            {
                ServerType = FbServerType.Default,
                Port = m_settings.Port,
                DataSource = m_settings.Host,
                UserID = m_settings.UserName,
                Password = m_settings.Password,
                Charset = "UTF8",
                ConnectionTimeout = m_settings.ConnectTimeoutSeconds,
                ConnectionLifeTime = m_settings.ConnectionLifeTime,
                Dialect = 3,
                PacketSize = 16384,
                Database = path,
                Pooling = false
            }.ToString();

        return cs;
    }

    /// <summary>
    /// Creates the database with a 4096-byte page size, forced writes on and overwrite off. If a
    /// file already exists at the path, the create throws, and this method logs the error and
    /// returns false.
    /// </summary>
    private bool CreateDb()
    {
        try
        {
            PrepareDbDirectory();
            FbConnection.CreateDatabase(GetConnectionString(), 4096, true, false);
            return true;
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, "Не удалось создать БД : " + m_settings.ResolveDatabasePath());
            return false;
        }
    }

    /// <summary>
    /// Acts only in local-path mode. With a remote server the database folder belongs to that
    /// server and is not touched. An empty folder name or an existing folder leaves the file system
    /// unchanged.
    /// </summary>
    private void PrepareDbDirectory()
    {
        if (!m_settings.UseOriginalPath)
            return;

        var dbPath = m_settings.GetDatabaseFolder();
        if (string.IsNullOrEmpty(dbPath))
            return;

        if (Directory.Exists(dbPath))
            return;

        Directory.CreateDirectory(dbPath);
    }

    /// <summary>
    /// Local mode only. It looks for the default database file in the process's current working
    /// directory and copies it to the resolved path. File.Copy does not overwrite, so an existing
    /// target throws here, and that is logged and returned as false.
    /// </summary>
    private bool CopyDb()
    {
        try
        {
            if (!m_settings.UseOriginalPath)
                return false;

            var oldDirPath = Path.Combine(Directory.GetCurrentDirectory(), m_settings.DefaultDatabaseFile);
            if (!File.Exists(oldDirPath))
                return false;

            PrepareDbDirectory();
            var dbPath = m_settings.ResolveDatabasePath();
            File.Copy(oldDirPath, dbPath);
            PlateRecognitionCommon.Logger.LogError("БД перенесена из " + oldDirPath + " в " + dbPath);
            return true;
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, String.Empty);
            return false;
        }
    }

    /// <summary>
    /// Tries to open up to `attempts` times and returns the first connection that opens. It sleeps
    /// `wait` milliseconds after each failure, so the defaults give about 300 ms of total waiting
    /// over 10 tries. Firebird errors other than the one code handled below are retried silently.
    /// Any exception that is neither FbException nor IOException escapes on the first try.
    /// </summary>
    private FbConnection OpenConnection(int attempts = 10, int wait = 30)
    {
        var attempt = 0;
        var opened = false;
        IOException saveIoException = null;
        var cs = GetConnectionString();
        do
        {
            try
            {
                var conn = new FbConnection(cs);
                conn.Open();
                opened = true;
                return conn;
            }
            catch (FbException fbException)
            {
                // For this one error code, CreateDb is attempted before the next try. As a result,
                // even an existence check through this method can create the database.
                if (fbException.ErrorCode == 335544344)
                {
                    CreateDb();
                }
            }
            catch (IOException ioException)
            {
                // Every IOException is logged, but only the one from the first attempt is kept for
                // the final summary message.
                PlateRecognitionCommon.Logger.LogException(ioException, "OPEN DATABASE FILE EXCEPTION");
                if (attempt == 0)
                    saveIoException = ioException;
            }
            attempt++;
            Thread.Sleep(wait);
        } while (attempt < attempts);

        if (!opened)
        {
            if (saveIoException != null) PlateRecognitionCommon.Logger.LogException(saveIoException, "Файл Бд заблокирован, возможно, антивирусом. Не удалось получить доступ к файлу.");
        }
        else
        {
            if (saveIoException != null) PlateRecognitionCommon.Logger.LogDebug(saveIoException.Message + "Файл Бд был ранее заблокирован, возможно, антивирусом. Удалось получить доступ к файлу после попытки номер " + attempt);
        }

        // Reached only after every attempt has failed. Init, IsDbExists and the catch blocks of
        // all data methods rely on this exception to report failure.
        throw new CarException("OPEN DATABASE FILE UNKNOWN ERROR");
    }

    /// <summary>
    /// In local mode, only the file's presence is checked and no connection is made. In remote
    /// mode, a connection is opened and closed at once, and any failure, including the final
    /// CarException, reads as "does not exist".
    /// </summary>
    private bool IsDbExists()
    {
        if (m_settings.UseOriginalPath)
        {
            return File.Exists(m_settings.ResolveDatabasePath());
        }

        try
        {
            using (OpenConnection()) { return true; }
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, String.Empty);
            return false;
        }
    }

    /// <summary>
    /// Any row from the system relation table means the table exists. A query error is logged and
    /// reported as "missing", so Init will then try to create that table.
    /// </summary>
    private bool IsTableExist(string table, FbConnection conn)
    {
        try
        {
            var sql = $"select * from rdb$relations where rdb$relation_name = '{table.ToUpperInvariant()}';";
            using (var r = new FbCommand(sql, conn).ExecuteReader()) { return r.Read(); }
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, String.Empty);
            return false;
        }
    }
    #endregion

    #region Cars

    /// <summary>
    /// Defines 15 columns in a fixed order. The positional INSERT in AddCarInternal and the
    /// ordinals 0–14 in GetCarsPage both depend on this order. The id is the Guid's 16 raw bytes,
    /// and the UNICODE_CI_AI collation makes comparisons ignore case and accents.
    /// </summary>
    private bool CreateCarsTable(FbConnection conn)
    {
        try
        {
            var sbQuery = new StringBuilder();
            sbQuery.AppendFormat("CREATE TABLE {0}", CARSTABLE);
            sbQuery.Append(" (");
            sbQuery.AppendFormat("{0} {1}, ", "id", "CHAR(16) CHARACTER SET OCTETS NOT NULL PRIMARY KEY");
            sbQuery.AppendFormat("{0} {1}, ", "userid", "BIGINT NOT NULL");
            sbQuery.AppendFormat("{0} {1}, ", "plate", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            sbQuery.AppendFormat("{0} {1}, ", "formatplate", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            sbQuery.AppendFormat("{0} {1}, ", "lastname", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            sbQuery.AppendFormat("{0} {1}, ", "firstname", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            sbQuery.AppendFormat("{0} {1}, ", "patronymic", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            sbQuery.AppendFormat("{0} {1}, ", "companyname", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            sbQuery.AppendFormat("{0} {1}, ", "job", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            sbQuery.AppendFormat("{0} {1}, ", "phone", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            sbQuery.AppendFormat("{0} {1}, ", "additionalinfo", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            sbQuery.AppendFormat("{0} {1}, ", "carvincode", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            sbQuery.AppendFormat("{0} {1}, ", "carbrand", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            sbQuery.AppendFormat("{0} {1}, ", "color", "VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI");
            sbQuery.AppendFormat("{0} {1}", "groups", "BLOB");
            sbQuery.Append(")");
            sbQuery.Append(";");

            DbCommand editcmd = new FbCommand(sbQuery.ToString(), conn);
            editcmd.ExecuteNonQuery();

            sbQuery.Clear();
            // Each index name is "ia" plus the last 29 hex digits of a new Guid, 31 characters in
            // all, so names do not repeat between tables or runs. The builder is cleared right
            // after CommandText is set, so the next AppendFormat starts from empty.
            sbQuery.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CARSTABLE, "plate", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
            editcmd.CommandText = sbQuery.ToString();
            sbQuery.Clear();
            editcmd.ExecuteNonQuery();

            // Expression indexes are created on plate, lastname, firstname, patronymic,
            // additionalinfo, carvincode, carbrand and color. No index is created on userid,
            // formatplate, companyname, job or phone.
            sbQuery.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CARSTABLE, "lastname", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
            editcmd.CommandText = sbQuery.ToString();
            sbQuery.Clear();
            editcmd.ExecuteNonQuery();

            sbQuery.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CARSTABLE, "firstname", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
            editcmd.CommandText = sbQuery.ToString();
            sbQuery.Clear();
            editcmd.ExecuteNonQuery();

            sbQuery.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CARSTABLE, "patronymic", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
            editcmd.CommandText = sbQuery.ToString();
            sbQuery.Clear();
            editcmd.ExecuteNonQuery();

            sbQuery.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CARSTABLE, "additionalinfo", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
            editcmd.CommandText = sbQuery.ToString();
            sbQuery.Clear();
            editcmd.ExecuteNonQuery();

            sbQuery.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CARSTABLE, "carvincode", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
            editcmd.CommandText = sbQuery.ToString();
            sbQuery.Clear();
            editcmd.ExecuteNonQuery();

            sbQuery.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CARSTABLE, "carbrand", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
            editcmd.CommandText = sbQuery.ToString();
            sbQuery.Clear();
            editcmd.ExecuteNonQuery();

            sbQuery.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CARSTABLE, "color", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
            editcmd.CommandText = sbQuery.ToString();
            sbQuery.Clear();
            editcmd.ExecuteNonQuery();  
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, String.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Column order (id, name, color, isalarm, isbarrier) is the order that AddGroupInternal's
    /// positional INSERT and GetGroups' ordinals both rely on. The flags are INTEGER columns,
    /// written from Boolean parameters and read back with GetBoolean.
    /// </summary>
    private bool CreateGroupsTable(FbConnection conn)
    {
        try
        {
            var sbQuery = new StringBuilder();
            sbQuery.AppendFormat("CREATE TABLE {0}", GROUPSTABLE);
            sbQuery.Append(" (");
            sbQuery.AppendFormat("{0} {1}, ", "id", "CHAR(16) CHARACTER SET OCTETS NOT NULL PRIMARY KEY");
            sbQuery.AppendFormat("{0} {1}, ", "name", "VARCHAR(64) CHARACTER SET UTF8");
            sbQuery.AppendFormat("{0} {1}, ", "color", "INTEGER NOT NULL");
            sbQuery.AppendFormat("{0} {1}, ", "isalarm", "INTEGER NOT NULL");
            sbQuery.AppendFormat("{0} {1}", "isbarrier", "INTEGER NOT NULL");
            sbQuery.Append(" )");
            sbQuery.Append(" ;");

            var editcmd = new FbCommand(sbQuery.ToString(), conn);
            editcmd.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, String.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// The link table has no key or uniqueness constraint. Duplicate pairs are avoided only because
    /// the car writers de-duplicate group ids before inserting. Both columns get an expression
    /// index, for lookups by car and by group.
    /// </summary>
    private bool CreateCxGTable(FbConnection conn)
    {
        try
        {
            var sbQuery = new StringBuilder();
            sbQuery.AppendFormat("CREATE TABLE {0}", CARXGROUPS);
            sbQuery.Append(" (");
            sbQuery.AppendFormat("{0} {1}, ", "car_id", "CHAR(16) CHARACTER SET OCTETS NOT NULL");
            sbQuery.AppendFormat("{0} {1}", "group_id", "CHAR(16) CHARACTER SET OCTETS NOT NULL");
            sbQuery.Append(")");
            sbQuery.Append(";");

            DbCommand editcmd = new FbCommand(sbQuery.ToString(), conn);
            editcmd.ExecuteNonQuery();

            sbQuery.Clear();
            sbQuery.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CARXGROUPS, "car_id", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
            editcmd.CommandText = sbQuery.ToString();
            sbQuery.Clear();
            editcmd.ExecuteNonQuery();

            sbQuery.AppendFormat("CREATE INDEX {2} ON {0} COMPUTED BY ({1});", CARXGROUPS, "group_id", "ia" + Guid.NewGuid().ToString("N").ToLowerInvariant().Substring(3));
            editcmd.CommandText = sbQuery.ToString();
            sbQuery.Clear();
            editcmd.ExecuteNonQuery();
        
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, String.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs on a command owned by the caller's transaction and leaves its parameter list empty for
    /// the next record. userid is always 0, and formatplate, companyname, job, phone and carvincode
    /// are always written empty. Values are matched to columns by position, not by name.
    /// </summary>
    private void AddCarInternal(CarRecord record, FbCommand command)
    {
        command.CommandText = $"INSERT INTO {CARSTABLE} VALUES (@Id, @UID, @Plate, @PlateFormat, @LastName, @FirstName, @Patronymic, @CompanyName, @Job, @Phone, @AddInfo, @CarVinCode, @CarBrand, @Color, @Groups);";

        var param = new FbParameter("@Id", FbDbType.Guid) { Value = record.Id };
        command.Parameters.Add(param);

        param = new FbParameter("@UID", FbDbType.BigInt) { Value = 0 };
        command.Parameters.Add(param);

        param = new FbParameter("@Plate", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.LicensePlateNumber };
        command.Parameters.Add(param);

        param = new FbParameter("@PlateFormat", FbDbType.VarChar, PLATEFLDSIZE) { Value = String.Empty };
        command.Parameters.Add(param);

        param = new FbParameter("@LastName", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.CarOwnerSecondName };
        command.Parameters.Add(param);

        param = new FbParameter("@FirstName", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.CarOwnerFirstName };
        command.Parameters.Add(param);

        param = new FbParameter("@Patronymic", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.CarOwnerThirdName };
        command.Parameters.Add(param);

        param = new FbParameter("@CompanyName", FbDbType.VarChar, PLATEFLDSIZE) { Value = String.Empty };
        command.Parameters.Add(param);

        param = new FbParameter("@Job", FbDbType.VarChar, PLATEFLDSIZE) { Value = String.Empty };
        command.Parameters.Add(param);

        param = new FbParameter("@Phone", FbDbType.VarChar, PLATEFLDSIZE) { Value = String.Empty };
        command.Parameters.Add(param);

        param = new FbParameter("@AddInfo", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.AdditionalInfo };
        command.Parameters.Add(param);

        param = new FbParameter("@CarVinCode", FbDbType.VarChar, PLATEFLDSIZE) { Value = string.Empty };
        command.Parameters.Add(param);

        param = new FbParameter("@CarBrand", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.CarModel };
        command.Parameters.Add(param);

        param = new FbParameter("@Color", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.CarColor };
        command.Parameters.Add(param);

        param = new FbParameter("@Groups", FbDbType.Array);
        var mem = new MemoryStream();
        var bf = new BinaryFormatter();

        // Removes duplicate group ids while keeping first-seen order. For example, groups with ids
        // A, B, A give [A, B]. The same list feeds both the blob and the link rows, so the two
        // stay in step. A null Groups collection throws here, which fails the whole batch.
        var groupsTrusted = new List<Guid>();
        foreach (var carGroup in record.Groups)
        {
            if (!groupsTrusted.Contains(carGroup.Id))
                groupsTrusted.Add(carGroup.Id);
        }

        // The blob holds a BinaryFormatter image of a List<Guid>. GetCarsPage's binder accepts
        // only this list type, Guid[] and Guid, so any other type written here would make reading
        // that row fail.
        bf.Serialize(mem, groupsTrusted);

        param.Value = mem.ToArray();
        command.Parameters.Add(param);


        command.ExecuteNonQuery();

        // Cleared because the same command is reused for the link inserts below. Without this,
        // stale parameters from the car insert would remain attached to those statements.
        command.Parameters.Clear();

        foreach (var groupId in groupsTrusted)
        {
            command.CommandText = $"INSERT INTO {CARXGROUPS} VALUES (@cid, @gid);";

            param = new FbParameter("@cid", FbDbType.Guid) { Value = record.Id };
            command.Parameters.Add(param);

            param = new FbParameter("@gid", FbDbType.Guid) { Value = groupId };
            command.Parameters.Add(param);

            command.ExecuteNonQuery();

            command.Parameters.Clear();
        }
    }

    /// <summary>
    /// Overwrites every column of the row with this id using the same fixed values as the insert.
    /// The link table is brought into step by deleting all of the car's rows and re-inserting the
    /// current de-duplicated set. An id with no matching row updates nothing and raises no error.
    /// </summary>
    private void EditCarInternal(CarRecord record, FbCommand command)
    {
        command.CommandText = $"UPDATE {CARSTABLE} SET userid=@UID, plate=@Plate, formatplate=@PlateFormat, lastname=@LastName, firstname=@FirstName, patronymic=@Patronymic, companyname=@CompanyName, job=@Job, phone=@Phone, additionalinfo=@AddInfo, carvincode=@CarVinCode, carbrand=@CarBrand, color=@Color, groups=@Groups WHERE id=@Id;";

        var param = new FbParameter("@Id", FbDbType.Guid) { Value = record.Id };
        command.Parameters.Add(param);

        param = new FbParameter("@UID", FbDbType.BigInt) { Value = 0 };
        command.Parameters.Add(param);

        param = new FbParameter("@Plate", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.LicensePlateNumber };
        command.Parameters.Add(param);

        param = new FbParameter("@PlateFormat", FbDbType.VarChar, PLATEFLDSIZE) { Value = String.Empty };
        command.Parameters.Add(param);

        param = new FbParameter("@LastName", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.CarOwnerSecondName };
        command.Parameters.Add(param);

        param = new FbParameter("@FirstName", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.CarOwnerFirstName };
        command.Parameters.Add(param);

        param = new FbParameter("@Patronymic", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.CarOwnerThirdName };
        command.Parameters.Add(param);

        param = new FbParameter("@CompanyName", FbDbType.VarChar, PLATEFLDSIZE) { Value = String.Empty };
        command.Parameters.Add(param);

        param = new FbParameter("@Job", FbDbType.VarChar, PLATEFLDSIZE) { Value = String.Empty };
        command.Parameters.Add(param);

        param = new FbParameter("@Phone", FbDbType.VarChar, PLATEFLDSIZE) { Value = String.Empty };
        command.Parameters.Add(param);

        param = new FbParameter("@AddInfo", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.AdditionalInfo };
        command.Parameters.Add(param);

        param = new FbParameter("@CarVinCode", FbDbType.VarChar, PLATEFLDSIZE) { Value = string.Empty };
        command.Parameters.Add(param);

        param = new FbParameter("@CarBrand", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.CarModel };
        command.Parameters.Add(param);

        param = new FbParameter("@Color", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.CarColor };
        command.Parameters.Add(param);

        param = new FbParameter("@Groups", FbDbType.Array);
        var mem = new MemoryStream();
        var bf = new BinaryFormatter();

        var groupsTrusted = new List<Guid>();
        foreach (var carGroup in record.Groups)
        {
            if (!groupsTrusted.Contains(carGroup.Id))
                groupsTrusted.Add(carGroup.Id);
        }

        bf.Serialize(mem, groupsTrusted);

        param.Value = mem.ToArray();
        command.Parameters.Add(param);

        command.ExecuteNonQuery();

        command.Parameters.Clear();

        // Deleting before re-inserting means that removing a group from a record also removes its
        // link row. Inserting alone would leave the old pairs in place.
        command.CommandText = $"DELETE FROM {CARXGROUPS} WHERE car_id=@cid";
        param = new FbParameter("@cid", FbDbType.Guid) { Value = record.Id };
        command.Parameters.Add(param);
        command.ExecuteNonQuery();

        command.Parameters.Clear();
        foreach (var groupId in groupsTrusted)
        {
            command.CommandText = $"INSERT INTO {CARXGROUPS} VALUES (@cid, @gid);";

            param = new FbParameter("@cid", FbDbType.Guid) { Value = record.Id };
            command.Parameters.Add(param);

            param = new FbParameter("@gid", FbDbType.Guid) { Value = groupId };
            command.Parameters.Add(param);

            command.ExecuteNonQuery();

            command.Parameters.Clear();
        }
    }

    /// <summary>
    /// All records go through one transaction. Any failure, such as a duplicate primary key, leaves
    /// the transaction uncommitted when it is disposed, so none of the batch is kept. The method
    /// then returns false.
    /// </summary>
    private bool AddCars(List<CarRecord> listCars)
    {
        try
        {
            using (var conn = this.OpenConnection())
            using (var trans = conn.BeginTransaction())
            using (var qe = new FbCommand(String.Empty, conn, trans))
            {
                foreach (var item in listCars)
                {
                    AddCarInternal(item, qe);
                }
                trans.Commit();
            }
        }
        catch (Exception e)
        {
            PlateRecognitionCommon.Logger.LogException(e, string.Empty);
            return false;
        }
        return true;
    }

    private bool EditCars(List<CarRecord> listCars)
    {
        try
        {
            using (var conn = this.OpenConnection())
            using (var trans = conn.BeginTransaction())
            using (var qe = new FbCommand(String.Empty, conn, trans))
            {
                foreach (var item in listCars)
                {
                    EditCarInternal(item, qe);
                }
                trans.Commit();
            }
        }
        catch (Exception e)
        {
            PlateRecognitionCommon.Logger.LogException(e, string.Empty);
            return false;
        }
        return true;
    }

    private bool DeleteCars(List<CarRecord> listCars)
    {
        try
        {
            using (var conn = this.OpenConnection())
            using (var trans = conn.BeginTransaction())
            using (var qe = new FbCommand(String.Empty, conn, trans))
            {
                foreach (var item in listCars)
                {
                    qe.CommandText = $"DELETE FROM {CARSTABLE} WHERE id=@Id";
                    qe.Parameters.Clear();

                    var param = new FbParameter("@Id", FbDbType.Guid) { Value = item.Id };
                    qe.Parameters.Add(param);
                    qe.ExecuteNonQuery();

                    // Only the command text changes here. The @Id parameter bound above stays
                    // attached and is reused for the link-table delete.
                    qe.CommandText = $"DELETE FROM {CARXGROUPS} WHERE car_id=@Id";
                    qe.ExecuteNonQuery();
                }
                trans.Commit();
            }
        }
        catch (Exception e)
        {
            PlateRecognitionCommon.Logger.LogException(e, string.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// A limit of 0 returns every row. Otherwise it asks for limit+1 rows to find out whether more
    /// rows exist. For example, skip 20 and limit 10 build "SELECT FIRST 11 SKIP 20 * FROM CARS".
    /// If an 11th row arrives, `last` is set true and reading stops, so 10 records are returned.
    /// `last` stays false when the page is the final one. On any failure `records` is null.
    /// </summary>
    private bool GetCarsPage(int skip, int limit, List<CarGroup> carGroupsList, out List<CarRecord> records, out bool last)
    {
        var cars = new List<CarRecord>();
        last = false;
        try
        {
            using (var conn = this.OpenConnection())
            using (var qe = new FbCommand(String.Empty, conn))
            {
                var queryBuilder = new StringBuilder();
                queryBuilder.Append($"SELECT");
                if (limit != 0)
                {
                    queryBuilder.AppendFormat($" FIRST {limit + 1}");
                }
                if (skip != 0)
                {
                    queryBuilder.AppendFormat($" SKIP {skip}");
                }
                queryBuilder.AppendFormat($" * FROM {CARSTABLE}");

                qe.CommandText = queryBuilder.ToString();

                using (var r = qe.ExecuteReader())
                {
                    // One formatter, with the restricting binder, is shared across all rows of the
                    // page.
                    var bf = new BinaryFormatter { Binder = new GuidListBinder() };
                    int readedCount = 0;
                    while (r.Read())
                    {
                        if (limit != 0)
                        {
                            readedCount++;
                            if (readedCount > limit)
                            {
                                last = true;
                                break;
                            }
                        }

                        // Ordinals follow the column order set in CreateCarsTable, which is 14
                        // text or number columns followed by the groups blob at index 14.
                        var id = r.GetGuid(0);
                        var uuid = r.GetInt32(1);
                        var plateNumber = r.GetString(2);
                        var plateFormat = r.GetString(3);
                        var lastName = r.GetString(4);
                        var firstName = r.GetString(5);
                        var thirdName = r.GetString(6);
                        var tempCompName = r.GetString(7);
                        var jobName = r.GetString(8);
                        var tempPhone = r.GetString(9);
                        var additionalInfo = r.GetString(10);
                        var carVin = r.GetString(11);
                        var carModel = r.GetString(12);
                        var carColor = r.GetString(13);

                        // Non-empty company, job, phone and VIN values are appended to the
                        // additional info, each after ", ". For example, "note" with phone "123"
                        // becomes "note, 123". Rows written by AddCarInternal or EditCarInternal
                        // hold empty strings there, so nothing is appended for them.
                        additionalInfo = additionalInfo + NameFomart(tempCompName) + NameFomart(jobName) + NameFomart(tempPhone) + NameFomart(carVin);

                        // A NULL blob gives a null array, and the MemoryStream constructor then
                        // throws. That fails the whole page read, which logs the error and returns
                        // false.
                        var mem = new MemoryStream(r.GetValue(14) as byte[]);
                        var groups = (List<Guid>)bf.Deserialize(mem);

                        // Stored ids are turned into group objects by filtering the supplied list.
                        // Ids with no matching group are dropped, and the result follows the
                        // list's order, not the blob's.
                        var groupsTrusted = carGroupsList.Where(carGroup => groups.Contains(carGroup.Id)).ToList();

                        var carRecord = new CarRecord
                        {
                            Id = id,
                            LicensePlateNumber = plateNumber,
                            CarModel = carModel,
                            CarColor = carColor,
                            CarOwnerFirstName = firstName,
                            CarOwnerSecondName = lastName,
                            CarOwnerThirdName = thirdName,
                            AdditionalInfo = additionalInfo,
                            Groups = groupsTrusted
                        };
                        cars.Add(carRecord);
                    }
                }
            }
        }
        catch (Exception e)
        {
            PlateRecognitionCommon.Logger.LogException(e, string.Empty);
            records = null;
            return false;
        }

        records = cars;
        return true;
    }

    /// <summary>
    /// Returns an empty string for null or empty input and ", value" otherwise. This means missing
    /// fields add no stray separator.
    /// </summary>
    private String NameFomart(String value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        return ", " + value;
    }

    /// <summary>
    /// BinaryFormatter asks this binder to resolve each type named in the stream. A type that
    /// cannot be resolved (GetType with throwOnError false returns null) or is not on the list
    /// throws a SerializationException. That aborts the current page read.
    /// </summary>
    private sealed class GuidListBinder : SerializationBinder
    {
        private static readonly Type[] AllowedTypes = { typeof(List<Guid>), typeof(Guid[]), typeof(Guid) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type == null || !AllowedTypes.Contains(type))
                throw new SerializationException("Unexpected type in groups field: " + typeName);
            return type;
        }
    }
    #endregion

    #region Groups

    /// <summary>
    /// Positional insert in the order set by CreateGroupsTable. The Boolean flags go into INTEGER
    /// columns, and the name uses the same 64-character parameter size as the car fields.
    /// </summary>
    private void AddGroupInternal(CarGroup record, FbCommand command)
    {
        command.CommandText =
            $"INSERT INTO {GROUPSTABLE} VALUES (@Id, @Name, @Color,@Alarm,@Barrier);";

        var param = new FbParameter("@Id", FbDbType.Guid) { Value = record.Id };
        command.Parameters.Add(param);

        param = new FbParameter("@Name", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.Name };
        command.Parameters.Add(param);

        param = new FbParameter("@Color", FbDbType.Integer) { Value = record.Color };
        command.Parameters.Add(param);

        param = new FbParameter("@Alarm", FbDbType.Boolean) { Value = record.Intercept };
        command.Parameters.Add(param);

        param = new FbParameter("@Barrier", FbDbType.Boolean) { Value = record.OpenBarrier };
        command.Parameters.Add(param);

        command.ExecuteNonQuery();

        command.Parameters.Clear();
    }

    private void EditGroupInternal(CarGroup record, FbCommand command)
    {
        command.CommandText = $"UPDATE {GROUPSTABLE} SET name=@Name, color=@Color, isalarm=@Alarm, isbarrier=@Barrier WHERE id=@Id";

        var param = new FbParameter("@Id", FbDbType.Guid) { Value = record.Id };
        command.Parameters.Add(param);

        param = new FbParameter("@Name", FbDbType.VarChar, PLATEFLDSIZE) { Value = record.Name };
        command.Parameters.Add(param);

        param = new FbParameter("@Color", FbDbType.Integer) { Value = record.Color };
        command.Parameters.Add(param);

        param = new FbParameter("@Alarm", FbDbType.Boolean) { Value = record.Intercept };
        command.Parameters.Add(param);

        param = new FbParameter("@Barrier", FbDbType.Boolean) { Value = record.OpenBarrier };
        command.Parameters.Add(param);

        command.ExecuteNonQuery();

        command.Parameters.Clear();
    }

    /// <summary>
    /// The whole list is inserted in one transaction and is all-or-nothing. Init depends on this
    /// for the three default groups, and a duplicate id fails the entire batch.
    /// </summary>
    private bool AddGroups(List<CarGroup> listGroups)
    {
        try
        {
            using (var conn = this.OpenConnection())
            using (var trans = conn.BeginTransaction())
            using (var qe = new FbCommand(String.Empty, conn, trans))
            {
                foreach (var item in listGroups)
                {
                    AddGroupInternal(item, qe);
                }
                trans.Commit();
            }
        }
        catch (Exception e)
        {
            PlateRecognitionCommon.Logger.LogException(e, string.Empty);
            return false;
        }
        return true;
    }

    private bool EditGroups(List<CarGroup> listGroups)
    {
        try
        {
            using (var conn = this.OpenConnection())
            using (var trans = conn.BeginTransaction())
            using (var qe = new FbCommand(String.Empty, conn, trans))
            {
                foreach (var item in listGroups)
                {
                    EditGroupInternal(item, qe);
                }
                trans.Commit();
            }
        }
        catch (Exception e)
        {
            PlateRecognitionCommon.Logger.LogException(e, string.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only group rows are deleted. Link rows and ids inside cars' blobs are not touched, and an id
    /// with no matching row is skipped without error.
    /// </summary>
    private bool DeleteGroups(List<Guid> listGroupsId)
    {
        try
        {
            using (var conn = this.OpenConnection())
            using (var trans = conn.BeginTransaction())
            using (var qe = new FbCommand(String.Empty, conn, trans))
            {
                foreach (var item in listGroupsId)
                {
                    qe.CommandText = $"DELETE FROM {GROUPSTABLE} WHERE id=@Id";
                    qe.Parameters.Clear();

                    var param = new FbParameter("@Id", FbDbType.Guid) { Value = item };
                    qe.Parameters.Add(param);
                    qe.ExecuteNonQuery();
                }
                trans.Commit();
            }
        }
        catch (Exception e)
        {
            PlateRecognitionCommon.Logger.LogException(e, string.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Reads every group using the column order from CreateGroupsTable. On failure it logs the
    /// error, sets `groups` to null and returns false, and LoadCatalog then falls back to an empty
    /// list.
    /// </summary>
    private bool GetGroups(out List<CarGroup> groups)
    {
        var groupsData = new List<CarGroup>();
        try
        {
            using (var conn = this.OpenConnection())
            using (var qe = new FbCommand($"SELECT * FROM {GROUPSTABLE}", conn))
            using (var r = qe.ExecuteReader())
            {
                while (r.Read())
                {
                    var item = new CarGroup(r.GetGuid(0), r.GetString(1), r.GetInt32(2), r.GetBoolean(3), r.GetBoolean(4));
                    groupsData.Add(item);
                }
            }
        }
        catch (Exception e)
        {
            PlateRecognitionCommon.Logger.LogException(e, string.Empty);
            groups = null;
            return false;
        }

        groups = groupsData;
        return true;
    }
    #endregion
}
