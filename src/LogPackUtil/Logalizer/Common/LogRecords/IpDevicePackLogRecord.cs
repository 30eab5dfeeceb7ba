/*
 * Log record tagged IpDevicePack, carrying only the base time, thread and description.
 * GeneralInfoAnalyzer searches records of this type for device pack details.
 */
using System;
using LogPackUtil.Logalizer.Common.Enums;

namespace LogPackUtil.Logalizer.Common.LogRecords
{
    public class IpDevicePackLogRecord : LogRecord
    {
        public IpDevicePackLogRecord() : base(LogType.IpDevicePack)
        {
        }

        public IpDevicePackLogRecord(DateTime recordTimeLocal, string recordThread, string description)
            : base(LogType.IpDevicePack, recordTimeLocal, recordThread, description)
        {
        }
    }
}
