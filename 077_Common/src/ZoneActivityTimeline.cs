/*
 * Holds one zone's activity changes and folds them into active time ranges, along with the chart
 * points that ActivityTimelineBuilder fills from those ranges. RecordActivity is meant to be
 * called after each change is appended, and it updates the ranges from that latest change alone
 * using a 120-second gap rule. A range whose IsEnabled is false is still open and may be extended;
 * true marks it closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ActivityMonitoring.Common;

public class ZoneActivityTimeline
{
    public string ZoneName;
    
    public List<DateTime> RangeStarts { get; set; }
    public List<DateTime> RangeEnds { get; set; }
    
    public List<ActivityChange> ActivityChanges { get; set; }
    public List<TimeOfDayRange> ActiveRanges;
    
    public List<KeyValuePair<DateTime, int>> ChartPoints { get; set; }

    public ZoneActivityTimeline()
    {
        RangeStarts = new List<DateTime>();
        RangeEnds = new List<DateTime>();
        ActivityChanges = new List<ActivityChange>();
        ActiveRanges = new List<TimeOfDayRange>();
        ChartPoints = new List<KeyValuePair<DateTime, int>>();
    }

    /// <summary>
    /// Example: Active at 10:00:00 opens a range, and Active at 10:01:00 extends it. Inactive at
    /// 10:02:30, within 120 s of the range end, sets the end and closes the range. Active at
    /// 10:05:00, 150 s after the previous change, starts a new range.
    /// </summary>
    public void RecordActivity()
    {
        if (ActivityChanges.Count == 0) return;
        ActivityChange pItem = ActivityChanges[ActivityChanges.Count - 1];
        if (pItem.State == Activity.Active)
        {
            if (ActiveRanges.Count == 0)
            {
                ActiveRanges.Add(new TimeOfDayRange { StartTime = pItem.Time, EndTime = pItem.Time });
            }
            else
            {
                // Indexing Count - 2 works because a range exists only after an earlier Active
                // change, so at least two changes are present when calls follow each Add.
                ActivityChange pLastItem = ActivityChanges[ActivityChanges.Count - 2];
                if ((pItem.Time - pLastItem.Time).TotalSeconds >= 120)
                {
                    TimeOfDayRange pLastLaItem = ActiveRanges.Last();
                    pLastLaItem.IsEnabled = true;
                    ActiveRanges.Add(new TimeOfDayRange { StartTime = pItem.Time, EndTime = pItem.Time, IsEnabled = false });
                }
                else
                {
                    TimeOfDayRange zLast = ActiveRanges.Last();
                    if (!zLast.IsEnabled)
                    {
                        zLast.EndTime = pItem.Time;
                    }
                    else
                    {
                        ActiveRanges.Add(new TimeOfDayRange { StartTime = pItem.Time, EndTime = pItem.Time, IsEnabled = false });
                    }
                }
            }
        }
        else
        {
            // LowActive and Inactive both close the last range; a change 120 s or more after its
            // end closes it without extending it.
            if (ActiveRanges.Count > 0)
            {
                TimeOfDayRange zLast = ActiveRanges.Last();
                if (!zLast.IsEnabled)
                {
                    if ((pItem.Time - zLast.EndTime).TotalSeconds < 120)
                        zLast.EndTime = pItem.Time;
                }
                zLast.IsEnabled = true;
            }
        }
    }
}
