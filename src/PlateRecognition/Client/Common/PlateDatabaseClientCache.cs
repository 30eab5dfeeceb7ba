/*
 * Holds an in-memory copy of one plate database's groups and records and mirrors local edits onto
 * it after each remote call succeeds. InitializeAsync runs once: it sets the remote provider,
 * fills the cache with retries and then starts a loop that reloads everything every ten minutes.
 * One SemaphoreSlim guards the lists. A version counter lets a periodic reload find out that a
 * local edit happened while it was fetching, so stale server data does not overwrite that edit.
 * Observers learn of loading state through IsCacheLoadingChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PlateRecognition.Common;

namespace PlateRecognition.Client.Common
{
    internal class PlateDatabaseClientCache
    {
        private const int CacheUpdatePeriodMs = 600 * 1000;   //10*60*1000 - 10 minutes

        /// <summary>
        /// With these values the initial fill keeps trying for about 100 × 10 s, roughly 17 minutes
        /// plus the time of the calls, before giving up.
        /// </summary>
        private const int InitializeRetryCount = 100;
        private const int InitializeRetryTimeoutMs = 10 * 1000;

        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Has a count of one, so it acts as an async mutex over the two collections, the version
        /// and the initialized flag.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        private List<CarGroup> _cachedGroups;
        /// <summary>
        /// Keyed by record Id, so adding a record whose Id is already cached replaces that entry.
        /// </summary>
        private Dictionary<Guid, CarRecord> _cachedRecords;

        private ICarDatabaseRemoteProvider _databaseRemoteProvider;

        private bool _isInitialized;
        private bool _isCacheLoading;
        private bool _cacheLoadingCompleted;
        /// <summary>
        /// Each local add, update or remove raises this by one. UpdateCacheAsync compares it before
        /// and after fetching.
        /// </summary>
        private int _cacheVersion;

        private Task _autoUpdatingTask;

        public PlateDatabaseClientCache(PlateDatabaseDescription plateDatabaseDescription)
        {
            PlateDatabaseDescription = plateDatabaseDescription;
            _semaphore = new SemaphoreSlim(1);
            _cachedGroups = new List<CarGroup>();
            _cachedRecords = new Dictionary<Guid, CarRecord>();
            _cancellationTokenSource = new CancellationTokenSource();
            _isInitialized = false;
        }

        public event EventHandler<CacheLoadingChangedEventArgs> IsCacheLoadingChanged;

        public PlateDatabaseDescription PlateDatabaseDescription { get; }

        /// <summary>
        /// The setter raises IsCacheLoadingChanged on every assignment, even when the value is
        /// unchanged. The event carries both flags.
        /// </summary>
        public bool IsCacheLoading
        {
            get
            {
                return _isCacheLoading;
            }
            set
            {
                _isCacheLoading = value;
                var args = new CacheLoadingChangedEventArgs(_isCacheLoading, CacheLoadingCompleted);
                IsCacheLoadingChanged?.Invoke(this, args);
            }
        }

        public bool CacheLoadingCompleted
        {
            get
            {
                return _cacheLoadingCompleted;
            }
            set
            {
                _cacheLoadingCompleted = value;
                var args = new CacheLoadingChangedEventArgs(IsCacheLoading, _cacheLoadingCompleted);
                IsCacheLoadingChanged?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Returns a copy taken under the semaphore, so callers can enumerate it while the cache
        /// changes.
        /// </summary>
        public async Task<List<CarGroup>> GetGroupsAsync()
        {
            await _semaphore.WaitAsync();
            var result = _cachedGroups.ToList();
            _semaphore.Release();
            return result;
        }

        public async Task<List<CarRecord>> GetRecordsAsync()
        {
            await _semaphore.WaitAsync();
            var result = new List<CarRecord>(_cachedRecords.Values);
            _semaphore.Release();
            return result;
        }

        /// <summary>
        /// Builds a new dictionary keyed by plate number with whitespace removed. When two records
        /// share that key, only the first one enumerated is kept.
        /// </summary>
        public async Task<Dictionary<string, CarRecord>> GetRecordsDictAsync()
        {
            await _semaphore.WaitAsync();
            var result = new Dictionary<string, CarRecord>();
            foreach (var record in _cachedRecords.Values)
            {
                var licensePlateNumber = record.GetLicensePlateNumberWithOutWhitespace();
                if (!result.ContainsKey(licensePlateNumber))
                {
                    result.Add(licensePlateNumber, record);
                }
            }

            _semaphore.Release();
            return result;
        }



        /// <summary>
        /// Needs the remote provider, so it only works after InitializeAsync has set it.
        /// </summary>
        public async Task UpdateCacheAsync()
        {
            PlateRecognitionCommon.Logger.LogInfo("Updating cache");
            // Both server calls finish before the semaphore is taken, so readers are not blocked
            // by network latency. The lists are then swapped in as a whole, unless a local edit
            // was made while fetching.
            var version = _cacheVersion;
            var groups = await _databaseRemoteProvider.GetGroupsAsync();
            var records = await _databaseRemoteProvider.GetRecordsAsync();
            var recordsById = records.ToDictionary(x => x.Id);
            await _semaphore.WaitAsync();
            // Example: the version is 3 when fetching starts, AddRecordAsync runs meanwhile and
            // moves it to 4, so the fetched lists are thrown away and the next periodic reload
            // tries again.
            if (version == _cacheVersion)
            {
                _cachedGroups = groups;
                _cachedRecords = recordsById;
            }
            _semaphore.Release();
            PlateRecognitionCommon.Logger.LogInfo("Cache updated");
        }

        /// <summary>
        /// The server is called first. If that call throws, the cache and the version stay
        /// unchanged.
        /// </summary>
        public async Task UpdateRecordAsync(CarRecord carRecord)
        {
            await _databaseRemoteProvider.UpdateRecordAsync(carRecord);
            await _semaphore.WaitAsync();
            _cachedRecords[carRecord.Id] = carRecord;
            _cacheVersion++;
            _semaphore.Release();
        }

        public async Task AddRecordAsync(CarRecord carRecord)
        {
            await _databaseRemoteProvider.AddRecordAsync(carRecord);
            await _semaphore.WaitAsync();
            _cachedRecords[carRecord.Id] = carRecord;
            _cacheVersion++;
            _semaphore.Release();
        }

        /// <summary>
        /// Removing an Id that is not cached does nothing locally, but the version still goes up.
        /// </summary>
        public async Task RemoveRecordAsync(CarRecord carRecord)
        {
            await _databaseRemoteProvider.RemoveRecordAsync(carRecord);
            await _semaphore.WaitAsync();
            _cachedRecords.Remove(carRecord.Id);
            _cacheVersion++;
            _semaphore.Release();
        }

        public async Task UpdateGroupAsync(CarGroup carGroup)
        {
            await _databaseRemoteProvider.UpdateGroupAsync(carGroup);
            await _semaphore.WaitAsync();
            _cacheVersion++;
            // Any cached group with the same Id is dropped and the new one is appended, so an
            // updated group moves to the end of the list.
            _cachedGroups.RemoveAll(CarGroup => CarGroup.Id == carGroup.Id);
            _cachedGroups.Add(carGroup);
            _semaphore.Release();
        }

        public async Task AddGroupAsync(CarGroup carGroup)
        {
            await _databaseRemoteProvider.AddGroupAsync(carGroup);
            await _semaphore.WaitAsync();
            _cacheVersion++;
            _cachedGroups.RemoveAll(CarGroup => CarGroup.Id == carGroup.Id);
            _cachedGroups.Add(carGroup);
            _semaphore.Release();
        }

        public async Task RemoveGroupAsync(CarGroup carGroup)
        {
            await _databaseRemoteProvider.RemoveGroupAsync(carGroup);
            await _semaphore.WaitAsync();
            _cacheVersion++;
            _cachedGroups.RemoveAll(CarGroup => CarGroup.Id == carGroup.Id);
            _semaphore.Release();
        }

        /// <summary>
        /// Fire-and-forget: it returns at once, and any failure is only logged. Callers must not
        /// expect the cache to be filled when this returns.
        /// </summary>
        public void StartInitializing(ICarDatabaseRemoteProvider databaseRemoteProvider)
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    await InitializeAsync(databaseRemoteProvider);
                }
                catch (Exception ex)
                {
                    PlateRecognitionCommon.Logger.LogException(ex, "Failed to initialize client cache");
                }
            });
        }

        /// <summary>
        /// The semaphore is held for the whole fill, retries included, so every reader and editor
        /// waits until initialization ends. A second call, or one made while the first is running,
        /// finds the flag set and returns without using its provider.
        /// </summary>
        public async Task InitializeAsync(ICarDatabaseRemoteProvider databaseRemoteProvider)
        {
            await _semaphore.WaitAsync();
            if (_isInitialized)
            {
                _semaphore.Release();
                return;
            }

            _databaseRemoteProvider = databaseRemoteProvider;
            await FillRecordsAndGroupsAsync();
            StartAutoUpdating();
            _isInitialized = true;
            PlateRecognitionCommon.Logger.LogInfo("Cache initialized");
            _semaphore.Release();
        }

        private void StartAutoUpdating()
        {
            _autoUpdatingTask = new Task(
                () => { StartAutoUpdatingAsync(); },
                _cancellationTokenSource.Token,
                TaskCreationOptions.LongRunning);
            _autoUpdatingTask.Start(TaskScheduler.Default);
        }

        /// <summary>
        /// CacheLoadingCompleted is set even when every attempt fails. In that case it only means
        /// loading has stopped, and the collections hold whatever they had.
        /// </summary>
        private async Task FillRecordsAndGroupsAsync()
        {
            for (int i = 0; i < InitializeRetryCount; i++)
            {
                try
                {
                    // Records are assigned before groups are fetched. If the group call then
                    // throws, the new records stay in place and the next attempt loads both again.
                    _cachedRecords = (await _databaseRemoteProvider.GetRecordsAsync()).ToDictionary(x => x.Id);
                    _cachedGroups = await _databaseRemoteProvider.GetGroupsAsync();
                    break;
                }
                catch (Exception)
                {
                    await Task.Delay(InitializeRetryTimeoutMs);
                }
            }

            CacheLoadingCompleted = true;
        }

        /// <summary>
        /// The first reload comes one full period after initialization, not at once.
        /// </summary>
        private async Task StartAutoUpdatingAsync()
        {
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(CacheUpdatePeriodMs, _cancellationTokenSource.Token);
                    await UpdateCacheAsync();
                }
                catch (OperationCanceledException)
                {
                    // The cancelled delay throws OperationCanceledException, which ends the loop.
                    // Any other failure is logged, and the loop waits for the next period.
                    break;
                }
                catch (Exception ex)
                {
                    PlateRecognitionCommon.Logger.LogException(ex, "Exception during cache update");
                }
            }
        }
    }
}
