/*
 * Contract for filters that take a record sequence and return the kept records as a list.
 */
using System.Collections.Generic;
using LogPackUtil.Logalizer.Common.LogRecords;

namespace LogPackUtil.Logalizer.Common.Interfaces
{
    public interface IFilter
    {
        List<LogRecord> GetFilteredLogRecords(IEnumerable<LogRecord> logRecords);
    }
}
