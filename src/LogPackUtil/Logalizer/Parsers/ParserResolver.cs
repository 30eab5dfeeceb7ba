/*
 * Maps a log file name to a parser by looking for each LogType's description text inside the name.
 * The Parsers dictionary holds one instance per supported type, created with the resolver and
 * returned for every matching file. State set on a parser, such as the GUID table, is therefore
 * shared across files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GUISDK.Helpers;
using LogPackUtil.Logalizer.Common.Enums;
using LogPackUtil.Logalizer.Common.LogRecords;
using LogPackUtil.Logalizer.Parsers.Parsers;

namespace LogPackUtil.Logalizer.Parsers
{
    class ParserResolver
    {
        private readonly List<LogType> _logTypes;

        public Dictionary<LogType, ILogParser> Parsers;

        public ParserResolver()
        {
            // Holds all LogType values in declaration order, and this order decides which type
            // wins when a name contains more than one description.
            this._logTypes = Enum.GetValues(typeof(LogType)).Cast<LogType>().ToList();

            Parsers = new Dictionary<LogType, ILogParser>()
            {
                {LogType.System, new CommonParser<SystemLogRecord>()},
                {LogType.IpDevicePack, new CommonParser<IpDevicePackLogRecord>()},
                {LogType.Application, new CommonParser<ApplicationLogRecord>()},
                {LogType.AppConstruct, new CommonParser<AppConstructLogRecord>()},
                {LogType.Performance, new PerformanceLogParser()},
                {LogType.BinaryArchCounters, new BinaryArchCountersLogParser()},
                {LogType.BinaryChannelInfo, new BinaryChannelInfoLogParser()},
            };
        }

        public bool ContainsLogType(string logName)
        {
            // This is a substring test on the whole string passed in, which AnalyzeRoutine gives
            // as a full path, so folder names count too.
            return _logTypes.Any(logType => logName.Contains(logType.GetDescription()));
        }

        public LogType this[string logName]
        {
            // Returns default(LogType) when nothing matches, which is why TryGetParser checks
            // ContainsLogType first.
            get { return _logTypes.Find(logType => logName.Contains(logType.GetDescription())); }
        }

        public bool TryGetParser(string logName, out ILogParser parser)
        {
            parser = null;
            if (!ContainsLogType(logName))
            {
                return false;
            }

            var logType = this[logName];
            if (!Parsers.Keys.Contains(logType))
            {
                return false;
            }

            parser = Parsers[logType];
            return true;
        }
    }
}
