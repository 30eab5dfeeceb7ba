/*
 * Reads binary channel statistics into records, using the same header-by-header loop as the
 * counters parser but with CHANNEL_INFO structs. Each record's numeric channelId is mapped through
 * GuidsForParsing to a channel Guid, so that map must be filled before ParseLog is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Log.LogService;
using LogPackUtil.Logalizer.Common.LogRecords;
using static Localization.Strings.LogPackUtil;

namespace LogPackUtil.Logalizer.Parsers.Parsers
{
    public class BinaryChannelInfoLogParser: ILogParser
    {
        private BinaryLogReader _logReader;
        private readonly StructSerializer<CHANNEL_INFO> _deserializer = new StructSerializer<CHANNEL_INFO>();
        
        /// <summary>
        /// Maps the channel ids found in the binary records to channel Guids. ParseLog rejects a
        /// null or empty map with a GardalorException before it reads any data.
        /// </summary>
        public Dictionary<ushort, Guid> GuidsForParsing;

        public IEnumerable<LogRecord> ParseLog(MemoryStream data)
        {
            if (GuidsForParsing==null || !GuidsForParsing.Any())
            {
                throw new GardalorException(Exceptions.GuidForParsingIsEmpty);
            }
            var logRecords = new List<LogRecord>();

            _logReader = new BinaryLogReader(data);


            _logReader.GetStructHeader();

            archFileHeader h3 = new archFileHeader();
            while (_logReader.NextStructHeader(ref h3))
            {
                var channelInfoLogRecord = _deserializer.Deserialize(h3.structData);
                // The dictionary indexer throws KeyNotFoundException when a record carries a
                // channelId missing from the map, and that ends the whole parse.
                Guid channelGuid = GuidsForParsing[channelInfoLogRecord.channelId];
                BinaryChannelInfoLogRecord newLogRecord = new BinaryChannelInfoLogRecord(h3.headTime.DateTime, channelGuid.ToString(), (int)channelInfoLogRecord.flags, (int)channelInfoLogRecord.noneSlipMessages, (int)channelInfoLogRecord.ackSlipMessages, (int)channelInfoLogRecord.ackWithRecvSlipMessages, (int)channelInfoLogRecord.ackWithSendSlipMessages, (int)channelInfoLogRecord.revDups, (int)channelInfoLogRecord.seqDups, (int)channelInfoLogRecord.missedFrames, (int)channelInfoLogRecord.missedBytes, (int)channelInfoLogRecord.outOfReceiveWindowLimit);
                logRecords.Add(newLogRecord);
            }
            return logRecords;
        }
    }
}
