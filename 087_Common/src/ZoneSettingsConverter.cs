/*
 * Maps the Threshold and CheckInterval enums to plain numbers, a fullness percent and an interval
 * in seconds, with each known member giving the number in its name.
 */
using ShelfFullness.Common;

public static class ZoneSettingsConverter
{
    public static int ThresholdToPercent(Threshold threshold)
    {
        switch (threshold)
        {
            case Threshold.Threshold20:
                return 20;
            case Threshold.Threshold40:
                return 40;
            case Threshold.Threshold60:
                return 60;
            case Threshold.Threshold80:
                return 80;
            // Values outside the enum, such as an integer cast to Threshold, fall back to 40
            // percent, the same as Threshold40.
            default:
                return 40;
        }
    }

    public static int CheckIntervalToSeconds(CheckInterval checkInterval)
    {
        switch (checkInterval)
        {
            case CheckInterval.CheckInterval5Sec:
                return 5;
            case CheckInterval.CheckInterval10Sec:
                return 10;
            case CheckInterval.CheckInterval15Sec:
                return 15;
            case CheckInterval.CheckInterval30Sec:
                return 30;
            case CheckInterval.CheckInterval60Sec:
                return 60;
            // Values outside the enum fall back to 30 seconds, the same as CheckInterval30Sec.
            default:
                return 30;
        }
    }
}
