/*
 * Keeps a bounded, lock-protected FIFO cache of the most recent event records and hands out
 * snapshot copies, optionally filtered by a caller-supplied predicate over a time range. Adding
 * past the limit drops the oldest entries. Reads copy the queue under the lock and filter only the
 * copy, so the predicate runs without holding the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlateRecognition.Common;

namespace PlateRecognition.Client.FileWindow
{
    public class CacheProvider : ICacheProvider
    {
        /// <summary>
        /// The maximum number of entries kept; with zero or a negative value every add is discarded
        /// at once.
        /// </summary>
        private readonly int _countOfCacheMembers;
        private readonly Queue<LvMetaInfoEventRecord> _cacheMembers = new Queue<LvMetaInfoEventRecord>();

        public event EventHandler PlateCame;

        public CacheProvider(int countOfCacheMembers)
        {
            _countOfCacheMembers = countOfCacheMembers;
        }

        public void AddNewCacheMember(LvMetaInfoEventRecord currentCarRecord)
        {
            lock (_cacheMembers)
            {
                _cacheMembers.Enqueue(currentCarRecord);
                // Trims oldest-first down to the limit; for example, with a limit of 3 and three
                // entries, adding a fourth evicts the first.
                while (_cacheMembers.Count > _countOfCacheMembers)
                {
                    _cacheMembers.Dequeue();
                }
            }
        }

        /// <summary>
        /// Returns, in insertion order, the records for which filterCheck returns true. A null
        /// startTime is passed to the filter as DateTime.MinValue, and endTime is passed as given.
        /// If the filter throws, the error is logged and the copy is returned unfiltered.
        /// </summary>
        public List<LvMetaInfoEventRecord> GetLastCacheMembers(Func<LvMetaInfoEventRecord, DateTime?, DateTime?, bool> filterCheck, DateTime? startTime, DateTime? endTime)
        {
            // получаем копию
            List<LvMetaInfoEventRecord> cache;
            lock (_cacheMembers)
            {
                cache = _cacheMembers.ToList();
            }

            // фильтруем
            var remoteMembers = new List<LvMetaInfoEventRecord>();
            try
            {
                if (startTime == null) startTime = DateTime.MinValue;
                for (int i = 0; i < cache.Count; i++)
                {
                    if (!filterCheck(cache[i], startTime, endTime))
                    {
                        remoteMembers.Add(cache[i]);
                    }
                }

                // Rejected records are removed from the copy only, never from the cache itself.
                for (int i = remoteMembers.Count - 1; i >= 0; i--)
                {
                    cache.Remove(remoteMembers[i]);
                }
            }
            catch (Exception)
            {
                PlateRecognitionCommon.Logger.LogError("frefrefref3f23r3454y67kjuikloi");
            }

            return cache;
        }

        /// <summary>
        /// Потокобезопасное получение копии кэша
        /// </summary>
        public List<LvMetaInfoEventRecord> GetLastCacheMembers()
        {
            // получаем копию
            List<LvMetaInfoEventRecord> cache;
            lock (_cacheMembers)
            {
                cache = _cacheMembers.ToList();
            }
            return cache;
        }

        public void Dispose()
        {
            // Under the lock, so a concurrent add cannot interleave with clearing.
            lock (_cacheMembers)
            {
                _cacheMembers.Clear();
            }
        }
    }
}
