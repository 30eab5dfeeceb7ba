/*
 * Pairs a counter reset type with its length: the CounterResetPeriod constructor maps each
 * CounterResetPeriodType to a TimeSpan, and the enum members carry Description strings.
 */
using System;
using System.ComponentModel;

namespace PeopleCounting3D.Common
{
    [Serializable]
    [GardalorSerializable]
    public struct CounterResetPeriod
    {
        public CounterResetPeriodType RpType { get; }

        public TimeSpan Period { get; }

        public CounterResetPeriod(CounterResetPeriodType rpType)
        {
            RpType = rpType;
            // Example: Rp12Hour gives 12 hours, Rp1Day one day and Rp7Day seven days, while
            // RpNoReset gives TimeSpan.Zero.
            switch (rpType)
            {
                case CounterResetPeriodType.RpNoReset:
                    Period = TimeSpan.Zero;
                    break;
                case CounterResetPeriodType.Rp12Hour:
                    Period = TimeSpan.FromHours(12);
                    break;
                case CounterResetPeriodType.Rp1Day:
                    Period = TimeSpan.FromDays(1);
                    break;
                case CounterResetPeriodType.Rp7Day:
                    Period = TimeSpan.FromDays(7);
                    break;
                default:
                    // A value outside the enum, such as an integer cast to it, also gets a zero
                    // period, while RpType keeps that value.
                    Period = TimeSpan.Zero;
                    break;
            }
        }
    }

    [Serializable]
    [GardalorSerializable]
    public enum CounterResetPeriodType
    {
        [Description("GUI.Tracker.ZeroTimeSetterPCControl.ResetPeriodNoReset")]
        RpNoReset,

        [Description("GUI.Tracker.ZeroTimeSetterPCControl.ResetPeriod12Hour")]
        Rp12Hour,

        [Description("GUI.Tracker.ZeroTimeSetterPCControl.ResetPeriod1Day")]
        Rp1Day,

        [Description("GUI.Tracker.ZeroTimeSetterPCControl.ResetPeriod7Day")]
        Rp7Day
    }
}
