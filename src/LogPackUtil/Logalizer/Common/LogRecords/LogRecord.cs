/*
 * Base log record holding local time, thread, description, launch number and kind. Subclasses fix
 * the kind through protected constructors and override TryGetValue to expose plottable values.
 * Records order by time through CompareTo.
 */
using System;
using LogPackUtil.Logalizer.Common.Enums;
using LogPackUtil.Logalizer.Parsers;

namespace LogPackUtil.Logalizer.Common.LogRecords
{
    public class LogRecord : IComparable<LogRecord>
    {
        public DateTime RecordTimeLocal { get; protected set; }

        public string RecordThread { get; set; }

        public string Description { get; set; }
    
        /// <summary>
        /// Starts at zero and changes only through SetLaunchNumber.
        /// </summary>
        public ushort LaunchNumber { get; private set; }

        public LogType LogType { get; private set; }

        /// <summary>
        /// Every other constructor chains here, so strings start empty and the time starts at
        /// DateTime.MinValue before being overwritten.
        /// </summary>
        public LogRecord()
        {
            LogType = LogType.Undefinite;
            RecordTimeLocal = new DateTime();
            RecordThread = string.Empty;
            Description = string.Empty;
        }

        public LogRecord(DateTime dateTimeLocal)
            : this()
        {
            RecordTimeLocal = dateTimeLocal;
        }

        protected LogRecord(LogType logType)
            : this()
        {
            LogType = logType;
        }

        protected LogRecord(LogType logType, DateTime dateTimeLocal)
            : this()
        {
            LogType = logType;
            RecordTimeLocal = dateTimeLocal;
        }

        protected LogRecord(LogType logType, DateTime recordTimeLocal, string recordThread, string description)
            : this()
        {
            LogType = logType;
            RecordTimeLocal = recordTimeLocal;
            RecordThread = recordThread;
            Description = description;
        }
        
        /// <summary>
        /// The base record has no plottable values, so it always reports false with 0.
        /// </summary>
        public virtual bool TryGetValue(PlotType type, out double value)
        {
            value = default(double);
            return false;
        }

        /// <summary>
        /// The pattern is passed to ParseHelper. On failure RecordTimeLocal keeps its previous
        /// value.
        /// </summary>
        public bool TrySetDateTime(string str, string pattern)
        {
            DateTime dateTime;
            bool isSuccessfull = ParseHelper.TryParseDateTime(str, pattern, out dateTime);
            if (!isSuccessfull)
            {
                return false;
            }
            RecordTimeLocal = dateTime;
            return true;
        }

        public void SetLaunchNumber(ushort launchNumber)
        {
            LaunchNumber = launchNumber;
        }

        /// <summary>
        /// Never returns 0. A null argument sorts first, and equal times give 1, so a.CompareTo(b)
        /// and b.CompareTo(a) are both 1 when the times match.
        /// </summary>
        public int CompareTo(LogRecord comparedRecord)
        {
            if (comparedRecord == null)
            {
                return 1;
            }

            return RecordTimeLocal < comparedRecord.RecordTimeLocal ? -1 : 1;
        }
    }
}
