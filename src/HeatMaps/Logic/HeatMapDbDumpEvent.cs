/*
 * Defines a saveable media event that stores a serialised motion activity field with its grid
 * size. The event is stamped with the local hour and weekday at the moment it is built.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using HeatMaps.Logic;

namespace HeatMaps.Logic
{
    [Serializable]
    [System.Runtime.InteropServices.Guid("0CE8C85E-1ABE-4687-B075-2DDE61F164F7")]
    [EventSaveable(EventSaveMode.Media, "HeatMapDb", EventGenerationFrequency.Period)]
    public class HeatMapDbDumpEvent : RawEvent
    {
        [EventFieldSaveableOrScenariesUsable(0)]
        public byte[] SerializedAggregator;

        [EventFieldSaveableOrScenariesUsable(1)]
        public int Width;

        [EventFieldSaveableOrScenariesUsable(2)]
        public int Height;

        [EventFieldSaveableOrScenariesUsable(3)]
        public int HourNum;

        [EventFieldSaveableOrScenariesUsable(4)]
        public int DayOfWeek;

        public HeatMapDbDumpEvent(MotionActivity<byte> serializedAggregator)
        {
            SerializedAggregator = serializedAggregator.Field;
            Width = serializedAggregator.Width;
            Height = serializedAggregator.Height;
            // Hour is 0 to 23 in local time. DayOfWeek follows the .NET enum, from Sunday as 0
            // through Saturday as 6.
            HourNum = DateTime.Now.Hour;
            DayOfWeek = (int)DateTime.Now.DayOfWeek;
        }
    }
}
