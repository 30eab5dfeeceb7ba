/*
 * Declares a cache source that returns the latest event records, optionally filtered, and raises
 * an event when a plate arrives.
 */
using System;
using System.Collections.Generic;

namespace PlateRecognition.Client.FileWindow
{
    /// <summary>
    /// Поставщик кэша,например базы кэша
    /// </summary>
    public interface ICacheProvider
    {
        List<LvMetaInfoEventRecord> GetLastCacheMembers();

        /// <summary>
        /// The filter receives each record plus the nullable start and end times, so null means no
        /// bound.
        /// </summary>
        List<LvMetaInfoEventRecord> GetLastCacheMembers(Func<LvMetaInfoEventRecord, DateTime?, DateTime?, bool> filterCheck, DateTime? startTime, DateTime? endTime);

        event EventHandler PlateCame;
    }
}
