/*
 * Holds activity timelines for a report period, grouped by camera and then by zone, and sums their
 * active time. The constructor creates an empty timeline for each mark, keyed first by the mark's
 * Id and then by its GroupId, and CalculateDuration reads the ranges those timelines hold.
 */
using System;
using System.Collections.Generic;

public class ActivityData
{
    public DateTime StartDate;

    public DateTime EndDate;

    public Dictionary<Guid, Dictionary<Guid, ZoneActivityTimeline>> Cameras;

    public ActivityData(List<ActivityZoneInfo> marks, DateTime startDate, DateTime endDate)
    {
        this.StartDate = startDate;
        this.EndDate = endDate;
        this.Cameras = new Dictionary<Guid, Dictionary<Guid, ZoneActivityTimeline>>();
        for (int i = 0; i < marks.Count; i++)
        {
            var zd = new ZoneActivityTimeline()
            {
                ZoneName = marks[i].Name
            };
            // A repeated Id and GroupId pair replaces the earlier timeline, so the last such
            // mark's name is kept.
            if (!this.Cameras.ContainsKey(marks[i].Id)) this.Cameras[marks[i].Id] = new Dictionary<Guid, ZoneActivityTimeline>();

            this.Cameras[marks[i].Id][marks[i].GroupId] = zd;
        }
    }

    public TimeSpan CalculateDuration(Guid cameraId, Guid zoneId, DateTime? from, DateTime? to)
    {
        TimeSpan activitySum = TimeSpan.Zero;
        var list = this.Cameras[cameraId][zoneId].ActiveRanges;
        foreach (var item in list)
        {
            // An EndTime of DateTime.MaxValue marks a range that is still open, so it is counted
            // up to the given end time.
            if (item.EndTime == DateTime.MaxValue)
            {
                activitySum += (to - item.StartTime).Value;
            }
            else
            {
                activitySum += item.EndTime - item.StartTime;
            }
        }

        return activitySum;
    }
}
