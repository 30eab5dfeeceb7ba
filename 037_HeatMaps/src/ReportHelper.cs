/*
 * Static helpers for report options: time labels for one day, and the day numbers picked in a
 * day-of-week selection.
 */
using HeatMaps.GUI.Report;
using System;
using System.Collections.Generic;
using System.Linq;

static class ReportHelper
{
    public static IEnumerable<string> GetHalfHourTimes()
    {
        var times = new List<string>();
        var startOffset = new TimeSpan(0, 0, 0);
        var midnight = new DateTime(DateTime.MinValue.Ticks);
        // Forty-eight half-hour steps give 00:00 to 23:30, for example index 3 adds 90 minutes for
        // 01:30; 23:59 is then appended, for 49 labels in all.
        for (int index = 0; index < 48; index++)
        {
            var halfHours = new TimeSpan(0, 30 * index, 0);
            var time = midnight + startOffset.Add(halfHours);
            times.Add(time.ToString("HH:mm"));
        }
        var endOfDay = midnight + TimeSpan.FromMinutes(1439);
        times.Add(endOfDay.ToString("HH:mm"));
        return times;
    }

    public static List<object> GetSelectedDays(SelectableObjectDayOfWeekItems days)
    {
        // Day numbers come back boxed as objects in collection order, and no selection gives an
        // empty list.
        return days.Where(cbObject => cbObject.IsSelected)
                   .Select(cbObject => cbObject.DayOfWeek)
                   .Cast<object>()
                   .ToList();
    }
}
