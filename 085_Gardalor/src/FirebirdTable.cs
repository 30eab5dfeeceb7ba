/*
 * Maps an archive table description (column names, types, index flags and current values held by
 * the ArchiveDbData base) onto Firebird SQL and runs the statements through a FbCommand supplied
 * by the caller. Schema calls query the system tables, create the table with its indexes, or add
 * columns the catalog lacks. InsertRow must prepare a command once, and WriteRow then fills that
 * command's parameters by position for each row. Select, update and delete build SQL text from
 * RawQueryOptions, and AppendWhereClause adds numbered parameters @0, @1, ... in the same pass.
 * ReadRecord copies one fetched row per call back into the column values, and DateTime travels as
 * the BIGINT from ToBinary in both directions.
 */
using Gardalor.Archiving;
using Common;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Services;
using System;
using System.Collections.Generic;

using System.Data.Common;
using System.IO;

using System.Linq;
using System.Text;

/// <summary>
/// Firebird access for one named archive table, using the column list and values kept by
/// ArchiveDbData; every method works on a command the caller owns, so connection and transaction
/// handling stay outside this class.
/// </summary>
public class FirebirdTable : ArchiveDbData
{
    /// <summary>
    /// The connection id and table name go to the base class, and the video channel id is kept in
    /// _channelId.
    /// </summary>
    public FirebirdTable(Guid connId, Guid channelId, string _tblName)
        : base(connId, _tblName)
    {
        _channelId = channelId;
    }

    /// <summary>
    /// Получить полное имя файла БД.
    /// </summary>
    /// <param name="_archPath">Путь к папке с файлами БД.</param>
    /// <param name="_channelId">Id видеоканала.</param>
    /// <returns>Путь к файлу БД.</returns>
    public static string GetDatabaseFilePath(string _archPath, Guid _channelId, string _ext)
    {
        // The file name is "D" followed by the channel id as 32 upper-case hex digits without
        // dashes, placed in a "db" subfolder, so archive path "arch" and extension "fdb" give
        // arch/db/D<32 hex>.fdb.
        return CombineFilePath(Path.Combine(_archPath, @"db"), @"D" + _channelId.ToString("N").ToUpperInvariant(), _ext);
    }

    /// <summary>
    /// Получить полное имя файла БД.
    /// </summary>
    /// <param name="_archPath">Путь к папке Db.</param>
    /// <param name="_dbFName">Имя файла БД.</param>
    /// <returns>Путь к файлу БД.</returns>
    public static string CombineFilePath(string _archPath, string _dbFName, string _ext)
    {
        // The extension is joined with a dot and must be given without one, otherwise the name
        // ends up with two dots.
        return Path.Combine(_archPath, _dbFName + @"." + _ext);
    }

    /// <summary>
    /// Получить строку, представляющую тип таблицы Firebird по типу столбца таблицы Archiving.
    /// </summary>
    /// <param name="_type">Тип столбца таблицы Archiving.</param>
    /// <returns>Строка, представляющая тип таблицы Firebird.</returns>
    private string GetFbTypeString(ArchiveDbDataType _type)
    {
        // Bool is stored as INTEGER and DateTime as BIGINT (holding DateTime.ToBinary), while
        // String and ByteArray become nullable BLOBs. SubString becomes VARCHAR(64) with a case-
        // and accent-insensitive collation, matching the 64-character cut in PrepareValueForDb.
        // Any other type throws ArgumentException.
        switch (_type)
        {
            case ArchiveDbDataType.Bool: return @"INTEGER DEFAULT 0 NOT NULL";
            case ArchiveDbDataType.Int: return @"INTEGER DEFAULT 0 NOT NULL";
            case ArchiveDbDataType.Int64: return @"BIGINT DEFAULT 0 NOT NULL";
            case ArchiveDbDataType.Double: return @"DOUBLE PRECISION DEFAULT 0 NOT NULL";
            case ArchiveDbDataType.DateTime: return @"BIGINT DEFAULT 0 NOT NULL";
            case ArchiveDbDataType.String: return @"BLOB SUB_TYPE TEXT";
            case ArchiveDbDataType.Guid: return @"CHAR(16) CHARACTER SET OCTETS NOT NULL";
            case ArchiveDbDataType.ByteArray: return @"BLOB";
            case ArchiveDbDataType.SubString: return @"VARCHAR(64) CHARACTER SET UTF8 COLLATE UNICODE_CI_AI";
            default: throw new ArgumentException();
        }
    }

