/*
 * Contract for parsers that turn a log held in a MemoryStream into log records.
 */
using System.Collections.Generic;
using System.IO;
using LogPackUtil.Logalizer.Common.LogRecords;

namespace LogPackUtil.Logalizer.Parsers.Parsers
{
    public interface ILogParser
    {
        IEnumerable<LogRecord> ParseLog(MemoryStream data);
    }
}
