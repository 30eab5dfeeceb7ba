/// <summary>
/// Declares asynchronous storage for two record kinds, pages and entries, each with a count, an
/// offset-and-count summary listing, lookup by key, and save or delete calls, plus a service that
/// returns a synchronization status with a short description for a Guid. The store is disposable,
/// so its owner releases it after use.
/// </summary>
internal interface IDataStore : System.IDisposable {
  System.Threading.Tasks.Task<int> CountPagesAsync();
  System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<PageSummary>>
     ListPageSummariesAsync(int offset, int count);
  System.Threading.Tasks.Task<PageRecord>
     FindPageRecordAsync(System.String key);

  System.Threading.Tasks.Task SavePageRecordAsync(PageRecord record);
  System.Threading.Tasks.Task UpdatePageRecordAsync(PageRecord record);

  System.Threading.Tasks.Task DeletePageRecordAsync(System.Guid id);

  System.Threading.Tasks.Task<int> CountEntriesAsync();
  System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<EntrySummary>>
     ListEntrySummariesAsync(int offset, int count);
  System.Threading.Tasks.Task<StoredEntry>
     FindStoredEntryAsync(System.String key);
  System.Threading.Tasks.Task<StoredEntry>
     LoadStoredEntryAsync(System.String code);
  System.Threading.Tasks.Task SaveStoredEntryAsync(StoredEntry entry);
  /// <summary>
  /// Entries can be removed either by passing the entry itself or by its Guid through
  /// DeleteStoredEntryByIdAsync, while pages offer only the Guid form.
  /// </summary>
  System.Threading.Tasks.Task RemoveStoredEntryAsync(StoredEntry entry);
  System.Threading.Tasks.Task DeleteStoredEntryByIdAsync(System.Guid id);
}

internal interface ISyncStatusService : Gardalor.IService {
  ExternalSystemDataSync.SyncStatus.SynchronizationStatusWithShortDescription
     GetSyncStatus(System.Guid id);
}
