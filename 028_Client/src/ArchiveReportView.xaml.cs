/*
 * Builds chart rows for an archive shelf report from per-zone report buckets. The builder is
 * created with the report period and the zone list. SelectReportBlock picks a zone and chooses an
 * hourly or daily axis from the period length, and GetChartItems then turns each bucket into a row
 * at that granularity. Each row scales the bucket value into minutes per hour or hours per day,
 * with localized labels and the start times and durations of the bucket's empty intervals, one per
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Localization;
using Strings = Localization.Strings;
using ShelfFullness.Client.GUI.Report;
using ShelfFullness.Common;
using System.Windows.Controls.DataVisualization.Charting;
using System.Text;

internal class ShelfReportBuilder
{
	private static string _hoursAndMinutesFormat = "HH:mm";
	private static string _dateFormat = "dd.MM";


	private readonly List<ZoneDescription> _zones;
	private readonly DateTime _dateFrom;
	private readonly DateTime _dateTo;

	public ShelfReportBuilder( DateTime dateFrom, DateTime dateTo, List<ZoneDescription> zones )
	{
		_dateFrom = dateFrom;
		_dateTo = dateTo;
		_zones = zones;
	}

	public ChannelChartViewModel SelectReportBlock(Guid zoneId)
	{
		// Zones are matched on the inner Zone.Id, not on the description's own Id, and an unknown
		// id ends in an exception rather than a null result.
		var zoneDescription = _zones.FirstOrDefault(zone => zone.Zone.Id == zoneId);
		if (zoneDescription == null)
		{
			throw new NullReferenceException();
		}
		var zone = zoneDescription.Zone;
		var zoneName = zoneDescription.Name;
		var zoneShelfName = zone.Name;
		var zoneShelfThreshold = zone.EmptynessThreshold;
		
		DateTimeIntervalType interval = DateTimeIntervalType.Hours;
		// Only a span longer than 24 hours switches to daily buckets, so exactly 24 hours stays
		// hourly.
		if ((_dateTo - _dateFrom).TotalHours > 24)
		{
			interval = DateTimeIntervalType.Days;
		}

		return new ChannelChartViewModel( zoneName, zoneShelfName, zoneShelfThreshold, interval );
	}
	
	public List<ShelfReportDataItem> GetChartItems( IReadOnlyList<ReportBucket> data, DateTimeIntervalType interval )
	{
		// This is the scale factor into display units: 60 gives minutes per hourly bucket and 24
		// gives hours per daily bucket. Any other interval leaves it at 0.
		var dataLenght = 0;

		if ( interval == DateTimeIntervalType.Hours )
		{
			dataLenght = 60;
		}
		else
		{
			if ( interval == DateTimeIntervalType.Days )
			{
				dataLenght = 24;
			}
		}

		// data must hold at least one bucket, because Max throws on an empty sequence.
		var max = data.Max( dataRec => dataRec.Value );

		return data.Select(dataRec => CreateShelfReportData(dataRec, dataLenght, max)).ToList();
	}

	private ShelfReportDataItem CreateShelfReportData(ReportBucket dataRec, int dataLenght, float max)
	{
		// A bucket without data skips all text building and gets only the scale factor and its
		// local time.
		if (dataRec.NoData)
		{
			return new ShelfReportDataItem(dataLenght, dataRec.Timestamp.ToLocalTime());
		}

		// For example, a daily value of 0.5 becomes 12 hours and an hourly value of 0.25 becomes
		// 15 minutes.
		float value = dataRec.Value * dataLenght;
		DateTime time = dataRec.Timestamp.ToLocalTime();

		string valueText, timeText, timesText, durationText;
		if (dataLenght == 24)
		{
			string hoursAndMinutesText = string.Empty;
			int hours = (int)value;
			// Fractional hours are truncated to whole minutes, and when both parts are zero the
			// label stays empty.
			int minutes = (int)((value - hours) * 60);
			if (hours > 0)
			{
				hoursAndMinutesText = string.Format("{0} {1} ", hours, Strings.GUI.FragmentContainer.HoursLabel);
			}
			if (minutes > 0)
			{
				hoursAndMinutesText += string.Format("{0} {1}", minutes, Strings.GUI.AviConverter.Minutes);
			}
			timeText = time.ToString(_dateFormat);
			valueText = hoursAndMinutesText;
		}
		else
		{
			double minutesCount = Math.Round(value);
			valueText = string.Format("{0} {1}", minutesCount, Strings.GUI.AviConverter.Minutes);
			// Hourly rows are labeled with a closed range such as 10:00 to 10:59.
			DateTime timeTo = time.AddMinutes(59);
			string timeFrom = time.ToString(_hoursAndMinutesFormat);
			string timeToStr = timeTo.ToString(_hoursAndMinutesFormat);
			timeText = string.Format(Strings.Plugins.ShelfFullness.Report.FromTo, timeFrom, timeToStr);
		}

		// Both helpers sort the bucket's sample list in place.
		timesText = ConvertFromEventsIntoTimesText(dataRec.Samples);
		durationText = ConvertFromEventsIntoLengthText(dataRec.Samples);

		return new ShelfReportDataItem(value, dataRec.Timestamp.ToLocalTime(), valueText, timeText, timesText,
			durationText, false);
	}

	private string ConvertFromEventsIntoTimesText(List<EmptyInterval> shelfStateEvents)
	{
		var timesText = new StringBuilder();
		// Sorting newest first and then walking from the end lists the times oldest first, with no
		// newline after the last one.
		shelfStateEvents.Sort(((x, y) => y.GetStartTime().CompareTo(x.GetStartTime())));

		for (int i = shelfStateEvents.Count - 1; i >= 0; i--)
		{
			DateTime timeLocal = shelfStateEvents[i].GetStartTime().ToLocalTime();
			string timeLocalText = timeLocal.ToString(_hoursAndMinutesFormat);

			timesText.Append(timeLocalText);

			if (i != 0)
			{
				timesText.Append(Environment.NewLine);
			}
		}

		return timesText.ToString();
	}

	private string ConvertFromEventsIntoLengthText(List<EmptyInterval> shelfStateEvents)
	{
		int hoursLabelLength = Strings.GUI.FragmentContainer.HoursLabel.Length;
		int minutesLabelLength = Strings.GUI.AviConverter.Minutes.Length;
		var lenghtText = new StringBuilder((hoursLabelLength + minutesLabelLength + 8) * shelfStateEvents.Count);
		shelfStateEvents.Sort(((x, y) => y.GetStartTime().CompareTo(x.GetStartTime())));

		for (int i = shelfStateEvents.Count - 1; i >= 0; i--)
		{
			DateTime timeFrom = shelfStateEvents[i].GetStartTime().ToLocalTime();
			DateTime timeTo = shelfStateEvents[i].GetEndTime().ToLocalTime();
			TimeSpan minutes = timeTo - timeFrom;
			// Durations are rounded to whole minutes before they are split, so 135.4 minutes gives
			// 2 hours and 15 minutes. The minutes part starts with a space, and an interval
			// shorter than half a minute leaves its line empty.
			var minutesRounded = Math.Round(minutes.TotalMinutes);
			var hours = (int)minutesRounded / 60;
			var minutesCount = (int)minutesRounded % 60;

			if (hours > 0)
			{
				lenghtText.Append(string.Format("{0} {1}", hours, Strings.GUI.FragmentContainer.HoursLabel));
			}

			if (minutesCount > 0)
			{
				lenghtText.Append(string.Format(" {0} {1}", minutesCount, Strings.GUI.AviConverter.Minutes));
			}

			if (i != 0)
			{
				lenghtText.Append(Environment.NewLine);
			}
		}

		return lenghtText.ToString();
	}
}
