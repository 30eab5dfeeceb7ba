/*
 * Log record holding binary archive frame counters as integers. TryGetValue exposes four of them
 * for plotting, widened to double, and AppLogsStorage uses it to decide which plot types have
 * data. FragmentsNotYetWritten is stored but has no plot type.
 */
using System;
using LogPackUtil.Logalizer.Common.Enums;

namespace LogPackUtil.Logalizer.Common.LogRecords
{
	public class BinaryArchCountersLogRecord : LogRecord
    {
        public int AnalyzedFrames { get; }
        public int EnqueuedFrames { get; }
        public int ShrinkedFrames { get; }
        public int WrittenToArch { get; }
        public int FragmentsNotYetWritten { get; }

        public BinaryArchCountersLogRecord()
            : base(LogType.BinaryArchCounters)
        {
            AnalyzedFrames = 0;
            EnqueuedFrames = 0;
            ShrinkedFrames = 0;
            WrittenToArch = 0;
            FragmentsNotYetWritten = 0;
        }

        public BinaryArchCountersLogRecord(DateTime dateTimeLocal, int analyzedFrames, int enqueuedFrames, 
            int shrinkedFrames, int writtenToArch, int fragmentsNotYetWritten)
            : base(LogType.BinaryArchCounters, dateTimeLocal)
        {
            AnalyzedFrames = analyzedFrames;
            EnqueuedFrames = enqueuedFrames;
            ShrinkedFrames = shrinkedFrames;
            WrittenToArch = writtenToArch;
            FragmentsNotYetWritten = fragmentsNotYetWritten;
        }

        public override bool TryGetValue(PlotType type, out double value)
        {
            switch (type)
            {
                case PlotType.AnalyzedBinary:
                    value = AnalyzedFrames;
                    return true;
                case PlotType.EnqueuedBinary:
                    value = EnqueuedFrames;
                    return true;
                case PlotType.ShrinkedBinary:
                    value = ShrinkedFrames;
                    return true;
                case PlotType.WrittenBinary:
                    value = WrittenToArch;
                    return true;
                // Every other plot type reports false with a value of 0, so this record adds no
                // data to those plots.
                default:
                    value = 0;
                    return false;
            }
        }
    }
}
