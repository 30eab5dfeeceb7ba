/*
 * Turns a zone's activity events into merged activity periods and holds the chart points later
 * drawn for them. Each event is appended to Events, and UpdateSegments is then called to fold that
 * newest event into Activities. The report builder later fills ChartPoints from Activities. An
 * IsRunning value of true marks a period that later events will not extend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Analysis.ActivityMonitoring;
using ActivityMonitoring.Common;

internal class ActivityMonitoringDataContext
{
    public string Title;

    public List<DateTime> StartTimes { get; set; }
    public List<DateTime> EndTimes { get; set; }

    public List<ActivityEvent> Events { get; set; }
    public List<ActivityPeriod> Activities;

    public List<KeyValuePair<DateTime, int>> ChartPoints { get; set; }

    public ActivityMonitoringDataContext()
    {
        StartTimes = new List<DateTime>();
        EndTimes = new List<DateTime>();
        Events = new List<ActivityEvent>();
        Activities = new List<ActivityPeriod>();
        ChartPoints = new List<KeyValuePair<DateTime, int>>();
    }

    /// <summary>
    /// Looks only at the newest event, so it must run once after every Events.Add. A gap of 120
    /// seconds or more starts a new period. Example: Active events at 10:00:00 and 10:00:30 give
    /// one period 10:00:00–10:00:30. An inactive event at 10:01:00 extends it to 10:01:00 and
    /// closes it. An Active event at 10:01:20 then opens a new period.
    /// </summary>
    public void UpdateSegments()
    {
        if (Events.Count == 0) return;

        ActivityEvent added = Events[Events.Count - 1];

        if (added.ActMonActivity == Activity.Active)
        {
            if (Activities.Count == 0)
            {
                Activities.Add(new ActivityPeriod()
                {
                    StartTime = added.EventTime,
                    EndTime = added.EventTime
                });
            }
            else
            {
                // A non-empty Activities list means an earlier Active event exists, so at least
                // two events are present here.
                ActivityEvent previous = Events[Events.Count - 2];

                if ((added.EventTime - previous.EventTime).TotalSeconds >= 120)
                {
                    Activities.Last().IsRunning = true;
                    Activities.Add(new ActivityPeriod()
                    {
                        StartTime = added.EventTime,
                        EndTime = added.EventTime,
                        IsRunning = false
                    });
                }
                else
                {
                    ActivityPeriod lastActivity = Activities.Last();
                    if (!lastActivity.IsRunning)
                    {
                        lastActivity.EndTime = added.EventTime;
                    }
                    else
                    {
                        Activities.Add(new ActivityPeriod()
                        {
                            StartTime = added.EventTime,
                            EndTime = added.EventTime,
                            IsRunning = false
                        });
                    }
                }
            }
        }

        else
        {
            if (Activities.Count > 0)
            {
                ActivityPeriod lastActivity = Activities.Last();
                if (lastActivity.IsRunning == false)
                {
                    // An inactive event within 120 seconds of the open period's end still counts
                    // toward that period; a later one only closes it.
                    if ((added.EventTime - lastActivity.EndTime).TotalSeconds < 120)
                        lastActivity.EndTime = added.EventTime;
                }
                lastActivity.IsRunning = true;
            }
        }
    }
}
