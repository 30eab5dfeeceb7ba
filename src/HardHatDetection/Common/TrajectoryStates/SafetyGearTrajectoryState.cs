/*
 * Snapshot of one tracked person's safety-gear checks. For the hard hat, the vest and the clothes
 * colour it holds the latest result, whether that check is alarming and that check's alarm frame
 * count. The overall alarm, its frame count and the last rect go to TrajectoryState. All values
 * are set once through the constructor.
 */
using System;
using System.Windows;

namespace HardHatDetection.Common.TrajectoryStates
{
    [Serializable]
    [GardalorSerializable]
    public class SafetyGearTrajectoryState : TrajectoryState
    {
        /// <summary>
        /// Positional order is: the three results, then rect, overall alarm and overall count, then
        /// the three alarm flags, then the three counts. The neighbouring bools and ints are easy
        /// to swap without a compile error.
        /// </summary>
        public SafetyGearTrajectoryState(HeadDetectionResultType headDetectionResult, SafetyVestResultType safetyVestResult, ClothesColorResultType clothesColorResult,
            Rect lastNodeRect, bool alarm, int alarmFrameCount, bool isHeadDetectionAlarm,
            bool isSafetyVestAlarm, bool isClothesColorAlarm, int headDetectionAlarmFrameCount,
            int safetyVestAlarmFrameCount, int clothesColorAlarmFrameCount)
            : base(lastNodeRect, alarm, alarmFrameCount)
        {
            HeadDetectionResult = headDetectionResult;
            SafetyVestResult = safetyVestResult;
            ClothesColorResult = clothesColorResult;
            IsHeadDetectionAlarm = isHeadDetectionAlarm;
            IsSafetyVestAlarm = isSafetyVestAlarm;
            IsClothesColorAlarm = isClothesColorAlarm;
            HeadDetectionAlarmFrameCount = headDetectionAlarmFrameCount;
            SafetyVestAlarmFrameCount = safetyVestAlarmFrameCount;
            ClothesColorAlarmFrameCount = clothesColorAlarmFrameCount;
        }

        /// <summary>
        /// Initial state for a new track: Undefined results, no alarms and zero counts, with only
        /// the rect supplied.
        /// </summary>
        public static SafetyGearTrajectoryState GetDefaultState(Rect lastNodeRect)
        {
            return new SafetyGearTrajectoryState(HeadDetectionResultType.Undefined, SafetyVestResultType.Undefined, ClothesColorResultType.Undefined,
                lastNodeRect, false, 0, false, false, false, 0, 0, 0);
        }

        public HeadDetectionResultType HeadDetectionResult { get; }

        public bool IsHeadDetectionAlarm { get; }

        public int HeadDetectionAlarmFrameCount { get; }

        public SafetyVestResultType SafetyVestResult { get; }

        public bool IsSafetyVestAlarm { get; }

        public int SafetyVestAlarmFrameCount { get; }

        public ClothesColorResultType ClothesColorResult { get; }

        public bool IsClothesColorAlarm { get; }

        public int ClothesColorAlarmFrameCount { get; }
    }
}
