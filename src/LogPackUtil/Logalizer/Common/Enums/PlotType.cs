/*
 * Plottable metrics, each tagged through ContainerType with its source container: five performance
 * metrics, four archive-binary counters and ten channel metrics. Members are numbered by
 * declaration order, so reordering them changes their underlying integer values.
 */
using LogPackUtil.Logalizer.Common.Extensions;

namespace LogPackUtil.Logalizer.Common.Enums
{
    public enum PlotType
    {
        /// <summary>
        /// All five performance members are answered by PerformanceLogRecord.TryGetValue.
        /// </summary>
        [ContainerType(LogContainer.Performance)]
        TotalProcUsed,

        [ContainerType(LogContainer.Performance)]
        PrivateProcUsed,

        [ContainerType(LogContainer.Performance)]
        PrivateMemoryUsed,

        [ContainerType(LogContainer.Performance)]
        GcMemoryUsed,

        [ContainerType(LogContainer.Performance)]
        ThreadsCount,

        [ContainerType(LogContainer.ArchiveBinary)]
        AnalyzedBinary,

        [ContainerType(LogContainer.ArchiveBinary)]
        EnqueuedBinary,

        [ContainerType(LogContainer.ArchiveBinary)]
        ShrinkedBinary,

        [ContainerType(LogContainer.ArchiveBinary)]
        WrittenBinary,

        /// <summary>
        /// All ten channel members, down to MotionDetector, are answered by
        /// BinaryChannelInfoLogRecord.TryGetValue.
        /// </summary>
        [ContainerType(LogContainer.Channel)]
        MainReceiveFr,

        [ContainerType(LogContainer.Channel)]
        MainNoFr,

        [ContainerType(LogContainer.Channel)]
        AltReceiveFr,

        [ContainerType(LogContainer.Channel)]
        AltNoFr,

        [ContainerType(LogContainer.Channel)]
        SecondAltReceiveFr,

        [ContainerType(LogContainer.Channel)]
        SecondAltNoFr,

        [ContainerType(LogContainer.Channel)]
        ThirdAltReceiveFr,

        [ContainerType(LogContainer.Channel)]
        ThirdAltNoFr,

        [ContainerType(LogContainer.Channel)]
        Saved,

        [ContainerType(LogContainer.Channel)]
        MotionDetector
    }
}
