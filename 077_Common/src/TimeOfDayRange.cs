/*
 * Holds a daily time window whose dates are ignored, since both ends are moved onto the day of
 * DateTime.MinValue.
 */
using System;

public class TimeOfDayRange
{
    public DateTime StartTime;

    public DateTime EndTime;

    public bool IsEnabled;

    public TimeOfDayRange()
    {
        IsEnabled = false;
    }

    public DateTime GetStartTimeOfDay()
    {
        DateTime baseDate = DateTime.MinValue;
        return baseDate.AddTicks(StartTime.TimeOfDay.Ticks);
    }

    public DateTime GetEndTimeOfDay()
    {
        DateTime baseDate = DateTime.MinValue;
        DateTime endTime = baseDate.AddTicks(EndTime.TimeOfDay.Ticks);
        // An end at midnight becomes the next day, so a 22:00–00:00 window ends after it starts.
        if (endTime == DateTime.MinValue)
        {
            baseDate = DateTime.MinValue;
            endTime = baseDate.AddDays(1);
        }
        return endTime;
    }
}
