/*
 * Filter that keeps records whose local time falls inside a fixed window set at construction.
 */
using System;
using System.Collections.Generic;
using LogPackUtil.Logalizer.Common.Interfaces;
using LogPackUtil.Logalizer.Common.LogRecords;

namespace LogPackUtil.Logalizer.Analytics.Filters
{
    public class DateTimeFilter : IFilter
    {
        private readonly DateTime _startDateTime;
        private readonly DateTime _endDateTime;

        public DateTimeFilter(DateTime startDateTime, DateTime endDateTime)
        {
            _startDateTime = startDateTime;
            _endDateTime = endDateTime;
        }

        /// <summary>
        /// Both bounds are inclusive. The work is delegated to FiltersHelper, which returns a new
        /// list.
        /// </summary>
        public List<LogRecord> GetFilteredLogRecords(IEnumerable<LogRecord> logRecords)
        {
            return FiltersHelper.GetFitRecords(logRecords, _startDateTime, _endDateTime);
        }
    }
}
