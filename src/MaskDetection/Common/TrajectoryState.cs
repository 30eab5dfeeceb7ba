/*
 * Snapshot of one trajectory's last node, holding its result type, rectangle and time, plus an
 * alarm flag and an alarm frame count.
 */
namespace MaskDetection.Common
{
    using System;
    using System.Windows;

    using Gardalor;

    [Serializable]
    [GardalorSerializable]
    public sealed class TrajectoryState
    {
        public TrajectoryState(DetectionResultType resultType, Rect lastNodeRect, DateTime lastNodeTime, bool alarm,
            int alarmFrameCount)
        {
            ResultType = resultType;
            LastNodeRect = lastNodeRect;
            Alarm = alarm;
            AlarmFrameCount = alarmFrameCount;
            LastNodeTime = lastNodeTime;
        }

        public DetectionResultType ResultType { get; }
        public Rect LastNodeRect { get; }

        public DateTime LastNodeTime { get; }

        public bool Alarm { get; }

        /// <summary>
        /// Unlike every other property here, this one has a public setter, so consumers can update
        /// the count after construction.
        /// </summary>
        public int AlarmFrameCount { get; set; }
    }
}