    /// <summary>
    /// Преобразовать входное значение в формат для таблицы Firebird.
    /// </summary>
    /// <param name="_type">Тип столбца таблицы БД.</param>
    /// <param name="_val">Values.</param>
    /// <returns>Преобразованное значение.</returns>
    public static object ConvertValueForDb(ArchiveDbDataType _type, object _val)
    {
        // Only DateTime is changed, into its ToBinary long so it fits the BIGINT column; a null or
        // non-DateTime value there throws on the cast. Every other type, including unlisted ones,
        // passes through as given.
        switch (_type)
        {
            case ArchiveDbDataType.Bool: return _val;
            case ArchiveDbDataType.Int: return _val;
            case ArchiveDbDataType.Int64: return _val;
            case ArchiveDbDataType.Double: return _val;
            case ArchiveDbDataType.DateTime: return ((DateTime)_val).ToBinary();
            case ArchiveDbDataType.String: return _val;
            case ArchiveDbDataType.Guid: return _val;
            case ArchiveDbDataType.ByteArray: return _val;
            default: return _val;
        }
    }

    /// <summary>
    /// Получить тип столбца таблицы БД, совместимый с таблицой типов Firebird.
    /// </summary> 
    /// <param name="_type">Тип столбца таблицы БД.</param>
    /// <returns>Значение, совместимое с таблицой типов Firebird.</returns> 
    private FbDbType GetFbDbType(ArchiveDbDataType _type)
    {
        // Gives the provider parameter type InsertRow declares for each column; DateTime maps to
        // BigInt because values arrive already converted to their ToBinary long, and an unknown
        // type throws ArgumentOutOfRangeException.
        switch (_type)
        {
            case ArchiveDbDataType.Bool: return FbDbType.Boolean;
            case ArchiveDbDataType.Int: return FbDbType.Integer;
            case ArchiveDbDataType.Int64: return FbDbType.BigInt;
            case ArchiveDbDataType.Double: return FbDbType.Double;
            case ArchiveDbDataType.DateTime: return FbDbType.BigInt;
            case ArchiveDbDataType.String: return FbDbType.Text;
            case ArchiveDbDataType.Guid: return FbDbType.Guid;
            case ArchiveDbDataType.ByteArray: return FbDbType.Binary;
            case ArchiveDbDataType.SubString: return FbDbType.VarChar;
            default: throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Firebird keeps unquoted identifiers upper-cased in rdb$relations, so the table name is
    /// upper-cased before the lookup, and any returned row means the table exists.
    /// </summary>
    public bool TableExists(FbCommand _queryCmd)
    {
        _queryCmd.CommandText = @"select * from rdb$relations where rdb$relation_name = @relationName;";
        FbParameter _nameParam = _queryCmd.Parameters.AddWithValue(@"@relationName", GetTableName().ToUpperInvariant());
        try
        {
            using (FbDataReader _queryReader = _queryCmd.ExecuteReader())
            {
                bool _res = _queryReader.Read();
                return _res;
            }
        }
        finally
        {
            // Removing only this parameter in finally leaves the command reusable with whatever
            // parameters it already held, even when the query throws.
            _queryCmd.Parameters.Remove(_nameParam);
        }
    }

    /// <summary>
    /// Same lookup as TableExists but against RDB$PROCEDURES, with the given name upper-cased.
    /// </summary>
    public bool ProcedureExists(FbCommand _queryCmd, string name)
    {
        _queryCmd.CommandText = @"select * from RDB$PROCEDURES where RDB$PROCEDURE_NAME = @procedureName;";
        FbParameter _nameParam = _queryCmd.Parameters.AddWithValue(@"@procedureName", name.ToUpperInvariant());
        try
        {
            using (FbDataReader _queryReader = _queryCmd.ExecuteReader())
            {
                bool _res = _queryReader.Read();
                return _res;
            }
        }
        finally
        {
            _queryCmd.Parameters.Remove(_nameParam);
        }
    }

    /// <summary>
    /// Throws when no columns are defined. It then runs one CREATE TABLE and a separate statement
    /// for each index, and returns true or throws; there is no false result.
    /// </summary>
    public bool CreateTable(FbCommand _queryCmd)
    {
        if (_cols.Count < 1)
            throw new Exception();

        StringBuilder _queryText = new StringBuilder();

        _queryText.AppendFormat(@"CREATE TABLE {0}", GetTableName());
        _queryText.Append(@" (");
        // Columns are written in the order of keys 0..Count-1, and InsertRow's VALUES list without
        // column names relies on this same order.
        for (int i = 0; i < _cols.Count; i++)
        {
            if (i != 0)
                _queryText.AppendFormat(@", ");
            _queryText.AppendFormat(@"{0} {1}", _cols[i].name, GetFbTypeString(_cols[i].type));
        }
        _queryText.Append(@" )");
        _queryText.Append(@" ;");

        _queryCmd.CommandText = _queryText.ToString();
        _queryText.Clear();
        _queryCmd.ExecuteNonQuery();

        //Create Indexes
        for (int i = 0; i < _cols.Count; i++)
        {
            if (_cols[i].indexed)
            {
                // Each indexed column gets an expression index named "ia" plus the last 29 of the
                // 32 hex digits of a new GUID, 31 characters in all, so repeated calls never reuse
                // a name.
                _queryText.AppendFormat(@"CREATE INDEX {2} ON {0} COMPUTED BY ({1});", GetTableName(), _cols[i].name, @"ia" + Guid.NewGuid().ToString(@"N").ToLowerInvariant().Substring(3));
                _queryCmd.CommandText = _queryText.ToString();
                _queryText.Clear();
                _queryCmd.ExecuteNonQuery();

                // TIMESTMP also gets a descending index named the same way with prefix "id",
                // except in MOTIONOBJECTS and FACES, which get the composite index below instead.
                if (_cols[i].name.ToUpperInvariant() == @"TIMESTMP"
                    && GetTableName().ToUpperInvariant() != @"MOTIONOBJECTS"
                    && GetTableName().ToUpperInvariant() != @"FACES")
                {
                    _queryText.AppendFormat(@"CREATE DESCENDING INDEX {2} ON {0} COMPUTED BY ({1});", GetTableName(), _cols[i].name, @"id" + Guid.NewGuid().ToString(@"N").ToLowerInvariant().Substring(3));
                    _queryCmd.CommandText = _queryText.ToString();
                    _queryText.Clear();
                    _queryCmd.ExecuteNonQuery();
                }
            }
        }

        // create for MOTIONOBJECTS and FACES index ia_tim_id_
        _queryText.Clear();
        // These two tables must have TIMESTMP and ID columns, because a composite index on
        // (TIMESTMP, ID) is created for them, named "ia_tim_id_" plus the first three characters
        // of the table name as written, for example "ia_tim_id_MOT".
        if (GetTableName().ToUpperInvariant() == @"MOTIONOBJECTS"
            || GetTableName().ToUpperInvariant() == @"FACES")
        {
            _queryText.AppendFormat(@"CREATE INDEX {1} ON {0} (TIMESTMP, ID);", GetTableName(), "ia_tim_id_" + GetTableName().Substring(0, 3));
            _queryCmd.CommandText = _queryText.ToString();
            _queryText.Clear();
            _queryCmd.ExecuteNonQuery();

            // MOTIONOBJECTS alone gets a further plain index on ID, named "ia_id_" plus the same
            // three-character prefix.
            if (GetTableName().ToUpperInvariant() == @"MOTIONOBJECTS")
            {
                _queryText.AppendFormat(@"CREATE INDEX {1} ON {0} (ID);", GetTableName(), "ia_id_" + GetTableName().Substring(0, 3));
                _queryCmd.CommandText = _queryText.ToString();
                _queryText.Clear();
                _queryCmd.ExecuteNonQuery();
            }
        }

        return true;
    }

    /// <summary>
    /// Brings an existing table up to the current column list by adding only the columns the
    /// catalog lacks; nothing runs when none are missing.
    /// </summary>
    public void AddMissingColumns(FbCommand _queryCmd)
    {
        var _columns = GetNewColumns(_queryCmd);

        if (_columns.Count > 0)
            AlterTableAddColumns(_queryCmd, _columns);
    }

    /// <summary>
    /// RDB$FIELD_POSITION values stored for the table are compared with the keys of the column
    /// list. Keys without a matching position are returned in ascending key order.
    /// </summary>
    private List<ArchiveEventRecord> GetNewColumns(FbCommand _queryCmd)
    {

        _queryCmd.CommandText = @"SELECT RDB$FIELD_POSITION FROM RDB$RELATION_FIELDS rf WHERE rf.RDB$RELATION_NAME = @relationName";
        List<int> existingPositions = new List<int>();

        FbParameter _nameParam = _queryCmd.Parameters.AddWithValue(@"@relationName", GetTableName().ToUpperInvariant());
        try
        {
            using (var _queryReader = _queryCmd.ExecuteReader())
            {
                while (_queryReader.Read())
                {
                    int n = _queryReader.GetInt32(0);
                    existingPositions.Add(n);
                }
            }
        }
        finally
        {
            _queryCmd.Parameters.Remove(_nameParam);
        }
        // No stored positions means the table has no recorded fields, so an empty list is returned
        // and no ALTER TABLE is attempted.
        if (existingPositions.Count == 0)
            return new List<ArchiveEventRecord>();

        var newColumns = _cols.Where(columnPosPair => !existingPositions.Contains(columnPosPair.Key)).OrderBy(columnPosPair => columnPosPair.Key).Select(columnPosPair => columnPosPair.Value);
        return newColumns.ToList();
    }

    /// <summary>
    /// All missing columns go into a single ALTER TABLE statement with one comma-separated ADD
    /// clause per column, using the same type strings as CreateTable.
    /// </summary>
    private void AlterTableAddColumns(FbCommand _queryCmd, List<ArchiveEventRecord> newColumns)
    {
        StringBuilder _queryText = new StringBuilder();
        // ALTER TABLE tablename ADD column1 type, ADD column2 type ...
        _queryText.Append(string.Format(@"ALTER TABLE {0} ", GetTableName().ToUpperInvariant()));
        for (int i = 0; i < newColumns.Count; i++)
        {
            var o = newColumns[i];
            if (i > 0)
                _queryText.Append(", ");
   
            string fieldType = GetFbTypeString(o.type);
            _queryText.Append(string.Format("ADD {0} {1}", o.name, fieldType));
        }

        _queryCmd.CommandText = _queryText.ToString();
        _queryCmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Создать оператор insert.
    /// </summary>
    /// <param name="_queryCmd">Команда запроса.</param>
    /// <returns>Подготовлен ли запрос.</returns>
    public bool InsertRow(FbCommand _queryCmd)
    {
        if (_cols.Count < 1)
            throw new Exception();

        StringBuilder _queryText = new StringBuilder();

        _queryText.AppendFormat(@"INSERT INTO {0} VALUES (", GetTableName());
        for (int i = 0; i < _cols.Count; i++)
        {
            if (i != 0)
                _queryText.AppendFormat(@", ");
            _queryText.AppendFormat(@"@{0}", _cols[i].name);

            // SubString parameters are declared with size 64, the same length as the VARCHAR(64)
            // column.
            if (_cols[i].type == ArchiveDbDataType.SubString)
                _queryCmd.Parameters.Add(@"@" + _cols[i].name, GetFbDbType(_cols[i].type), 64);
            else
                _queryCmd.Parameters.Add(@"@" + _cols[i].name, GetFbDbType(_cols[i].type));
        }

        _queryText.AppendFormat(@");");

        _queryCmd.CommandText = _queryText.ToString();
        _queryCmd.Prepare();

        return true;
    }

    /// <summary>
    /// Вставить строку в таблицу БД.
    /// </summary>
    /// <param name="_queryCmd">Запрос к БД.</param>
    /// <returns>Удалось ли вставить новую строку.</returns>
    public bool WriteRow(FbCommand _queryCmd)
    {
        for (int i = 0; i < GetColumnsCount(); i++)
        {
            object _val = PrepareValueForDb(GetColumnValue(i));
            _queryCmd.Parameters[i].Value = _val;
        }

        // ExecuteNonQuery returns the affected row count, and any value of zero or more gives
        // true; failures come out as exceptions instead of false.
        return (_queryCmd.ExecuteNonQuery() >= 0);
    }

    /// <summary>
    /// Получить данные из архива.
    /// </summary>
    /// <param name="_queryCmd">Запрос к БД.</param>
    /// <param name="_rsq">правила для запроса</param>
    /// <returns>Запрос к БД.</returns>
    public FbDataReader SelectRaw(FbCommand _queryCmd, RawQueryOptions _rsq)
    {
        int param_i = 0;
        StringBuilder _queryText = new StringBuilder();
        _queryText.AppendFormat(@"SELECT {1} {2} * FROM {0}", GetTableName(), (_rsq.Limit.HasValue ? @" FIRST " + _rsq.Limit.Value : ""), (_rsq.Offset.HasValue ? " SKIP " + _rsq.Offset.Value : ""));

        //Resolve with params
        AppendWhereClause(_queryText, ref param_i, _queryCmd, _rsq);

        //ORDER
        AppendOrderBy(_queryText, _rsq);

        _queryText.Append(@" ; ");

        _queryCmd.CommandText = _queryText.ToString();
        LoggerFactory.GetLogger("DbQueries").LogInfo(_queryCmd.CommandText);
        FbDataReader _queryReader = _queryCmd.ExecuteReader();
        return _queryReader;
    }

    /// <summary>
    /// Works like SelectRaw but lists only the columns not marked skipInSelect, joined with commas
    /// in key order.
    /// </summary>
    public FbDataReader SelectColumns(FbCommand _queryCmd, RawQueryOptions _rsq)
    {
        int param_i = 0;
        string columns = "";

        bool isFirstColumn = true;
        foreach(int colId in _cols.Keys)
        {
            var col = _cols[colId];
            if (!col.skipInSelect)
            {
                if (isFirstColumn)
                    isFirstColumn = false;
                else
                    columns += ", ";

                columns += col.name;
            }
        }

        StringBuilder _queryText = new StringBuilder();
        _queryText.AppendFormat(@"SELECT {1} {2} {3} FROM {0}", GetTableName(), (_rsq.Limit.HasValue ? @" FIRST " + _rsq.Limit.Value : ""), (_rsq.Offset.HasValue ? " SKIP " + _rsq.Offset.Value : ""), columns);

        //Resolve with params
        AppendWhereClause(_queryText, ref param_i, _queryCmd, _rsq);

        //ORDER
        AppendOrderBy(_queryText, _rsq);

        _queryText.Append(@" ; ");

        _queryCmd.CommandText = _queryText.ToString();
        LoggerFactory.GetLogger("DbQueries").LogInfo(_queryCmd.CommandText);
        FbDataReader _queryReader = _queryCmd.ExecuteReader();
        return _queryReader;
    }

    /// <summary>
    /// Reads at most one row and returns false once the reader is exhausted. Field i of the reader
    /// is matched to column key i, and skipped fields get the type's default instead of a read
    /// value.
    /// </summary>
    public bool ReadRecord(FbDataReader _queryReader)
    {
        if (_queryReader.Read())
        {
            for (int i = 0; i < _cols.Count; i++)
            {
                bool skipField = ShouldSkipField(_queryReader, i);
                switch (_cols[i].type)
                {
                    // Bool, Int, String, ByteArray and SubString map a database NULL to a default.
                    // Int64, Double, DateTime and Guid read directly, which fits their NOT NULL
                    // column definitions.
                    case ArchiveDbDataType.Bool: if (skipField) _cols[i].value = false; else _cols[i].value = ((_queryReader.IsDBNull(i)) ? false : _queryReader.GetBoolean(i)); break;
                    case ArchiveDbDataType.Int: if (skipField) _cols[i].value = 0; else _cols[i].value = ((_queryReader.IsDBNull(i)) ? 0 : _queryReader.GetInt32(i)); break;
                    case ArchiveDbDataType.Int64: if (skipField) _cols[i].value = 0L; else _cols[i].value = _queryReader.GetInt64(i); break;
                    case ArchiveDbDataType.Double: if (skipField) _cols[i].value = 0; else _cols[i].value = _queryReader.GetDouble(i); break;
                    case ArchiveDbDataType.DateTime: if (skipField) _cols[i].value = DateTime.MinValue; else _cols[i].value = DateTime.FromBinary(_queryReader.GetInt64(i)); break;
                    case ArchiveDbDataType.String: if (skipField) _cols[i].value = null; else _cols[i].value = (_queryReader.IsDBNull(i)) ? null : _queryReader.GetString(i); break;
                    case ArchiveDbDataType.Guid: if (skipField) _cols[i].value = Guid.Empty; else _cols[i].value = _queryReader.GetGuid(i); break;
                    case ArchiveDbDataType.ByteArray: if (skipField) _cols[i].value = null; else _cols[i].value = (_queryReader.IsDBNull(i)) ? null : _queryReader.GetValue(i); break;
                    // SubString values are stored back as a char[] rather than a string, the same
                    // form PrepareValueForDb accepts on the way in.
                    case ArchiveDbDataType.SubString: if (skipField) _cols[i].value = null; else if (_queryReader.IsDBNull(i)) _cols[i].value = null; else { string s = _queryReader.GetString(i); if (s != null) { _cols[i].value = s.ToCharArray(); } } break;
                    default: throw new Exception(@"Неверное поле в таблице БД: " + GetTableName());
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// A field is skipped when the reader has fewer fields than the index, or when it is named
    /// filepos or fileid in any table other than fragments and links. For example, filepos in table
    /// "events" is skipped, while in "fragments" it is read.
    /// </summary>
    private bool ShouldSkipField(FbDataReader _queryReader, int i)
    {
        if (i >= _queryReader.FieldCount)
            return true;

        List<string> bigFieldcolumnNames = new List<string> { "filepos", "fileid" };
        List<string> tablesHaveBigFieldColumns = new List<string> { "fragments", "links" };

        bool columnNameIsInSkipList = bigFieldcolumnNames.Contains(_queryReader.GetName(i).ToLowerInvariant());
        bool tableNameIsInSkipList = tablesHaveBigFieldColumns.Contains(GetTableName().ToLowerInvariant());

        bool skipField = columnNameIsInSkipList && !tableNameIsInSkipList;
        return skipField;
    }

    public int UpdateRows(FbCommand _queryCmd, RawQueryOptions _rsq)
    {
        //check for update values
        if (_rsq.UpdateMap.Count < 1)
            throw new ArgumentException();

        int param_i = 0;
        StringBuilder _queryText = new StringBuilder();
        _queryText.AppendFormat(@"UPDATE {0}", GetTableName());

        //set left part var = value
        _queryText.Append(" SET ( ");
        for (int i = 0; i < _rsq.UpdateMap.Count; i++)
        {
            if (i != 0)
                _queryText.Append(" , ");
            _queryText.AppendFormat(@" {0} ", GetColumnName(_rsq.UpdateMap.Keys.ElementAt(i)));
        }
        _queryText.Append(" ) = ");

        //set right part
        _queryText.Append(" ( ");
        for (int i = 0; i < _rsq.UpdateMap.Count; i++)
        {
            if (i != 0)
                _queryText.Append(" , ");
            _queryText.AppendFormat(@" @{0} ", param_i);

            int colIndex = _rsq.UpdateMap.Keys.ElementAt(i);
            // Update values are numbered from @0 and param_i is passed on by ref, so the WHERE
            // parameters follow on; two updated columns plus one InRange condition use @0..@3.
            _queryCmd.Parameters.AddWithValue(@"@" + param_i, ConvertValueForDb(_cols[colIndex].type, _rsq.UpdateMap[colIndex]));
            param_i++;
        }
        _queryText.Append(" ) ");

        //use WHERE part of RawQueryOptions
        AppendWhereClause(_queryText, ref param_i, _queryCmd, _rsq);
        _queryText.Append(" ; ");

        _queryCmd.CommandText = _queryText.ToString();

        int _affect = _queryCmd.ExecuteNonQuery();
        return _affect;
    }

    /// <summary>
    /// Without any comparisons in the options no WHERE is appended, and the statement then deletes
    /// every row of the table; the affected row count is returned.
    /// </summary>
    public int DeleteRows(FbCommand _queryCmd, RawQueryOptions _rsq)
    {
        int param_i = 0;
        StringBuilder _queryText = new StringBuilder();
        _queryText.AppendFormat(@"DELETE FROM {0}", GetTableName());

        //use WHERE part of RawQueryOptions
        AppendWhereClause(_queryText, ref param_i, _queryCmd, _rsq);

        _queryText.Append(" ; ");

        _queryCmd.CommandText = _queryText.ToString();
        int _affect = _queryCmd.ExecuteNonQuery();

        return _affect;
    }

    /// <summary>
    /// Each comparison group becomes one parenthesised block of OR-joined items, and the groups are
    /// joined with AND. The numbered parameters are added in the same pass, and param_i ends one
    /// past the last number used.
    /// </summary>
    private void AppendWhereClause(StringBuilder _queryText, ref int param_i, FbCommand _queryCmd, RawQueryOptions _rsq)
    {
        List<List<RawQueryOptionsItem>> allComparisonSorted = SortComparisons(_rsq);
        for (int compInd = 0; compInd < allComparisonSorted.Count; compInd++)
        {
            _queryText.Append(compInd == 0 ? @" WHERE " : " AND ");
            _queryText.Append(" ( ");

            var compList = allComparisonSorted[compInd];
            for (int i = 0; i < compList.Count; i++)
            {
                if (i != 0)
                    _queryText.Append(@"OR");
                _queryText.Append(" ( ");

                RawQueryOptionsItem _item = compList[i];
                if (_item == null)
                    throw new Exception();
                // For ByteArray, String and SubString columns a null Data with Equal or NotEqual
                // becomes IS NULL or IS NOT NULL. A parameter is still added below, so numbering
                // always advances by one per item.
                if (_cols[_item.ColIndex].type == ArchiveDbDataType.ByteArray && _item.Data == null)
                {
                    if (_item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.Equal)
                        _queryText.AppendFormat(@" {0} {1} ", GetColumnName(_item.ColIndex), @" IS NULL ");
                    else if (_item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.NotEqual)
                        _queryText.AppendFormat(@" {0} {1} ", GetColumnName(_item.ColIndex), @" IS NOT NULL ");
                }
                else
                {
                    if ((_cols[_item.ColIndex].type == ArchiveDbDataType.String || _cols[_item.ColIndex].type == ArchiveDbDataType.SubString)
                        && _item.Data == null)
                    {
                        if (_item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.Equal)
                            _queryText.AppendFormat(@" {0} {1} ", GetColumnName(_item.ColIndex), @" IS NULL ");
                        else if (_item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.NotEqual)
                            _queryText.AppendFormat(@" {0} {1} ", GetColumnName(_item.ColIndex), @" IS NOT NULL ");
                    }
                    else if (_item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.InRange || _item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.Between)
                        _queryText.AppendFormat(@" ( {0} >= @{1} AND {0} <= @{2} ) ", GetColumnName(_item.ColIndex), param_i, (param_i + 1));
                    else if (_item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.LessOrUnknown)
                        _queryText.AppendFormat(@" ( @{1} < {0} OR {0} IS NULL ) ", GetColumnName(_item.ColIndex), param_i);
                    else
                        _queryText.AppendFormat(@" {0} {1} @{2} ", GetColumnName(_item.ColIndex), _item.DbDataComparisonTypesString, param_i);
                }

                if (_item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.InRange || _item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.Between)
                {
                    // Data must be a Tuple<object, object> holding the lower and upper bound, and
                    // a null Data raises the ArgumentException; both bounds are converted with the
                    // column's type, so DateTime bounds become ToBinary longs.
                    var tupleData = (Tuple<object, object>)(object)_item.Data;
                    if (tupleData == null)
                        throw new ArgumentException("For InRange comparasion data must be tuple!");

                    _queryCmd.Parameters.AddWithValue(@"@" + param_i, ConvertValueForDb(_cols[_item.ColIndex].type, tupleData.Item1));
                    param_i++;
                    _queryCmd.Parameters.AddWithValue(@"@" + param_i, ConvertValueForDb(_cols[_item.ColIndex].type, tupleData.Item2));
                    param_i++;
                }
                else if (_item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.UnevaluatedIsEqual || _item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.UnevaluatedIsNotEqual
                    || _item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.UnevaluatedIsMatching)
                {
                    _queryCmd.Parameters.AddWithValue(@"@" + param_i, _item.Data);
                    param_i++;
                }
                else
                {
                    _queryCmd.Parameters.AddWithValue(@"@" + param_i, ConvertValueForDb(_cols[_item.ColIndex].type, _item.Data));
                    param_i++;
                }

                _queryText.Append(" ) ");
            }
            _queryText.Append(" ) ");
        }
    }

    /// <summary>
    /// A char[] or string that is empty becomes NULL. A char[] is cut to 64 characters for the
    /// VARCHAR(64) column, and a string to 250000 characters, so a 70-character array is stored as
    /// its first 64. DateTime becomes its ToBinary long.
    /// </summary>
    private static object PrepareValueForDb(object _val)
    {
        char[] _ch = _val as char[];
        if (_ch != null)
        {
            if (_ch.Length == 0)
                return null;
            else if (_ch.Length > 64)
                return new string(_ch, 0, 64);
            else
                return new string(_ch);
        }

        string _str = _val as string;
        if (_str != null)
        {
            if (_str.Length == 0)
                return null;
            else if (_str.Length > 250000)
                return _str.Substring(0, 250000);
            else
                return _str;
        }

        if (_val is DateTime)
            return ((DateTime)_val).ToBinary();

        return _val;
    }

    /// <summary>
    /// Comparison groups containing a TokenPlaceHolder or FaceVectorPlaceHolder item are moved
    /// after all other groups. Relative order is kept within each part, so the WHERE text and
    /// parameter numbers follow this sorted order.
    /// </summary>
    private static List<List<RawQueryOptionsItem>> SortComparisons(RawQueryOptions _rsq)
    {
        var normalComparison = new List<List<RawQueryOptionsItem>>();
        var placeHolderComparison = new List<List<RawQueryOptionsItem>>();

        for (int compIndex = 0; compIndex < _rsq.ComparisonsCount; compIndex++)
        {
            var compList = _rsq.GetComparison(compIndex);

            if (compList.Any(item => item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.TokenPlaceHolder || item.DbDataComparisonTypes == ArchiveDbDataComparisonTypes.FaceVectorPlaceHolder))
                placeHolderComparison.Add(compList);
            else
                normalComparison.Add(compList);
        }

        var sortedComparasions = new List<List<RawQueryOptionsItem>>();
        sortedComparasions.AddRange(normalComparison);
        sortedComparasions.AddRange(placeHolderComparison);

        return sortedComparasions;
    }

    /// <summary>
    /// Each OrderByMap entry maps a column index to true for ASC or false for DESC. Entries are
    /// written in the map's enumeration order, and an empty map adds no ORDER BY.
    /// </summary>
    private void AppendOrderBy(StringBuilder _queryText, RawQueryOptions _rsq)
    {
        bool firstPass = true;
        foreach (var order in _rsq.OrderByMap)
        {
            if (firstPass)
            {
                _queryText.Append(" ORDER BY ");
                firstPass = false;
            }
            else
                _queryText.Append(" , ");
            _queryText.AppendFormat(" {0} {1} ", GetColumnName(order.Key), (order.Value ? "ASC" : "DESC"));
        }
    }

}
