/*
 * Declares contracts for writing and reading a per-object synchronization status, and for an
 * asynchronous, disposable data session that counts, pages, fetches, adds, updates and deletes
 * items on a local side and a remote side.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ExternalSystemDataSync.SyncStatus;

internal interface ISyncStatusWriter : Gardalor.IService
{
    void UpdateSyncStatus(Guid objectId, SynchronizationStatus status);
    void Remove(Guid objectId);
    void Cancel(Guid objectId);
}

internal interface ISyncStatusReader : Gardalor.IService
{
    SynchronizationStatusWithShortDescription GetSyncStatus(Guid objectId);
}

internal interface IDataSession : IDisposable
{
    Task<int> CountLocalItems();
    /// <summary>
    /// Paging takes an offset and a count and yields summaries; full items are fetched by string
    /// id, while deletes take a Guid.
    /// </summary>
    Task<IEnumerable<LocalItemSummary>> GetLocalItemPage(int offset, int count);
    Task<LocalItem> GetLocalItem(string id);
    Task AddLocalItem(LocalItem item);
    Task UpdateLocalItem(LocalItem item);
    Task DeleteLocalItem(Guid id);
    Task<int> CountRemoteItems();
    Task<IEnumerable<RemoteItemSummary>> GetRemoteItemPage(int offset, int count);
    Task<RemoteItem> GetRemoteItem(string id);
    /// <summary>
    /// Looks up by key rather than by id.
    /// </summary>
    Task<RemoteItem> FindRemoteItem(string key);
    Task AddRemoteItem(RemoteItem item);
    Task UpdateRemoteItem(RemoteItem item);
    Task DeleteRemoteItem(Guid id);
}

internal interface IDataSessionFactory
{
    Task<IDataSession> CreateSession();
}
