/*
 * Turns queue-count events into chart points. ParseQueueCounts reads per-rule counts from an event
 * comment, and AddCounterValue appends a timestamped count to one channel's history.
 * PadSeriesToRange adds zero points at the report range ends. CreateTimeBins and BuildSeriesItems
 * then group that history into time bins, keeping the largest count in each bin. GetBinInterval
 * picks the bin width from the range length, and GetIntervalType with GetIntervalValue turn a
 * width into an axis unit and step. Bin boundaries are local times and are compared with history
 * timestamps regardless of DateTime.Kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.DataVisualization.Charting;
using Localization;
using QueueCounter.Client.GUI.Report;

internal static class QueueReportHelpers
{
    /// <summary>
    /// Splits the comment on ';' and skips pieces that lack exactly one ':'. For an id that matches
    /// some channel's ZoneMaxAllowedCount, the text before any '/' becomes the count; negative
    /// counts are skipped and only the first occurrence of an id is kept. Example: with a channel
    /// whose ZoneMaxAllowedCount is 3, "3:5/2;3:7;x" gives {3: 5}. A piece that fails to convert is
    /// logged and dropped.
    /// </summary>
    public static Dictionary<int, int> ParseQueueCounts(string eventComment, List<ChannelDescription> ruleMsgs)
    {
        var parsedEvComment = new Dictionary<int, int>();
        var rules = eventComment.Split(';');

        foreach (var rule in rules)
        {
            var ruleParts = rule.Split(':');
            if (ruleParts.Length != 2) continue;
            try
            {
                var ruleId = Convert.ToInt32(ruleParts[0]);
                var regionsIndex = 0;
                if (ruleMsgs.Any(entry => entry.ZoneMaxAllowedCount == ruleId))
                {
                    var ruleIdStr = ruleParts[1].Split('/');
                    if (Convert.ToInt32(ruleIdStr[0]) < 0) continue;
                    if (ruleIdStr.Length > 0) regionsIndex = Convert.ToInt32(ruleIdStr[0]);
                    if (!parsedEvComment.ContainsKey(ruleId))
                    {
                        parsedEvComment.Add(ruleId, regionsIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                PluginLogger.LogException2(ex, @"QueueCounterReport:ParseEvComment");
            }
        }

        return parsedEvComment;
    }

    /// <summary>
    /// Appends the point only to the history at index ruIndex, and only when the channel at that
    /// index has Id objId; otherwise nothing is added. The dictionary must already hold an entry
    /// for that index.
    /// </summary>
    public static void AddCounterValue(Guid objId, int ruIndex, DateTime dateTime, int count,
        List<ChannelDescription> ruleMsgs, Dictionary<int, CountHistory> queueNumbersSeriesItem)
    {
        for (var i = 0; i < ruleMsgs.Count; i++)
        {
            var ruleMsg = ruleMsgs[i];
            if (objId != ruleMsg.Id || ruIndex != i) continue;
            var binAmount = new KeyValuePair<DateTime, int>(dateTime, count);
            queueNumbersSeriesItem[i].History.Add(binAmount);
            return;
        }
    }

    public static CountHistory PadSeriesToRange(DateTime minTime, DateTime maxTime,
        CountHistory values)
    {
        var newValues = new CountHistory();

        // These sentinels lie one year after and before now, so any real timestamp replaces them.
        // With an empty history both remain, and both padding points are added.
        var seriesMinTime = DateTime.UtcNow.AddYears(1);
        var seriesMaxTime = DateTime.UtcNow.AddYears(-1);

        var minTimeLocal = minTime.ToLocalTime();
        var maxTimeLocal = maxTime.ToLocalTime();

        foreach (var pair in values.History)
        {
            var dateTime = pair.Key;
            if (dateTime < seriesMinTime) seriesMinTime = dateTime;
            if (dateTime > seriesMaxTime) seriesMaxTime = dateTime;
        }

        // Zero points mark a range end only where the data does not already reach it, and they go
        // before the data, so the result is not in time order. Example: a range of 10:00–11:00
        // with data at 10:20 and 10:40 gives [10:00→0, 11:00→0, 10:20, 10:40].
        if (seriesMinTime > minTimeLocal)
            newValues.History.Add(new KeyValuePair<DateTime, int>(minTimeLocal, 0));

        if (seriesMaxTime < maxTimeLocal)
            newValues.History.Add(new KeyValuePair<DateTime, int>(maxTimeLocal, 0));

        newValues.History.AddRange(values.History);

        return newValues;
    }

    /// <summary>
    /// Tests the span's whole days, then its hours, then its minutes, so longer ranges get wider
    /// bins. Examples: 3 days gives 1 hour; 10 hours gives 10 minutes; 90 minutes (Hours = 1) gives
    /// 1 minute; 2 minutes gives 1 second; anything under a minute gives 1 second.
    /// </summary>
    public static TimeSpan GetBinInterval(DateTime min, DateTime max)
    {
        var per = max - min;

        if (per.Days > 84) return new TimeSpan(7, 0, 0, 0);
        if (per.Days > 28) return new TimeSpan(1, 0, 0, 0);
        if (per.Days > 5) return new TimeSpan(2, 0, 0);
        if (per.Days != 0) return new TimeSpan(1, 0, 0);
        if (per.Hours >= 12) return new TimeSpan(1, 0, 0);
        if (per.Hours > 6) return new TimeSpan(0, 10, 0);
        if (per.Hours > 2) return new TimeSpan(0, 5, 0);
        if (per.Hours != 0) return new TimeSpan(0, 1, 0);
        if (per.Minutes > 3) return new TimeSpan(0, 1, 0);
        if (per.Minutes != 0) return new TimeSpan(0, 0, 1);

        return new TimeSpan(0, 0, 1);
    }

    /// <summary>
    /// Picks the largest non-zero component and ignores the smaller ones, so 1 day 2 hours gives
    /// Days. Seven or more days give Weeks.
    /// </summary>
    public static DateTimeIntervalType GetIntervalType(TimeSpan duration)
    {
        if (duration.Days >= 7) return DateTimeIntervalType.Weeks;
        if (duration.Days != 0) return DateTimeIntervalType.Days;
        if (duration.Hours != 0) return DateTimeIntervalType.Hours;
        if (duration.Minutes != 0) return DateTimeIntervalType.Minutes;
        return DateTimeIntervalType.Seconds;
    }

    /// <summary>
    /// Returns the component that matches the unit, so together with GetIntervalType, 2 hours
    /// yields (Hours, 2) and 14 days yields (Weeks, 2). Any other unit throws.
    /// </summary>
    public static int GetIntervalValue(TimeSpan duration, DateTimeIntervalType type)
    {
        switch (type)
        {
            case DateTimeIntervalType.Seconds:
                return duration.Seconds;
            case DateTimeIntervalType.Minutes:
                return duration.Minutes;
            case DateTimeIntervalType.Hours:
                return duration.Hours;
            case DateTimeIntervalType.Days:
                return duration.Days;
            case DateTimeIntervalType.Weeks:
                return duration.Days / 7;
        }

        throw new ArgumentOutOfRangeException(nameof(type), type, null);
    }

    /// <summary>
    /// Steps from min by the bin width while still below max, then adds max itself. The last bin
    /// may therefore be shorter, and when max is not after min the list holds only max. Example:
    /// 10:00 to 10:30 uses 1-minute steps and gives 31 boundaries, 10:00, 10:01 … 10:30, each
    /// converted to local time.
    /// </summary>
    public static List<DateTime> CreateTimeBins(DateTime min, DateTime max)
    {
        var binSize = GetBinInterval(min, max);
        var binStartElement = min;
        var bins = new List<DateTime>();
        while (binStartElement < max)
        {
            bins.Add(binStartElement.ToLocalTime());
            binStartElement += binSize;
        }

        bins.Add(max.ToLocalTime());
        return bins;
    }

    public static IReadOnlyList<SeriesItem> BuildSeriesItems(IReadOnlyList<DateTime> bins, CountHistory data,
        string ruleMsg, string regions)
    {
        var result = new List<SeriesItem>(bins.Count);

        var densedData = new Dictionary<DateTime, SeriesItem>();

        // Each point goes to the first bin that encloses it, so a value on a shared boundary
        // belongs to the earlier bin. Points in the same bin keep only the largest count, and on a
        // tie the first point stays. The item is placed at the bin's middle and carries the bin's
        // start and end. A point outside the first and last boundary throws.
        foreach (var kvp in data.History)
        {
            var bin = GetBinForDataPoint(bins, kvp.Key);
            if (bin == null) throw new ArgumentOutOfRangeException(nameof(bins), $"Value {kvp.Key:O} doesn't fit into bins.");

            var time = bin.middle;

            if (densedData.ContainsKey(time))
            {
                if (kvp.Value <= densedData[time].Count) continue;
                var seriesItem = new SeriesItem(time, kvp.Value, bin.start, bin.end,
                    ruleMsg, regions);
                densedData[time] = seriesItem;
            }
            else
            {
                var seriesItem = new SeriesItem(time, kvp.Value, bin.start, bin.end,
                    ruleMsg, regions);
                densedData.Add(time, seriesItem);
            }
        }

        result.AddRange(densedData.Values);

        return result;
    }

    public static IReadOnlyList<SeriesItem> CopySeriesItems(IReadOnlyList<SeriesItem> data)
    {
        var filteredData = new List<SeriesItem>(data.Count);
        foreach (var nonzeroSeriesItem in data)
        {
        }

        return filteredData;
    }
    
    /// <summary>
    /// Returns the bin containing the specified value. intervals must be a sorted
    /// array of non-overlapping bins. Returns null if the value doesn't fit in
    /// any bin
    /// </summary>
    private static TimeWindow? GetBinForDataPoint(IReadOnlyList<DateTime> intervals, DateTime value)
    {
        // Both ends are inclusive and the first match wins. With a single boundary the loop never
        // runs, and null is returned.
        var lowerBound = intervals[0];

        for (var i = 1; i < intervals.Count; i++)
        {
            var upperBound = intervals[i];
            if (value <= upperBound && value >= lowerBound)
                return new TimeWindow(lowerBound, upperBound);
            lowerBound = upperBound;
        }

        return null;
    }
}
