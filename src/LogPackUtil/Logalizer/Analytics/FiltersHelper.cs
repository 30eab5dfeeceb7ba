/*
 * Shared time-window selection used by the filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LogPackUtil.Logalizer.Common.LogRecords;

namespace LogPackUtil.Logalizer.Analytics
{
    internal static class FiltersHelper
    {
        /// <summary>
        /// Keeps records with start &lt;= RecordTimeLocal &lt;= end and keeps their input order. If
        /// start is after end, the result is an empty list.
        /// </summary>
        public static List<LogRecord> GetFitRecords(IEnumerable<LogRecord> records, DateTime startDateTime,
            DateTime endDateTime)
        {
            return records.Where(
                    record =>
                        record.RecordTimeLocal >= startDateTime &&
                        record.RecordTimeLocal <= endDateTime)
                .ToList();
        }
    }
}
