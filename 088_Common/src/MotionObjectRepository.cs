/*
 * Stores motion objects and their embeddings in time-partitioned PostgreSQL tables, and runs the
 * search and upkeep queries that go with them. Each public method opens its own connection and
 * command and passes the command to a private helper. Any exception is logged and swallowed, so
 * callers learn of a failure only through return values. When an insert finds no partition,
 * SaveMotionObject reports it through needNewPart, and the caller then calls CreatePartitionTables
 * and retries. GetTableNames and RemovePartitions let a caller list the tables and drop the ones
 * it picks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.RealTimeFrameProviding;
using Npgsql;

internal class MotionObjectRepository
{
    /// <summary>
    /// Hours added to the current UTC time to get the upper bound of each new partition.
    /// </summary>
    private const int tablesInterval = 24; // in hours
    /// <summary>
    /// PostgreSQL SQLSTATE for check_violation, which an insert into a partitioned table raises
    /// when no partition covers the row's key.
    /// </summary>
    private const string violationRestrictionString = "23514";
    private readonly PostgresConnector _con;
    public MotionObjectRepository(PostgresConnector c)
    {
        _con = c;
    }

    /// <summary>
    /// Caps the links from FindFrameParts at sp.objectsNum, except for inter-camera searches, which
    /// return every link found.
    /// </summary>
    public List<FramePartLink> GetInteractiveSearchResult(List<Guid> cameraIds, InteractiveSearchParams sp, DateTime startTS)
    {
        List<FramePartLink> linksResult = new List<FramePartLink>();
        try
        {
            MotionObjectQuery.FindFrameParts(_con, cameraIds, sp, startTS, out linksResult);
        }
        catch (Exception x)
        {
            // Search errors are logged, not rethrown, and whatever linksResult then holds still
            // goes through the trimming below.
            ErrorLogger.LogException(x, "");
        }
        if (linksResult.Count > sp.objectsNum)
        {
            if (sp.IndexatorParams == null || !sp.IndexatorParams.IsInterCameraSearch)
            {
                // Forward searches keep the first objectsNum links and backward searches keep the
                // last: with 15 links and objectsNum 10, forward removes indices 10 to 14 and
                // backward removes indices 0 to 4.
                linksResult.RemoveRange(sp.forward ? sp.objectsNum : 0, linksResult.Count - sp.objectsNum);
            }
        }
        return linksResult;
    }

    /// <summary>
    /// Returns true once the inserts finish and false on any failure. needNewPart is set only for a
    /// check violation, so other errors never lead to partition creation.
    /// </summary>
    public bool SaveMotionObject(Guid chId, MotionObjectEvent moEv, out bool needNewPart)
    {
        needNewPart = false;
        try
        {
            using (var conn = _con.OpenConnection())
            {
                using (NpgsqlCommand cmd = new NpgsqlCommand(string.Empty, conn))
                {
                    InsertMotionObject(chId, moEv, cmd);
                }
            }
            return true;
        }
        catch (PostgresException px)
        {
            // The error is logged before the SQLSTATE check, so every PostgresException is
            // recorded, including the ones that trigger a retry.
            PluginContext.LogManager?.LogException(px, "");

            // violation of restriction (id doesn't found any partition)
            if (px.SqlState == violationRestrictionString)
                needNewPart = true;
            return false;
        }
        catch (Exception x)
        {
            PluginContext.LogManager?.LogException(x, "");
            return false;
        }
    }

    public void CreatePartitionTables(DateTime dateTime)
    {
        try
        {
            using (var conn = _con.OpenConnection())
            {
                using (NpgsqlCommand cmd = new NpgsqlCommand(string.Empty, conn))
                {
                    CreateNewTablesForObject(cmd, dateTime);
                }
            }
        }
        catch (Exception x)
        {
            PluginContext.LogManager?.LogException(x, "");
        }
    }

    public List<string> GetTableNames()
    {
        try
        {
            using (NpgsqlConnection conn = _con.OpenConnection())
            {
                using (NpgsqlCommand cmd = new NpgsqlCommand(string.Empty, conn))
                {
                    return GetPartitionFromDB(cmd);
                }
            }
        }
        catch (Exception x)
        {
            PluginContext.LogManager?.LogException(x, "");
            return new List<string>();
        }
    }

    public void RemovePartitions(List<string> partitionsToDelete)
    {
        try
        {
            using (NpgsqlConnection conn = _con.OpenConnection())
            {
                using (NpgsqlCommand cmd = new NpgsqlCommand(string.Empty, conn))
                {
                    RemoveTables(cmd, partitionsToDelete);
                }
            }
        }
        catch (Exception x)
        {
            PluginContext.LogManager?.LogException(x, "");
        }
    }

    /// <summary>
    /// Inserts the object row and, if an embedding is present, a second row into moembeddings, both
    /// on the same command. The timestamp is the DateTime.ToBinary value, the same encoding the
    /// partition bounds are built from.
    /// </summary>
    private void InsertMotionObject(Guid chId, MotionObjectEvent moEv, NpgsqlCommand cmd)
    {
        NpgsqlParameter tsParam = new NpgsqlParameter("@Ts", DbType.Int64);
        tsParam.Value = moEv.EventTime.ToBinary();
        cmd.Parameters.Add(tsParam);
        
        NpgsqlParameter idParam = new NpgsqlParameter("@Id", DbType.Guid);
        idParam.Value = moEv.Id;
        cmd.Parameters.Add(idParam);

        NpgsqlParameter srcidParam = new NpgsqlParameter("@SrcId", DbType.Guid);
        srcidParam.Value = chId;
        cmd.Parameters.Add(srcidParam);

        NpgsqlParameter alarmParam = new NpgsqlParameter("@Alarm", DbType.Int32);
        // Alarm is always stored as 0 by this insert.
        alarmParam.Value = 0;
        cmd.Parameters.Add(alarmParam);

        NpgsqlParameter lParam = new NpgsqlParameter("@L", DbType.Double);
        lParam.Value = moEv.L;
        cmd.Parameters.Add(lParam);

        NpgsqlParameter tParam = new NpgsqlParameter("@T", DbType.Double);
        tParam.Value = moEv.T;
        cmd.Parameters.Add(tParam);

        NpgsqlParameter rParam = new NpgsqlParameter("@R", DbType.Double);
        rParam.Value = moEv.R;
        cmd.Parameters.Add(rParam);

        NpgsqlParameter bParam = new NpgsqlParameter("@B", DbType.Double);
        bParam.Value = moEv.B;
        cmd.Parameters.Add(bParam);

        NpgsqlParameter dataParam = new NpgsqlParameter("@Data", DbType.Binary);
        dataParam.Value = moEv.Data;
        cmd.Parameters.Add(dataParam);

        NpgsqlParameter objTypeParam = new NpgsqlParameter("@Objtype", DbType.Int32);
        objTypeParam.Value = moEv.ObjType;
        cmd.Parameters.Add(objTypeParam);

        NpgsqlParameter objSubtypeParam = new NpgsqlParameter("@Objsubtype", DbType.Int32);
        objSubtypeParam.Value = moEv.ObjSubType;
        cmd.Parameters.Add(objSubtypeParam);

        NpgsqlParameter trackidParam = new NpgsqlParameter("@TrackId", DbType.Guid);
        trackidParam.Value = moEv.Trackid;
        cmd.Parameters.Add(trackidParam);

        cmd.CommandText = "insert into motionobjects (timestmp, alarm, id, srcid, l, t, r, b, data, objtype, objsubtype, trackid) values (@Ts, @Alarm, @Id, @SrcId, @L, @T, @R, @B, @Data, @Objtype, @Objsubtype, @TrackId);";
        cmd.ExecuteNonQuery();
        // Clearing the parameters lets the command be reused for the embedding insert, which adds
        // @Ts and @Id again.
        cmd.Parameters.Clear();

        if (moEv.Embedding != null && moEv.Embedding.Length > 0)
        {
            // The embedding is split into halves for feat1 and feat2, and integer division drops a
            // trailing element. With 5 values, f1 gets elements 0 and 1, f2 gets elements 2 and 3,
            // and element 4 is not stored.
            int len = moEv.Embedding.Length / 2;
            float[] f1 = new float[len];
            for (int i = 0; i < f1.Length; i++)
                f1[i] = moEv.Embedding[i];

            float[] f2 = new float[len];
            for (int i = 0; i < f2.Length; i++)
                f2[i] = moEv.Embedding[len + i];

            tsParam = new NpgsqlParameter("@Ts", DbType.Int64);
            tsParam.Value = moEv.EventTime.ToBinary();
            cmd.Parameters.Add(tsParam);

            cmd.Parameters.AddWithValue("@Feat1", f1);
            cmd.Parameters.AddWithValue("@Feat2", f2);

            idParam = new NpgsqlParameter("@Id", DbType.Guid);
            idParam.Value = moEv.Id;
            cmd.Parameters.Add(idParam);

            cmd.CommandText = "insert into moembeddings (timestmp, moid, feat1, feat2) values (@Ts, @Id, @Feat1, @Feat2);";
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
        }
	}
    /// <summary>
    /// Creates one partition in both motionobjects and moembeddings, covering ToBinary values from
    /// ts up to the current UTC time plus tablesInterval hours, so the triggering event's own
    /// timestamp is the lower bound.
    /// </summary>
    private void CreateNewTablesForObject(NpgsqlCommand cmd, DateTime ts)
    {
        long lts = ts.ToBinary();
        DateTime for7DaysFromNow = DateTime.UtcNow + TimeSpan.FromHours(tablesInterval);
        long lfor7DaysFromNow = for7DaysFromNow.ToBinary();
        // The name suffix is the upper bound in yyyy_MM_dd__HH_mm_ss form, the layout
        // PostgreSqlMotionStorage parses back to find old partitions. If a table with that name
        // already exists, the statement throws and CreatePartitionTables logs it.
        cmd.CommandText = String.Format("create table motionobjects_{0} partition of motionobjects for values from ({1}) to ({2});", for7DaysFromNow.ToString("yyyy_MM_dd__HH_mm_ss"), lts, lfor7DaysFromNow);
        cmd.ExecuteNonQuery();

        cmd.CommandText = String.Format("create table moembeddings_{0} partition of moembeddings for values from ({1}) to ({2});", for7DaysFromNow.ToString("yyyy_MM_dd__HH_mm_ss"), lts, lfor7DaysFromNow);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Lists every table outside the system schemas, the parent tables included, so callers must
    /// filter the names themselves.
    /// </summary>
    private List<string> GetPartitionFromDB(NpgsqlCommand cmd)
    {
        cmd.CommandText = $"SELECT table_name FROM information_schema.tables WHERE table_schema NOT IN ('information_schema','pg_catalog');";
        List<string> keys = new List<string>();
        // выполняем запрос и получаем ответ
        using (NpgsqlDataReader reader = cmd.ExecuteReader())
        {
            while (reader.Read())
            {
                string tableName = reader.GetString(0);
                keys.Add(tableName);
            }
        }
        return keys;
    }

    /// <summary>
    /// Each name is put in double quotes with any embedded quotes doubled. The first drop that
    /// fails ends the loop and leaves the later tables in place.
    /// </summary>
    private void RemoveTables(NpgsqlCommand cmd, List<string> tablesToDelete)
    {
        foreach (string table in tablesToDelete)
        {
            cmd.CommandText = $"drop table \"{table.Replace("\"", "\"\"")}\";";
            cmd.ExecuteNonQuery();
        }
    }
}
