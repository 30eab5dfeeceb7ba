/*
 * Log record of type AppConstruct, built either from the type alone or with local time, thread and
 * description.
 */
using System;
using LogPackUtil.Logalizer.Common.Enums;

namespace LogPackUtil.Logalizer.Common.LogRecords
{
    public class AppConstructLogRecord : LogRecord
    {
        public AppConstructLogRecord()
            : base(LogType.AppConstruct)
        {
        }

        public AppConstructLogRecord(DateTime recordTimeLocal, string recordThread, string description)
            : base(LogType.AppConstruct, recordTimeLocal, recordThread, description)
        {
        }

    }
}
