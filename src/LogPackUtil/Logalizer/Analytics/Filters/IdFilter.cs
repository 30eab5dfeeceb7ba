/*
 * Filter that restricts channel-info records to one channel id and passes every other record type
 * through unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using LogPackUtil.Logalizer.Common.Enums;
using LogPackUtil.Logalizer.Common.Interfaces;
using LogPackUtil.Logalizer.Common.LogRecords;

namespace LogPackUtil.Logalizer.Analytics.Filters
{
    public class IdFilter : IFilter
    {
        private readonly string _id;

        public IdFilter(string id)
        {
            _id = id;
        }

        public List<LogRecord> GetFilteredLogRecords(IEnumerable<LogRecord> logRecords)
        {
            return logRecords.Where(HaveSuitableId).ToList();
        }

        /// <summary>
        /// Non-channel records always pass. Channel records pass only when ChannelId equals _id
        /// with ordinal string equality. The cast relies on BinaryChannelInfo-typed records being
        /// BinaryChannelInfoLogRecord instances, which that class's constructors set.
        /// </summary>
        private bool HaveSuitableId(LogRecord record)
        {
            return record.LogType != LogType.BinaryChannelInfo ||
                   (record.LogType == LogType.BinaryChannelInfo &&
                    ((BinaryChannelInfoLogRecord) record).ChannelId == _id);
        }
    }
}
