/*
 * Keeps an in-memory, thread-safe map from sync id to a mutable status record.
 * SetSynchronizationStatus writes a status and timestamp, while ClearSynchronizationStatus and
 * RemoveSynchronizationStatus raise the record's success and failed counts; all three create a
 * default Unknown record when the id is new. GetSynchronizationStatus hands out the stored record
 * itself, so callers see later changes made through that same reference.
 */
using System;
using System.Collections.Concurrent;
using Gardalor;
using ExternalSystemDataSync.SyncStatus;

internal class SyncStatusStore : IService, ISynchronizationStatusProvider, ISyncStatusWriter
{
    /// <summary>
    /// The update delegates change the stored objects in place rather than replacing them, except
    /// when a status of Unknown is set.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, SynchronizationStatusWithShortDescription>
        m_syncStatuses =
            new ConcurrentDictionary<Guid, SynchronizationStatusWithShortDescription>();

    /// <inheritdoc />
    public void SetSynchronizationStatus(Guid syncId, SynchronizationStatus syncStatus)
    {
        // A new id is created with the given status and the current time; an existing id has the
        // given status applied.
        m_syncStatuses.AddOrUpdate(syncId,
            id => CreateUpdater(syncStatus)(id, CreateValueWithDefaults(id)),
            CreateUpdater(syncStatus));
    }

    public void ClearSynchronizationStatus(Guid syncId)
    {
        // A new id gets only the default Unknown record, with no count incremented; an existing
        // record keeps its status and time.
        m_syncStatuses.AddOrUpdate(syncId, CreateValueWithDefaults,
            (guid, description) =>
            {
                description.IncrementSuccessCount();
                return description;
            });
    }

    public void RemoveSynchronizationStatus(Guid syncId)
    {
        // Same pattern as the success path: the failed count rises only for an id that already has
        // a record.
        m_syncStatuses.AddOrUpdate(syncId, CreateValueWithDefaults,
            (guid, description) =>
            {
                description.IncrementFailedCount();
                return description;
            });
    }

    public SynchronizationStatusWithShortDescription GetSynchronizationStatus(Guid syncId)
    {
        // Unknown ids yield null rather than a default record.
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
            // failed counts; the fresh object keeps the same Id.
            if (syncStatus == SynchronizationStatus.Unknown)
            {
                description = new SynchronizationStatusWithShortDescription { Id = guid };
            }

            description.Status = syncStatus;
            description.UpdateStatusTimeUtc = DateTime.UtcNow;
            return description;
        }

        return Updater;
    }
}
