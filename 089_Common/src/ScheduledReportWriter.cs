/*
 * Builds one HTML table report per channel from people-counting interval data.
 * GetReportPresentation turns each channel's intervals into records through
 * CountBucket.ToCountRecord and passes them to GenerateReportAsTxt. That method looks up the
 * channel name, writes a header with period totals that also opens the table, and then appends the
 * data rows. Rows are grouped by local calendar day, with one date cell per day spanning that
 * day's rows, and their shading alternates across the whole table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gardalor.Archiving;
using Gardalor.ScheduledReports;
using Strings = Localization.Strings;

internal class ScheduledReportWriter
{
    /// <summary>
    /// The form is fixed to an HTML table whatever the settings hold.
    /// </summary>
    public ScheduledReportType ScheduledReportForm => ScheduledReportType.HtmlTable;
    /// <summary>
    /// One string per entry, in input order; an empty input gives an empty list.
    /// </summary>
    public List<string> GetReportPresentation(IScheduledReportSettings settings,
        List<PeopleCountingScheduledReportData> scheduledReportDates, IArchiveEventsReader archiveEventsReader)
    {
        return scheduledReportDates
            .Select(t => GenerateReportAsTxt(
                t.Intervals.Select(rec => CountBucket.ToCountRecord(rec)).ToList(), settings, t.ChannelId,
                archiveEventsReader)).ToList();
    }

    public string GetDescription(IScheduledReportSettings settings)
    {
        return ReportTextBuilder.GetSummary(settings, Strings.Tracker.Plugins.PCCountingPluginName);
    }

    private static string GenerateReportAsTxt(IReadOnlyCollection<PeopleCountingUsageData> records, IScheduledReportSettings settings,
        Guid channelId, IArchiveEventsReader archiveEventsReader)
    {
        // The capacity is only a starting estimate of 100 characters per record; the builder grows
        // past it as needed.
        var reportText = new StringBuilder(CharsPerRecord * records.Count);
        // The channel list is read again for every report string, since this runs once per channel
        // entry.
        var channels = archiveEventsReader.GetChannels(null);
        // Find returns null when no channel has this id, so the name is left empty, as in the
        // other report forms.
        var channelName = channels.Find(ch => ch.Id == channelId)?.Name ?? string.Empty;
        // The order matters: the header opens the table element and writes its title row, and
        // BuildReportTable only appends rows and closes the table.
        BuildReportHeader(records, settings, reportText, channelName);
        BuildReportTable(records, reportText);
        return reportText.ToString();
    }

    /// <summary>
    /// Opening tag for title cells, with the same background as the title row.
    /// </summary>
    private static readonly string CellTitleMod = string.Format("<td bgcolor={0} style=\"padding: 4px 12px; border: 2px solid {1}\">", ReportColors.HeaderBackground(), ReportColors.CellBorder());
    /// <summary>
    /// Left without its closing '&gt;' so each data cell can add its own bgcolor attribute before
    /// closing the tag.
    /// </summary>
    private static readonly string CellOpenPrefix = string.Format("<td style=\"padding: 4px 12px; border: 2px solid {0}\"", ReportColors.CellBorder());

    private const int CharsPerRecord = 100;
    private static readonly string FromText = Strings.Plugins.PeopleCounting.GUI.Report.FromLower;
    private static readonly string ToText = Strings.Plugins.PeopleCounting.GUI.Report.ToLower;
    private static readonly string OutText = Strings.Tracker.AutoSave.Out;
    private static readonly string InText = Strings.Tracker.AutoSave.In;
    private static readonly string TotalText = Strings.Plugins.PeopleCounting.GUI.Report.Total;
    private const string CellClose = "</td>";
    private const string RowClose = "</tr>";


    //Providing total in/out count
    private static void BuildReportHeader(IEnumerable<PeopleCountingUsageData> records, IScheduledReportSettings settings, StringBuilder reportText, string channelName)
    {
        // The bucket spans the settings period rather than the records' own times; only its counts
        // are printed below.
        var totalInOut = new CountBucket
        {
            StartTime = settings.Period.StartTimeUtc,
            EndTime = settings.Period.EndTimeUtc,
            InCount = 0L,
            OutCount = 0L
        };

        // Sums every record, so with no records both totals print as 0; records with 3/2 and 5/1
        // give In 8 and Out 3.
        foreach (var record in records)
        {
            totalInOut.InCount += record.InCount;
            totalInOut.OutCount += record.OutCount;
        }

        reportText.AppendLine("<font face=\"Open Sans\" color=\"black\">");
        reportText.AppendLine(string.Format("<b>{0}</b><br>", channelName));
        reportText.AppendLine(string.Format("{0} {1}: <b>{2}</b><br>", InText, TotalText, totalInOut.InCount));
        reportText.AppendLine(string.Format("{0} {1}: <b>{2}</b><p>", OutText, TotalText, totalInOut.OutCount));
        reportText.Append("</font>");
        reportText.AppendLine(string.Format("<table cellspacing=0 style=\"border-collapse: collapse; border: 3px solid {0}; font-family : Open Sans\">", ReportColors.TableBorder()));
        // Title row of five columns: Date, From, To, In, Out, the same order in which
        // BuildReportTable writes the data cells.
        reportText.Append(string.Format("<tr bgcolor={0} style=\"color:white\">", ReportColors.HeaderBackground()));
        reportText.AppendLine(string.Format("{0}{1}{2}", CellTitleMod, Strings.Tracker.AutoSave.Date, CellClose) +
            string.Format("{0}{1}{2}", CellTitleMod, FromText, CellClose) +
            string.Format("{0}{1}{2}", CellTitleMod, ToText, CellClose) +
            string.Format("{0}{1}{2}", CellTitleMod, InText, CellClose) +
            string.Format("{0}{1}{2}", CellTitleMod, OutText, CellClose) +
            string.Format("{0}", RowClose));
    }

    private static void BuildReportTable(IEnumerable<PeopleCountingUsageData> records, StringBuilder reportText)
    {
        //One day can contains records from another days
        var recordsForEachDay = GroupRecordsByDay(records);

        // Shading alternates per row across the whole table and is not reset at each new day; the
        // first row is light.
        bool lightRecord = true;
        foreach (var day in recordsForEachDay)
        {
            for (var i = 0; i < day.Value.Count; i++)
            {
                var record = day.Value[i];

                var CellTdModTr = lightRecord
                    ? ReportColors.LightRow()
                    : ReportColors.DarkRow();

                // The date cell is always light, whatever the row's shading.
                var bgcolorStroke = ReportColors.LightRow();

                // Only the first row of a day gets the date cell, with rowspan equal to that day's
                // record count, so a day with 3 records gets rowspan="3"; the day's other rows
                // omit it so their cells line up under the right columns.
                var strType = i == 0
                    ? string.Format("<td bgcolor={0} style=\"padding: 4px 12px; vertical-align:top; border: 2px solid {1}\" rowspan=\"{2}\">{3:d}{4}",
                        bgcolorStroke,
                        ReportColors.CellBorder(),
                        day.Value.Count,
                        day.Key, CellClose)
                    : "";
                reportText.Append("<tr>" + strType);

                // Times use the long time format, and the end is shown one second before
                // PeriodEnd, so a 10:00 to 11:00 interval prints 10:00:00 and 10:59:59.
                reportText.Append(string.Format("{0} bgcolor={1}>{2:T}{3}",
                        CellOpenPrefix,
                        CellTdModTr,
                        record.PeriodStart.ToLocalTime(),
                        CellClose) +
                    string.Format("{0} bgcolor={1}>{2:T}{3}",
                        CellOpenPrefix,
                        CellTdModTr,
                        (record.PeriodEnd - TimeSpan.FromSeconds(1)).ToLocalTime(),
                        CellClose));

                // The In and Out cells finish the row, and AppendLine puts each row on its own
                // line.
                reportText.AppendLine(string.Format("{0} bgcolor={1}>{2}{3}",
                        CellOpenPrefix,
                        CellTdModTr,
                        record.InCount,
                        CellClose) +

                    string.Format("{0} bgcolor={1}>{2}{3}",
                        CellOpenPrefix,
                        CellTdModTr,
                        record.OutCount,
                        CellClose) +

                    RowClose);
                lightRecord = !lightRecord;
            }
        }
        // Closes the table opened in BuildReportHeader.
        reportText.AppendLine("</table>");
    }
    /// <summary>
    /// Collision of records from another day - calculate statistics based on record day
    /// </summary>
    /// <returns><Day, Statistics of day></returns>
    private static Dictionary<DateTime, List<PeopleCountingUsageData>> GroupRecordsByDay(IEnumerable<PeopleCountingUsageData> records)
    {
        // Keyed by the local date of each record's start, so a record crossing midnight stays
        // under the day it began.
        var countForEachDay = new Dictionary<DateTime, List<PeopleCountingUsageData>>();

        foreach (var record in records)
        {
            var currentDate = record.PeriodStart.ToLocalTime().Date;
            // The copy carries both times converted to local time, matching the local day used as
            // its key.
            var currentRecord = new PeopleCountingUsageData(
                record.PeriodStart.ToLocalTime(),
                record.PeriodEnd.ToLocalTime(),
                record.InCount,
                record.OutCount);
            // Within a day, records keep their input order.
            if (countForEachDay.ContainsKey(currentDate))
                countForEachDay[currentDate].Add(currentRecord);
            else
                countForEachDay[currentDate] = new List<PeopleCountingUsageData>() { currentRecord };
        }

        return countForEachDay;
    }
}
