/*
 * Log record tagged System, carrying only the base time, thread and description.
 */
using System;
using LogPackUtil.Logalizer.Common.Enums;

namespace LogPackUtil.Logalizer.Common.LogRecords
{
    public class SystemLogRecord : LogRecord
    {
        public SystemLogRecord() : base(LogType.System)
        {
        }

        public SystemLogRecord(DateTime recordTimeLocal, string recordThread, string description): 
            base(LogType.System, recordTimeLocal, recordThread, description)
        {
        }
    }
}
