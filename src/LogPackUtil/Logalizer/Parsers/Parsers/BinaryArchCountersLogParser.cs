/*
 * Turns a binary log stream into counter records. A BinaryLogReader walks the stream header by
 * header, and each header's struct bytes are deserialized into archUsageCounters. Five of those
 * counters, plus the header time, become one BinaryArchCountersLogRecord.
 */
using System.Collections.Generic;
using System.IO;
using Gardalor.Log.LogService;
using LogPackUtil.Logalizer.Common.LogRecords;

namespace LogPackUtil.Logalizer.Parsers.Parsers
{
    public class BinaryArchCountersLogParser: ILogParser
    {
        private BinaryLogReader _logReader;
        private readonly StructSerializer<archUsageCounters> _deserializer = new StructSerializer<archUsageCounters>();
        
        
        public IEnumerable<LogRecord> ParseLog(MemoryStream data)
        {
            var logRecords = new List<LogRecord>();

            // A new reader is created on each call, so the field only holds the reader from the
            // latest ParseLog call.
            _logReader = new BinaryLogReader(data);


            // Called once before the record loop; its return value is not used.
            _logReader.GetStructHeader();
            
            // One header instance is reused: NextStructHeader refills it by reference and returns
            // false to end the loop.
            archFileHeader h4 = new archFileHeader();
            while (_logReader.NextStructHeader(ref h4))
            {
                var archCountersLogRecord = _deserializer.Deserialize(h4.structData);
                BinaryArchCountersLogRecord newLogRecord = new BinaryArchCountersLogRecord(h4.headTime.DateTime, (int)archCountersLogRecord.talkingCount, (int)archCountersLogRecord.generalArchCount, (int)archCountersLogRecord.threadCount, (int)archCountersLogRecord.tcpConnection, (int)archCountersLogRecord.connectionCount);
                logRecords.Add(newLogRecord);
            }
            
            return logRecords;
        }
    }
}
