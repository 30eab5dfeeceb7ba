/*
 * Base trajectory snapshot with the last node rect, an alarm flag and an alarm frame count. Its
 * protected constructor allows instances only through derived types, such as
 * SafetyGearTrajectoryState.
 */
using System;
using System.Windows;
using CommonTools.Algorithms.Tracking;
using HardHatDetection.Common.TrajectoryStates;

namespace HardHatDetection.Common.TrajectoryStates
{
    [Serializable]
    [GardalorSerializable]
    public class TrajectoryState
    {
        protected TrajectoryState(Rect lastNodeRect, bool alarm, int alarmFrameCount)
        {
            LastNodeRect = lastNodeRect;
            Alarm = alarm;
            AlarmFrameCount = alarmFrameCount;
        }

        public Rect LastNodeRect { get; }

        public bool Alarm { get; }

        public int AlarmFrameCount { get; }
    }
}
