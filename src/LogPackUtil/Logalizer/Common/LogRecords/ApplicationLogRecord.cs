/*
 * Log record of type Application, built either from the type alone or with local time, thread and
 * description.
 */
using System;
using LogPackUtil.Logalizer.Common.Enums;

namespace LogPackUtil.Logalizer.Common.LogRecords
{
    public class ApplicationLogRecord : LogRecord
    {
        public ApplicationLogRecord()
            : base(LogType.Application)
        {
        }

        public ApplicationLogRecord(DateTime recordTimeLocal, string recordThread, string description)
            : base(LogType.Application, recordTimeLocal, recordThread, description)
        {
        }
    }
}
