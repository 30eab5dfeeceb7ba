using System;
using System.Collections.Concurrent;
using Gardalor;
using ExternalSystemDataSync.SyncStatus;

internal class SyncStatusStore : IService, ISynchronizationStatusProvider, ISyncStatusWriter
{
    /// <summary>
    /// Keyed by synchronization id; entries are never removed, so GetSynchronizationStatus returns
    /// null only for ids never touched by any of the three writers.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, SynchronizationStatusWithShortDescription>
        m_syncStatuses =
            new ConcurrentDictionary<Guid, SynchronizationStatusWithShortDescription>();

    /// <inheritdoc />
    public void SetSynchronizationStatus(Guid syncId, SynchronizationStatus syncStatus)
    {
        // A new id starts as Unknown with the current time; the given status is applied only when
        // the id already exists, so the first call for an id does not record its status.
        m_syncStatuses.AddOrUpdate(syncId,
            CreateValueWithDefaults,
            CreateUpdater(syncStatus));
    }

    public void ClearSynchronizationStatus(Guid syncId)
    {
        // Despite the name, this does not clear anything: it bumps the success count of an
        // existing entry, or creates a default entry without counting.
        m_syncStatuses.AddOrUpdate(syncId, CreateValueWithDefaults,
            (guid, description) =>
            {
                description.IncrementSuccessCount();
                return description;
            });
    }

    public void RemoveSynchronizationStatus(Guid syncId)
    {
        // Despite the name, this does not remove the entry: it bumps the failed count of an
        // existing entry, or creates a default entry without counting.
        m_syncStatuses.AddOrUpdate(syncId, CreateValueWithDefaults,
            (guid, description) =>
            {
                description.IncrementFailedCount();
                return description;
            });
    }

    public SynchronizationStatusWithShortDescription GetSynchronizationStatus(Guid syncId)
    {
        if (!m_syncStatuses.TryGetValue(syncId, out var value))
            return null;
        return value;
    }

    private static SynchronizationStatusWithShortDescription CreateValueWithDefaults(Guid syncId)
    {
        return new SynchronizationStatusWithShortDescription
        {
            Id = syncId, Status = SynchronizationStatus.Unknown, UpdateStatusTimeUtc = DateTime.UtcNow
        };
    }


    private static Func<Guid,
            SynchronizationStatusWithShortDescription,
            SynchronizationStatusWithShortDescription> CreateUpdater(
        SynchronizationStatus syncStatus)
    {
        SynchronizationStatusWithShortDescription Updater
            (Guid guid, SynchronizationStatusWithShortDescription description)
        {
            // Setting Unknown replaces the entry with a fresh object, dropping the success and
            // failed counts; the fresh object has no Id set.
            if (syncStatus == SynchronizationStatus.Unknown)
            {
                description = new SynchronizationStatusWithShortDescription();
            }

            description.Status = syncStatus;
            description.UpdateStatusTimeUtc = DateTime.UtcNow;
            return description;
        }

        return Updater;
    }
}
