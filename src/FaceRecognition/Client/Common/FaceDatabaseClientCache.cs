/*
 * Keeps a per-database client-side copy of face groups, face records and per-record photo
 * recognizability flags, loaded from an IFaceDatabaseRemoteProvider and handed to callers as
 * copies. InitializeAsync must run first: it stores the provider, loads all three collections with
 * retries, and starts a background loop. That loop reloads the collections roughly every ten
 * minutes, or about a second after MarkCacheForUpdate. Each record and group edit calls the
 * provider first, then patches the cached collections under a single-slot semaphore and bumps a
 * version counter. A background reload fetched during an edit sees the changed version and is
 * discarded instead of overwriting the edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using CacheLoadingChangedEventArgs = PlateRecognition.Client.Common.CacheLoadingChangedEventArgs;

namespace FaceRecognition.Client.Common
{
    internal class FaceDatabaseClientCache
    {
        /// <summary>
        /// Together with CacheUpdateIntervalCount this sets the reload period: 600 ticks of 1000
        /// ms, about ten minutes. The immediate-update flag is checked after every tick, so a
        /// request is picked up within about one second.
        /// </summary>
        private const int CacheUpdateIntervalMs = 1000;
        private const int CacheUpdateIntervalCount = 600;
        /// <summary>
        /// Initialization makes up to 100 load attempts with 10000 ms after each failure, so a
        /// server that never answers holds InitializeAsync for about 1000 s before it moves on.
        /// </summary>
        private const int InitializeRetryCount = 100;
        private const int InitializeRetryTimeoutMs = 10000;

        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly SemaphoreSlim _semaphore;
        private List<FaceGroup> _cachedGroups;
        private Dictionary<Guid, FaceRecord> _cachedRecords;
        /// <summary>
        /// Per record id, one flag per photo index: true when that index was non-null, as built in
        /// UpdateRecordAsync and AddRecordAsync.
        /// </summary>
        private Dictionary<Guid, List<bool>> _cachedRecognizableStatusesForRecord;
        private IFaceDatabaseRemoteProvider _databaseRemoteProvider;
        private bool _isInitialized;
        private bool _isCacheLoading;
        private bool _cacheLoadingCompleted;
        /// <summary>
        /// Set by MarkCacheForUpdate and polled each tick by the background loop. It is cleared
        /// only when UpdateCacheAsync actually swaps in fresh data, so a discarded or failed reload
        /// leaves it set and another reload follows about a second later.
        /// </summary>
        private bool _updateCacheImmediately;
        /// <summary>
        /// Incremented under the semaphore by each local edit; UpdateCacheAsync compares it before
        /// and after fetching to detect edits made in between.
        /// </summary>
        private int _cacheVersion;
        private readonly CroppedPhotoDownloader _croppedPhotoDownloader = CroppedPhotoDownloader.Instance;

        public FaceDatabaseClientCache(FaceDatabaseDescription databaseDescription)
        {
            FaceDatabaseDescription = databaseDescription;
            _semaphore = new SemaphoreSlim(1);
            _cachedGroups = new List<FaceGroup>();
            _cachedRecords = new Dictionary<Guid, FaceRecord>();
            _cachedRecognizableStatusesForRecord = new Dictionary<Guid, List<bool>>();
            _cancellationTokenSource = new CancellationTokenSource();
            _isInitialized = false;
            _updateCacheImmediately = false;
        }

        public event EventHandler<CacheLoadingChangedEventArgs> IsCacheLoadingChanged;

        public FaceDatabaseDescription FaceDatabaseDescription { get; }

        public bool IsCacheLoading
        {
            get => _isCacheLoading;
            // Each assignment raises IsCacheLoadingChanged with both flags, even when the value is
            // unchanged; the CacheLoadingCompleted setter behaves the same way.
            set
            {
                _isCacheLoading = value;

                var eventArgsToSend = new CacheLoadingChangedEventArgs(_isCacheLoading, CacheLoadingCompleted);
                IsCacheLoadingChanged?.Invoke(this, eventArgsToSend);
            }
        }

        public bool CacheLoadingCompleted
        {
            get => _cacheLoadingCompleted;
            set
            {
                _cacheLoadingCompleted = value;

                var eventArgsToSend = new CacheLoadingChangedEventArgs(IsCacheLoading, _cacheLoadingCompleted);
                IsCacheLoadingChanged?.Invoke(this, eventArgsToSend);
            }
        }

        public async Task<ImageDataWithOrigin> FindCroppedPhotoAsync(
            Guid channelId,
            DateTime time,
            FaceRecognition.Common.JsonSerializables.CropRect cropRect,
			bool 
            	useDarkTextIfNoArchive,
            double itemHeight,
            CancellationToken token)
        {
            // _databaseRemoteProvider is assigned only in InitializeAsync, so this needs
            // initialization to have started.
            var croppedPhoto = await _croppedPhotoDownloader.FindCroppedPhotoAsync(
                _databaseRemoteProvider.PluginToolSet,
                channelId,
                time,
                cropRect,
                token);

            if (croppedPhoto != null)
            {
                return new ImageDataWithOrigin(true, croppedPhoto);
            }

            // When no archive crop is found, a generated placeholder sized to itemHeight is
            // returned, and the false flag lets callers tell it from a real photo.
            var noArchivePhoto = EmptyArchivePhotoCreator.GetNoArchivePhoto(useDarkTextIfNoArchive, itemHeight);
            
            return new ImageDataWithOrigin(false, noArchivePhoto);
        }
    
        /// <summary>
        /// Initializes cache.
        /// </summary>
        public async Task InitializeAsync(IFaceDatabaseRemoteProvider databaseRemoteProvider)
        {
            // The semaphore is held for the whole initialization, retries included. A concurrent
            // second caller waits, then returns early on the _isInitialized check, and cache
            // readers block until the first load ends.
            await _semaphore.WaitAsync();
            
            if (_isInitialized)
            {
                _semaphore.Release();
                return;
            }

            _databaseRemoteProvider = databaseRemoteProvider;

            for (var i = 0; i < InitializeRetryCount; i++)
            {
                try
                {
                    // Each collection is assigned as soon as its call succeeds, so a failure
                    // part-way keeps the earlier ones, and the next attempt reloads all three.
                    _cachedRecords = await _databaseRemoteProvider.GetRecordsAsync();
                    _cachedGroups = await _databaseRemoteProvider.GetGroupsAsync();
                    _cachedRecognizableStatusesForRecord = await _databaseRemoteProvider.GetFaceStatusesAsync();

                    break;
                }
                catch (Exception)
                {
                    // After the last failed attempt the loop just ends, and initialization
                    // continues with whatever collections are present, possibly the empty ones
                    // from the constructor.
                    await Task.Delay(InitializeRetryTimeoutMs);
                }
            }

            // StartNew with an async delegate yields a nested task, so this await returns once the
            // loop reaches its first await, not when the loop stops.
            await Task.Factory.StartNew(() => StartAutoUpdatingAsync(),
                _cancellationTokenSource.Token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);

            _isInitialized = true;

            LogManager.LogInfo("Cache initialized");
            _semaphore.Release();
        }

        /// <summary>
        /// Gets groups from cache.
        /// </summary>
        public async Task<List<FaceGroup>> GetGroupsAsync()
        {
            await _semaphore.WaitAsync();

            // A new list, so callers can't change the cached one; the FaceGroup objects themselves
            // are shared.
            var result = _cachedGroups.ToList();

            _semaphore.Release();

            return result;
        }

        /// <summary>
        /// Gets records from cache.
        /// </summary>
        public async Task<Dictionary<Guid, FaceRecord>> GetRecordsAsync()
        {
            await _semaphore.WaitAsync();

            // A copied dictionary, for the same reason; FaceRecord objects are shared with the
            // cache.
            var result = new Dictionary<Guid, FaceRecord>(_cachedRecords);

            _semaphore.Release();

            return result;
        }

        /// <summary>
        /// Reloads groups and records from database and updates cache.
        /// </summary>
        public async Task UpdateCacheAsync()
        {
            LogManager.LogInfo("Updating cache");

            // Fetched before taking the semaphore so slow network calls do not block readers; only
            // the swap of all three collections happens under the lock, and only if no local edit
            // was made while fetching.
            var version = _cacheVersion;
            var groups = await _databaseRemoteProvider.GetGroupsAsync();
            var records = await _databaseRemoteProvider.GetRecordsAsync();
            var isRecognizableStatuses = await _databaseRemoteProvider.GetFaceStatusesAsync();
            
            await _semaphore.WaitAsync();
            
            if (version == _cacheVersion)
            {
                // All three collections are replaced together under the lock, so readers never get
                // groups from one fetch and records from another.
                _cachedGroups = groups;
                _cachedRecords = records;
                _cachedRecognizableStatusesForRecord = isRecognizableStatuses;
                _updateCacheImmediately = false;
            }

            _semaphore.Release();

            LogManager.LogInfo("Cache updated");
        }

        /// <summary>
        /// Confirms updating of record.
        /// </summary>
        public async Task<PersonsCommandResult> UpdateRecordAsync(
            FaceRecord faceRecord,
            FacePatterns facePatterns,
            List<byte[]> indices)
        {
            // The remote call runs first; if it throws, the cache is left unchanged. The result is
            // not inspected, so the cache is patched whatever the command reports.
            var result = await _databaseRemoteProvider.UpdateRecordAsync(faceRecord, facePatterns, indices);

            await _semaphore.WaitAsync();

            _cachedRecords[faceRecord.Id] = faceRecord;
            _cacheVersion++;
            // Example: indices [bytes, null, bytes] give statuses [true, false, true], which
            // IsAllFacesRecognizable reports as not all recognizable.
            _cachedRecognizableStatusesForRecord[faceRecord.Id] =
                indices.Select(index => index != null).ToList();

            _semaphore.Release();

            return result;
        }

        /// <summary>
        /// Confirms adding of record.
        /// </summary>
        public async Task<PersonsCommandResult> AddRecordAsync(
            FaceRecord faceRecord,
            FacePatterns facePatterns,
            List<byte[]> indices)
        {
            var result = await _databaseRemoteProvider.AddRecordAsync(faceRecord, facePatterns, indices);

            await _semaphore.WaitAsync();

            _cachedRecords[faceRecord.Id] = faceRecord;
            _cacheVersion++;
            _cachedRecognizableStatusesForRecord[faceRecord.Id] = 
                indices.Select(index => index != null).ToList();

            _semaphore.Release();

            return result;
        }
		
		/// <summary>
        /// Removes selected records.
        /// </summary>
        public async Task RemoveRecordsAsync(List<Guid> faceIds)
        {
            await _databaseRemoteProvider.RemoveRecordsAsync(faceIds);

            await _semaphore.WaitAsync();

            // Ids not in the cache are ignored by Dictionary.Remove.
            faceIds.ForEach(faceId => _cachedRecords.Remove(faceId));
            _cacheVersion++;

            faceIds.ForEach(faceId => _cachedRecognizableStatusesForRecord.Remove(faceId));

            _semaphore.Release();
        }

        /// <summary>
        /// Gets face patterns by specified ids.
        /// </summary>
        public async Task<Dictionary<Guid, FacePatterns>> GetFacePatternsAsync(List<Guid> faceIds)
        {
            var result = await _databaseRemoteProvider.GetFacePatternsAsync(faceIds);

            return result;
        }

        /// <summary>
        /// Defines whether indices of all photos of record are filled.
        /// </summary>
        public async Task<bool> IsAllFacesRecognizable(Guid recordId)
        {
            await _semaphore.WaitAsync();

            var result = false;

            if (_cachedRecognizableStatusesForRecord.ContainsKey(recordId))
            {
                // An unknown id yields false, while a record with an empty status list yields
                // true, because All over no items is true.
                result = _cachedRecognizableStatusesForRecord[recordId].All(isRecognizable => isRecognizable);
            }

            _semaphore.Release();

            return result;
        }

        /// <summary>
        /// Counts records which have unfilled indices.
        /// </summary>
        public async Task<int> CountRecordsWithUnrecognizableFaces()
        {
            await _semaphore.WaitAsync();

            // Counts records with at least one false flag; records with empty lists are not
            // counted.
            var count = _cachedRecognizableStatusesForRecord
                .Count(status => status.Value.Any(photoStatus => !photoStatus));
            
            _semaphore.Release();
            
            return count;
        }

        /// <summary>
        /// Request recalculation of all indices.
        /// </summary>
        public async Task<bool> NeedUpdateIndices()
        {
            var result = await _databaseRemoteProvider.NeedUpdateIndices();

            return result;
        }
        
        /// <summary>
        /// Updates specified groups.
        /// </summary>
        public async Task UpdateGroupsAsync(List<FaceGroup> faceGroups)
        {
            await _databaseRemoteProvider.UpdateGroupsAsync(faceGroups);

            await _semaphore.WaitAsync();
            
            // Cached groups with matching ids are removed first, so updates replace rather than
            // duplicate them. The replacements are appended, so an updated group moves to the end
            // of the list.
            faceGroups.ForEach(group => _cachedGroups.RemoveAll(faceGroup => faceGroup.Id == group.Id));
            
            _cachedGroups.AddRange(faceGroups);
            _cacheVersion++;

            _semaphore.Release();
        }
        
        /// <summary>
        /// Adds specified groups.
        /// </summary>
        public async Task AddGroupsAsync(List<FaceGroup> faceGroups)
        {
            await _databaseRemoteProvider.AddGroupsAsync(faceGroups);

            await _semaphore.WaitAsync();

            faceGroups.ForEach(group => _cachedGroups.RemoveAll(faceGroup => faceGroup.Id == group.Id));

            // New groups go to the front of the list, after any cached group with the same id is
            // removed.
            _cachedGroups.InsertRange(0, faceGroups);
            _cacheVersion++;

            _semaphore.Release();
        }
        
        /// <summary>
        /// Removes specified groups.
        /// </summary>
        public async Task RemoveGroupsAsync(List<Guid> groupIds)
        {
            await _databaseRemoteProvider.RemoveGroupsAsync(groupIds);

            await _semaphore.WaitAsync();

            groupIds.ForEach(group => _cachedGroups.RemoveAll(faceGroup => faceGroup.Id == group));
            _cacheVersion++;

            _semaphore.Release();
        }

        /// <summary>
        /// Finds data by specified face image.
        /// </summary>
        public async Task<FindFaceDataCommandResult> GetFaceDataAsync(FacePattern facePattern)
        {
            var findFaceDataResult = await _databaseRemoteProvider.GetFaceDataAsync(facePattern);

            return findFaceDataResult;
        }

        /// <summary>
        /// Request immediate updating of cache.
        /// </summary>
        public async Task MarkCacheForUpdate()
        {
            await _semaphore.WaitAsync();

            // Only sets the flag; the reload itself happens in the background loop after the next
            // tick.
            _updateCacheImmediately = true;

            _semaphore.Release();
        }

        /// <summary>
        /// Finds records with similar indices.
        /// </summary>
        public async Task<HashSet<Guid>> FindSimilarRecordsAsync(
            IReadOnlyList<FaceCompressedIndex> index, 
            int similarityPercent)
        {
            var result = await _databaseRemoteProvider.FindSimilarRecordsAsync(index, similarityPercent);

            return result.SimilarRecordsIds;
        }

        /// <summary>
        /// Runs on the long-running task started by InitializeAsync. Each cycle waits up to 600
        /// ticks, leaving early when the immediate-update flag is seen, then reloads through
        /// UpdateCacheAsync.
        /// </summary>
        private async Task StartAutoUpdatingAsync()
        {
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    for (var i = 0; i < CacheUpdateIntervalCount; i++)
                    {
                        await Task.Delay(CacheUpdateIntervalMs, _cancellationTokenSource.Token);

                        await _semaphore.WaitAsync();
                        
                        if (_updateCacheImmediately)
                        {
                            _semaphore.Release();
                            break;
                        }

                        _semaphore.Release();
                    }

                    await UpdateCacheAsync();
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception e)
                {
                    LogManager.LogException(e, "Exception during cache update");
                }
            }
        }
    }
}
