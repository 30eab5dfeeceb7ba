/*
 * Wraps MotionObjectRepository with database setup, saving on a background task and partition
 * cleanup. The constructor runs DatabaseInitializer once and keeps the outcome in IsInitialized.
 * When the repository reports that no partition fits an event's time, saving creates partitions
 * and tries once more. Cleanup lists the table names, reads the date held in each partition name
 * and drops those older than the given cutoff.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.RealTimeFrameProviding;

// This class provides the instance of MoDataBase and forwards calls to it.
public class PostgreSqlMotionStorage
{
    private bool _isInitialized = false;
    public bool IsInitialized { get { return _isInitialized; } private set { _isInitialized = value; } }

    private readonly ArchiveDatabaseConfig _serviceControl;
    private readonly MotionObjectRepository _query;
    private readonly object _lockObject;
    /// <summary>
    /// Optional source of the search start time; without it, or when it returns null, searches
    /// begin at DateTime.MinValue.
    /// </summary>
    private readonly ArchiveSource _processCheck;

    public PostgreSqlMotionStorage(ArchiveDatabaseConfig sc, ArchiveSource p = null)
    {
        _serviceControl = sc;

        _lockObject = new object();
        _processCheck = p;
        _query = new MotionObjectRepository(new PostgresConnector(_serviceControl));
        IsInitialized = Initial();
    }

    /// <summary>
    /// Setup uses its own PostgresConnector, not the repository's. It returns false without logging
    /// completion when DatabaseInitializer fails.
    /// </summary>
    private bool Initial()
    {
        lock (_lockObject)
        {
            PluginContext.LogManager?.LogDebug($"MoDbPostgreSqlStorage: initializing MoDd database...");
            DatabaseInitializer dataBaseInitialization = new DatabaseInitializer(new PostgresConnector(_serviceControl));
            if (!dataBaseInitialization.Initialize())
                return false;

            PluginContext.LogManager?.LogDebug($"MoDbPostgreSqlStorage: MoDb database initialization complete");

            return true;
        }
    }

    public int GetInteractiveSearchResult(List<Guid> cameraIds, InteractiveSearchParams sp, out List<FramePartLink> linksResult)
    {
        DateTime ts = DateTime.MinValue;
        if (_processCheck != null)
        {
            DateTime? timeStart = _processCheck.GetTimeStart();
            if (timeStart != null)
                ts = timeStart.Value;
        }
        linksResult = _query.GetInteractiveSearchResult(cameraIds, sp, ts);
        return linksResult.Count;
    }

    /// <summary>
    /// LongRunning hints to the scheduler to use a dedicated thread, so the blocking database calls
    /// do not hold a pool thread.
    /// </summary>
    public async Task AddMotionObjectAsync(Guid chId, MotionObjectEvent moEv)
    {
        await Task.Factory.StartNew(() =>
        {
            AddMotionObject(chId, moEv);
        }, TaskCreationOptions.LongRunning);
    }

    public async Task CleanupOldPartitionsAsync(DateTime ldd)
    {
        await Task.Factory.StartNew(() =>
        {
            AddPartitions(ldd);
        }, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Only one retry is made after creating partitions, and its result is not checked.
    /// </summary>
    private void AddMotionObject(Guid chId, MotionObjectEvent moEv)
    {
        bool needNewPart;
        if (!_query.SaveMotionObject(chId, moEv, out needNewPart))
        {
            if (needNewPart)
            {
                _query.CreatePartitionTables(moEv.EventTime);
                _query.SaveMotionObject(chId, moEv, out needNewPart);
            }
        }
    }

    private void AddPartitions(DateTime ldd)
    {
        List<string> partitionnames = _query.GetTableNames();
        List<string> partitionsToDelete = GetNamesPartitionsToDelete(partitionnames, ldd);
        _query.RemovePartitions(partitionsToDelete);
    }

    /// <summary>
    /// Expects names shaped prefix_yyyy_MM_dd__HH_mm_ss. Splitting on '_' gives eight parts, with
    /// an empty one at index 4 from the double underscore. Indices 1 to 3 and 5 to 7 form the date,
    /// and names with fewer parts, such as the parent tables, are skipped.
    /// </summary>
    private List<string> GetNamesPartitionsToDelete(List<string> partitionNames, DateTime ld)
    {
        List<string> deleteNames = new List<string>();
        foreach (string tableName in partitionNames)
        {
            string[] splstrArr = tableName.Split('_');
            if (splstrArr.Length < 8)
                continue;

            // A non-numeric segment or an impossible date throws here. This class does not catch
            // it, so the whole cleanup stops and the returned task faults.
            DateTime tableDate = new DateTime(Convert.ToInt32(splstrArr[1]), Convert.ToInt32(splstrArr[2]), Convert.ToInt32(splstrArr[3]), Convert.ToInt32(splstrArr[5]), Convert.ToInt32(splstrArr[6]), Convert.ToInt32(splstrArr[7]));
            // Only partitions strictly older than the cutoff are deleted; one named exactly at ld
            // is kept.
            if (tableDate < ld)
                deleteNames.Add(tableName);
        }

        return deleteNames;
    }
}
