/*
 * Extension helpers for people-counting report charts. They find the largest in or out count,
 * using aggregated intervals and falling back to raw records when there are none, and turn it into
 * a value-to-pixel scale. They also pick label formats from the aggregation period type and wrap
 * usage records as buckets.
 */
using System.Collections.Generic;
using CommonTools.ScheduledReports;
using Localization;
using Strings = Localization.Strings;
using PeopleCounting.Common;

static class ReportChartHelper
{
	public static double GetValueToPixelRatio(this PeopleCountingScheduledReportData data, int pixels)
	{
		// An empty Intervals list makes the scale come from Records instead.
		var maxCount = data.Intervals.Count > 0 ? data.MaxIntervalCountValue() : data.GetMaxRecordCount();

		// A zero maximum returns ratio 0 instead of dividing by zero, so every bar gets zero
		// height; otherwise 300 pixels with a maximum of 150 gives 2.0 pixels per person.
		if (maxCount == 0) return 0;
		return pixels / (double)maxCount;
	}

	/// <summary>
	/// Максимальное значение входов или выходов среди агрегированных интервалов
	/// </summary>
	public static int MaxIntervalCountValue(this PeopleCountingScheduledReportData data)
	{
		// Starting at 0 means an empty list or all-zero counts yield 0.
		var maxValue = 0;
		foreach (var intervalCountData in data.Intervals)
		{
			if (intervalCountData.InCount > maxValue) maxValue = (int)intervalCountData.InCount;
			if (intervalCountData.OutCount > maxValue) maxValue = (int)intervalCountData.OutCount;
		}
		return maxValue;
	}

	public static string GetDateFormat(this PeopleCountingScheduledReportSettings settings)
	{
		switch (settings.AgregatePeriodType)
		{
			case PeriodType.Minute:
				return "HH:mm";
			case PeriodType.Hour:
				// For en-US the backslash makes the format string treat the hour label's first
				// character as a literal rather than a format specifier.
				return LocalizationManager.Instance.CurrentLanguage.Name == "en-US" ? "H\\" + Strings.GUI.Tracker.MainWindowPC.HourLabel : "H" + Strings.GUI.Tracker.MainWindowPC.HourLabel;
			default:
				return "d MMM";
		}
	}

	public static string GetSecondaryDateFormat(this PeopleCountingScheduledReportSettings settings)
	{
		// Only hour aggregation gets a second label row with day and month; the empty string tells
		// DrawBars to skip that row.
		switch (settings.AgregatePeriodType)
		{
			case PeriodType.Minute:
				return "";
			case PeriodType.Hour:
				return "d MMM";

			default:
				return "";
		}
	}

	public static int GetMaxRecordCount(this PeopleCountingScheduledReportData data)
	{
		var maxValue = 0;
		foreach (var intervalsData in data.Records)
		{
			if (intervalsData.InCount > maxValue) maxValue = (int)intervalsData.InCount;
			if (intervalsData.OutCount > maxValue) maxValue = (int)intervalsData.OutCount;
		}
		return maxValue;
	}

	public static List<CountBucket> ToBuckets(this List<PeopleCountingUsageData> _this)
	{
		var intervalsData = new List<CountBucket>();

		foreach (var personFlow in _this)
		{
			// Start and end are both set to the record's period end, and occupancy is 0.
			var intervalData = new CountBucket(personFlow.PeriodEnd, personFlow.PeriodEnd, personFlow.InCount, personFlow.OutCount, 0L);
			intervalsData.Add(intervalData);
		}

		return intervalsData;
	}
}
