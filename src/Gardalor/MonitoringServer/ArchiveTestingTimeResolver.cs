/*
 * Remembers, per channel, the archive time from the first archive-write notification, and hands it
 * out for testing once a minute has passed since that notification. NotifyAboutArchiveWriting adds
 * an entry only when the channel has none, so later writes do not restart the wait.
 * FindTimeForArchiveTestingTime removes the entry when it returns it, so the next write starts a
 * new cycle. Both methods share the dictionary under one lock.
 */
namespace Gardalor.MonitoringServer
{
    using System;
    using System.Collections.Generic;

    internal class ArchiveTestingTimeResolver
    {
        /// <summary>
        /// Wait between the first notification and the test, here 60000 ms.
        /// </summary>
        public static readonly double CheckPeriodMs = TimeSpan.FromMinutes(1).TotalMilliseconds;

        private readonly object _chtlocker = new object();
        private readonly Dictionary<Guid, TimeTestingItem> _cht = new Dictionary<Guid, TimeTestingItem>();

        public bool FindTimeForArchiveTestingTime(Guid channelId, out DateTime? timeForTesting)
        {
            lock (_chtlocker)
            {
                timeForTesting = null;
                TimeTestingItem testTimeInf;
                if (!_cht.TryGetValue(channelId, out testTimeInf))
                    return false;

                // Example: notified at 12:00:00 UTC and asked at 12:00:40, 40000 < 60000, so
                // false; asked at 12:01:00, true.
                if ((DateTime.UtcNow - testTimeInf.LastNotifyTime).TotalMilliseconds < CheckPeriodMs)
                    return false;

                // Removed so that the same time is returned only once.
                _cht.Remove(channelId);
                timeForTesting = testTimeInf.TimeForTesting;
                return true;
            }
        }

        public void NotifyAboutArchiveWriting(Guid channelGuid, DateTime time)
        {
            lock (_chtlocker)
            {
                // The first notification wins, and the one-minute wait counts from it.
                if (_cht.ContainsKey(channelGuid))
                    return;

                _cht[channelGuid] = new TimeTestingItem(DateTime.UtcNow, time);
            }
        }

        private class TimeTestingItem
        {
            /// <summary>
            /// UTC time when the notification arrived, not the archived time.
            /// </summary>
            public DateTime LastNotifyTime { get; private set; }

            public DateTime TimeForTesting { get; private set; }

            public TimeTestingItem(DateTime lastNotifyTime, DateTime timeForTesting)
            {
                LastNotifyTime = lastNotifyTime;
                TimeForTesting = timeForTesting;
            }
        }
    }
}
