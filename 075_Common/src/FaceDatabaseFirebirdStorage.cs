/*
 * Implements the face-database session on top of a Firebird store described by a settings object.
 * The constructor creates the database once and calls Shutdown on the supplied handler if that
 * creation reports failure. Each public async method runs one synchronous private helper on a
 * LongRunning task and awaits it. Each helper opens a new FaceDatabase2 from the stored settings,
 * makes a single call and disposes it, so no connection is shared between calls. Write helpers
 * turn a false result into a FaceException named after the operation, which reaches the caller at
 * its await.
 */
#region

using System;
using System.Threading.Tasks;

using FaceRecognition;
using FaceRecognition.Common;

#endregion

internal class FaceDatabaseFirebirdStorage : IFaceDatabaseSession
{
    /// <summary>
    /// The only state the methods share; every helper builds its own FaceDatabase2 from these
    /// settings.
    /// </summary>
    private readonly FirebirdConnectionSettings _databaseSettings;

    private readonly object _syncRoot = new object();

    /// <summary>
    /// Database creation runs synchronously on the constructing thread. When it returns false,
    /// databaseTool.Shutdown is called, but no exception is thrown, so construction still
    /// completes.
    /// </summary>
    public FaceDatabaseFirebirdStorage(FirebirdConnectionSettings databaseSettings, IFaceCommandHandler databaseTool)
    {
        _databaseSettings = databaseSettings;

        lock (_syncRoot)
        {
            LogManager.LogDebug("FaceDatabaseFirebirdStorage Начинаем инициализацию базы данных для модуля лиц");
            if (!FaceDatabase2.CreateFaceDatabase(_databaseSettings))
            {
                databaseTool.Shutdown();
            }

            LogManager.LogDebug("FaceDatabaseFirebirdStorage Инициализацию базы данных для модуля лиц завершена");
        }
    }

    /// <summary>
    /// LongRunning asks the default scheduler for a dedicated thread, which keeps blocking database
    /// work off pool threads. Any exception thrown inside the helper is rethrown at this await.
    /// </summary>
    public async Task<FaceDatabase> OpenAsync()
    {
        return
            await
                Task.Factory.StartNew(
                    () =>
                    {
                        return GetDatabaseSnapshotInternal();
                    },
                    TaskCreationOptions.LongRunning);
    }

    public async Task<FacePatterns> GetPatternsAsync(Guid patternsId)
    {
        return
            await
                Task<FacePatterns>.Factory.StartNew(() => GetFacePatternsInternal(patternsId), TaskCreationOptions.LongRunning);
    }

    public async Task AddPatternsAsync(FaceRecord record, FacePatterns patterns)
    {
        await
            Task.Factory.StartNew(() => AddRecordInternal(record, patterns), TaskCreationOptions.LongRunning);
    }

    public async Task UpdatePatternsAsync(FaceRecord record, FacePatterns patterns)
    {
        await
            Task.Factory.StartNew(() => UpdateRecordInternal(record, patterns), TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// A single record is not deleted here. It is passed to the update-without-patterns path, and a
    /// failure raises FaceException with that helper's name rather than a remove name.
    /// </summary>
    public async Task RemoveRecordAsync(FaceRecord record)
    {
        await
            Task.Factory.StartNew(
                () => UpdateRecordWithoutPatternsAndIdexesInternal(record),
                TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Several records do go through a real delete, by Id.
    /// </summary>
    public async Task RemoveRecordsAsync(System.Collections.Generic.List<FaceRecord> records)
    {
        await
            Task.Factory.StartNew(() => RemoveRecordsInternal(records), TaskCreationOptions.LongRunning);
    }

    public async Task AddGroupsAsync(System.Collections.Generic.List<FaceGroup> groups)
    {
        await Task.Factory.StartNew(() => AddGroupsInternal(groups), TaskCreationOptions.LongRunning);
    }

    public async Task RemoveGroupsAsync(System.Collections.Generic.List<FaceGroup> groups)
    {
        await Task.Factory.StartNew(() => RemoveGroupsInternal(groups), TaskCreationOptions.LongRunning);
    }

    public async Task UpdateGroupsAsync(System.Collections.Generic.List<FaceGroup> groups)
    {
        await Task.Factory.StartNew(() => UpdateGroupsInternal(groups), TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// The read helpers return whatever FaceDatabase2 gives back without checking for failure. The
    /// using block disposes the connection after the return value has been computed.
    /// </summary>
    private FaceDatabase GetDatabaseSnapshotInternal()
    {
        using (var database = new FaceDatabase2(_databaseSettings))
        {
            return database.GetDatabaseSnapshot();
        }
    }

    private FacePatterns GetFacePatternsInternal(Guid patternsId)
    {
        using (var database = new FaceDatabase2(_databaseSettings))
        {
            return database.GetFacePatterns(patternsId);
        }
    }

    /// <summary>
    /// The write helpers share one pattern: open, call, throw FaceException if the call returned
    /// false, then dispose. The dispose still runs when the exception is thrown.
    /// </summary>
    private void UpdateGroupsInternal(System.Collections.Generic.List<FaceGroup> groups)
    {
        using (var database = new FaceDatabase2(_databaseSettings))
        {
            if (!database.UpdateGroups(groups))
            {
                throw new FaceException("UpdateGroups");
            }
        }
    }

    /// <summary>
    /// Only Ids are sent for deletion. For example, a list of three groups becomes a list of three
    /// Ids, and an empty list is passed through as an empty Id list.
    /// </summary>
    private void RemoveGroupsInternal(System.Collections.Generic.List<FaceGroup> groups)
    {
        using (var database = new FaceDatabase2(_databaseSettings))
        {
            if (!database.DeleteGroups(groups.ConvertAll(group => group.Id)))
            {
                throw new FaceException("RemoveGroups");
            }
        }
    }

    private void AddGroupsInternal(System.Collections.Generic.List<FaceGroup> groups)
    {
        using (var database = new FaceDatabase2(_databaseSettings))
        {
            if (!database.AddGroups(groups))
            {
                throw new FaceException("AddGroups");
            }
        }
    }

    /// <summary>
    /// The record and its patterns are handed over together in one AddPerson call, so both are
    /// added or the whole operation reports failure.
    /// </summary>
    private void AddRecordInternal(FaceRecord record, FacePatterns patterns)
    {
        using (var database = new FaceDatabase2(_databaseSettings))
        {
            if (!database.AddPerson(record, patterns))
            {
                throw new FaceException("AddRecord");
            }
        }
    }

    private void UpdateRecordInternal(FaceRecord record, FacePatterns patterns)
    {
        using (var database = new FaceDatabase2(_databaseSettings))
        {
            if (!database.UpdatePerson(record, patterns))
            {
                throw new FaceException("UpdateRecord");
            }
        }
    }

    private void UpdateRecordWithoutPatternsAndIdexesInternal(FaceRecord record)
    {
        using (var database = new FaceDatabase2(_databaseSettings))
        {
            if (!database.UpdatePersonNoPatternsAsync(record))
            {
                throw new FaceException("UpdateRecordWithoutPatternsAndIdexes");
            }
        }
    }

    /// <summary>
    /// Mirrors the group removal above: records are reduced to their Ids before DeletePersons is
    /// called.
    /// </summary>
    private void RemoveRecordsInternal(System.Collections.Generic.List<FaceRecord> records)
    {
        using (var database = new FaceDatabase2(_databaseSettings))
        {
            if (!database.DeletePersons(records.ConvertAll(record => record.Id)))
            {
                throw new FaceException("RemoveRecords");
            }
        }
    }
}
