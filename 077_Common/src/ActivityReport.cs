/*
 * Builds an OfficeOpenXml workbook with one worksheet of activity periods and one of inactivity
 * periods, each row naming a camera and zone. Each zone's active ranges are turned into local
 * time, cut at every midnight and clipped to the report's daily time-of-day intervals to give the
 * activity rows. The inactivity rows are the report window, cut into days and clipped the same
 * way, with every activity range subtracted. Row counters passed by reference keep each sheet's
 * rows continuous across zones and cameras.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Localization;
using Strings = Localization.Strings;
using OfficeOpenXml;

public class ActivityReport
{
    private readonly ActivityData eventData;

    private readonly List<Gardalor.Archiving.RawChannelInfo> channelInfos;

    /// <summary>
    /// Kept as passed in so the title can list the intervals, and null here leaves the title with
    /// the date range only.
    /// </summary>
    private readonly List<Gardalor.Action_.TimeInterval> originalIntervals;

    /// <summary>
    /// Interval bounds are read as tick offsets from midnight (GetIntersectedPeriod adds their
    /// Ticks to a date), so each interval applies to every day of the report.
    /// </summary>
    private List<Gardalor.Action_.TimeInterval> intervals;

    public ActivityReport(ActivityData data, List<Gardalor.Archiving.RawChannelInfo> channelInfos, List<Gardalor.Action_.TimeInterval> intervals = null)
    {
        if (data == null) throw new ArgumentNullException("data");
        this.eventData = data;
        this.channelInfos = channelInfos;
        this.originalIntervals = intervals;
        // DateTime.MinValue has 0 ticks, so the default interval runs from 0 to one day of ticks,
        // which covers the whole of each day and clips nothing.
        if (intervals == null || !intervals.Any())
        {
            // create full time interval (all DateTime are possible)
            this.intervals = new List<Gardalor.Action_.TimeInterval>
            {
                new Gardalor.Action_.TimeInterval(DateTime.MinValue, DateTime.MinValue.AddDays(1))
            };
        }
        else
        {
            this.intervals = new TimeIntervalNormalizer(intervals).GetNormalizedIntervals();
        }
    }

    public void SaveReport(string path)
    {
        FileInfo newFile = new FileInfo(path);
        // Deleting first makes the package start from an empty workbook instead of opening the old
        // file, and the new FileInfo no longer reports the deleted file.
        if (newFile.Exists)
        {
            newFile.Delete();
            newFile = new FileInfo(path);
        }

        using (ExcelPackage pack = new ExcelPackage(newFile))
        {
            FillWorkbook(pack);

            pack.Workbook.Properties.Title = "Activity monitor report";
            pack.Workbook.Properties.Author = "Example Vision";
            pack.Workbook.Properties.Company = "Example Systems Ltd.";
            pack.Save();
        }
    }

    public void FillWorkbook(ExcelPackage package)
    {
        ExcelWorkbook wb = package.Workbook;
        DateTime from = eventData.StartDate;
        DateTime to = eventData.EndDate;

        // worksheet for activity periods
        var activityWS = wb.Worksheets.Add(Strings.Plugins.ActivityMonitoring.XLSRepWSTitle);

        // worksheet for inactivity periods
        var inactivityWS = wb.Worksheets.Add(Strings.Plugins.ActivityMonitoring.XLSRepInactivity);

        AddReportTitle(activityWS, from, to, true);
        AddReportTitle(inactivityWS, from, to, false);

        // Rows 1 and 2 hold the title and column captions, so data starts at row 3 on both sheets.
        int currentRowNum = 3;
        int currentRowNumInact = 3;

        foreach (var camera in eventData.Cameras.Keys)
        {
            string cameraName = channelInfos
                   .Find(c => c.Id == camera).Name;
            ProcessCamera(camera, cameraName, activityWS, inactivityWS, ref currentRowNum, ref currentRowNumInact);
        }

        foreach (var ws in wb.Worksheets)
        {
            // &A is the Excel header code for the sheet name, so each sheet's first printed page
            // is headed by its title.
            ws.HeaderFooter.FirstHeader.CenteredText = "&A";
            ws.Cells.AutoFitColumns(0);
        }
    }

    /// <summary>
    /// Overlap test that counts shared endpoints, for example 10:00–12:00 against 12:00–14:00
    /// counts. With start true it compares the period's GetStartTimeOfDay and GetEndTimeOfDay
    /// values, as done against the daily intervals, and with false it compares the real StartTime
    /// and EndTime, as Merge needs.
    /// </summary>
    private static bool InPeriod(TimeOfDayRange period, DateTime from, DateTime to, bool start = true)
    {
        DateTime periodInit = start ? period.GetStartTimeOfDay() : period.StartTime;
        DateTime periodFinish = start ? period.GetEndTimeOfDay() : period.EndTime;
        // init inside
        if (periodInit >= from && periodInit <= to) return true;
        // finish inside
        if (periodFinish >= from && periodFinish <= to) return true;
        // period outside
        if (periodInit <= from && periodFinish >= to) return true;

        return false;
    }

    // Intersect the interval and the period
    private static TimeOfDayRange GetIntersectedPeriod(TimeOfDayRange period, Gardalor.Action_.TimeInterval timeInterval)
    {
        var p1 = period.GetStartTimeOfDay();
        var p2 = period.GetEndTimeOfDay();

        // Both bounds are built on StartTime.Date, which works because every caller passes periods
        // already cut at midnight. Example: 09:00–17:00 on day D with interval 10:00–12:00 gives D
        // 10:00–D 12:00, and with interval 08:00–18:00 it stays 09:00–17:00.
        DateTime start = p1 < timeInterval.TimeFrom
                ? period.StartTime.Date.AddTicks(timeInterval.TimeFrom.Ticks)
                : period.StartTime,
                end = p2 > timeInterval.TimeTo
                ? period.StartTime.Date.AddTicks(timeInterval.TimeTo.Ticks)
                : period.EndTime;

        return new TimeOfDayRange()
        {
            StartTime = start,
            EndTime = end
        };
    }

    private static IEnumerable<TimeOfDayRange> SplitPeriodsIfDayChanged(IEnumerable<TimeOfDayRange> list)
    {
        // Works on new local-time copies, so the zone's stored ActiveRanges stay unchanged.
        List<TimeOfDayRange> splited = list.Select(y => new TimeOfDayRange()
        {
            StartTime = y.StartTime.ToLocalTime(),
            EndTime = y.EndTime.ToLocalTime()
        }).ToList();
        for (int i = 0; i < splited.Count; i++)
        {
            var el = splited[i];
            // Example: 22:00 on day 1 to 03:00 on day 3 becomes d1 22:00–d2 00:00, d2 00:00–d3
            // 00:00 and d3 00:00–03:00, and a range ending exactly at midnight leaves a
            // zero-length piece that GroupSPByDateDifference drops.
            if (el.StartTime.Date == el.EndTime.Date) continue;

            // The first half replaces the original at index i, and the second half goes right
            // after it. The loop then moves on to the second half, so a period covering more than
            // one midnight is split again at each midnight.
            splited.Remove(el);
            splited.Insert(i, new TimeOfDayRange()
            {
                StartTime = el.StartTime,
                EndTime = el.StartTime.Date.AddDays(1)
            });
            i++;
            splited.Insert(i--, new TimeOfDayRange()
            {
                StartTime = el.StartTime.Date.AddDays(1),
                EndTime = el.EndTime
            });
        }

        return splited;
    }

    /// <summary>
    /// Columns 3 and 4 both hold the start time, shown as a date and as a time of day, and the
    /// caller's row counter advances by one per range.
    /// </summary>
    private static void AddRows(string camera, string zone, IEnumerable<TimeOfDayRange> list, ExcelWorksheet wsheet, ref int row)
    {
        foreach (var item in list)
        {
            wsheet.Cells[row, 1].Value = camera;
            wsheet.Cells[row, 2].Value = zone;
            DateTime start = item.StartTime.ToLocalTime();
            wsheet.Cells[row, 3].Style.Numberformat.Format = @"dd.mm.yyyy";
            wsheet.Cells[row, 3].Value = start;
            wsheet.Cells[row, 4].Style.Numberformat.Format = @"hh:mm:ss";
            wsheet.Cells[row, 4].Value = start;
            // An open range has no end, so the end and duration columns show a dash.
            if (item.EndTime == DateTime.MaxValue)
            {
                wsheet.Cells[row, 5].Value = @"-";
                wsheet.Cells[row, 6].Value = @"-";
            }
            else
            {
                DateTime end = item.EndTime.ToLocalTime();
                wsheet.Cells[row, 5].Style.Numberformat.Format = @"hh:mm:ss";
                wsheet.Cells[row, 5].Value = end;
                wsheet.Cells[row, 6].Style.Numberformat.Format = @"HH:mm:ss";
                wsheet.Cells[row, 6].Value = end - start;
            }

            row++;
        }
    }

    /// <summary>
    /// Subtracts period from each piece of list that it overlaps: the piece is replaced by what
    /// lies before period and what lies after it, either of which may be absent. Example:
    /// 08:00–18:00 minus 10:00–12:00 leaves 08:00–10:00 and 12:00–18:00, and 10:30–11:30 leaves
    /// nothing.
    /// </summary>
    private static void Merge(List<TimeOfDayRange> list, TimeOfDayRange period)
    {
        for (int i = 0; i < list.Count; i++)
        {
            var el = list[i];

            bool inPeriod = InPeriod(period, el.StartTime, el.EndTime, false);
            if (!inPeriod) continue;

            if (el.StartTime < period.StartTime)
            {
                list.Insert(i, new TimeOfDayRange()
                {
                    StartTime = el.StartTime,
                    EndTime = period.StartTime
                });
            }

            if (el.EndTime > period.EndTime)
            {
                list.Insert(++i, new TimeOfDayRange()
                {
                    StartTime = period.EndTime,
                    EndTime = el.EndTime
                });
            }

            // After the inserts el is at i+1 if a left piece went in, and otherwise at or before
            // i. Stepping back in that case means the loop's increment, after the removal, reaches
            // the first piece not yet visited and never a remainder just added.
            if (list.IndexOf(el) <= i) i--;
            list.Remove(el);
        }
    }

    private void AddReportTitle(ExcelWorksheet ws, DateTime from, DateTime to, bool activity)
    {
        ws.Cells[1, 1, 1, 6].Merge = true;
        ws.Cells[2, 1].Value = Strings.Plugins.ActivityMonitoring.CameraName;
        ws.Cells[2, 2].Value = Strings.Plugins.ActivityMonitoring.ZoneName;
        ws.Cells[2, 3].Value = Strings.GUI.ArchiveMarksViewer.MarkDate;
        ws.Cells[2, 4].Value = activity ? Strings.Plugins.ActivityMonitoring.XLSRepActStart : Strings.Plugins.ActivityMonitoring.InactivityStart;
        ws.Cells[2, 5].Value = activity ? Strings.Plugins.ActivityMonitoring.XLSRepActEnd : Strings.Plugins.ActivityMonitoring.InactivityEnd;
        ws.Cells[2, 6].Value = activity ? Strings.Plugins.ActivityMonitoring.ActivityLen : Strings.Plugins.ActivityMonitoring.InactivityLen;
        DateTime fromLocalTime = from.ToLocalTime();
        DateTime toLocalTime = to.ToLocalTime();
        string headerText = string.Format("{0} {1} - {2}", Strings.Plugins.ActivityMonitoring.XLSRepHead, fromLocalTime, toLocalTime);
        // A list that is not null, even an empty one, adds a second title line, and the row is
        // made twice as tall to show it.
        if (originalIntervals != null)
        {
            var ipr = new TimeIntervalNormalizer(originalIntervals);
            var activeText = ipr.GetFormatedString();
            headerText = string.Format("{0}{1}{2} {3}", headerText, Environment.NewLine, Strings.Plugins.ActivityMonitoring.OnIntervals, activeText);
            ws.Row(1).Height *= 2;
        }

        ws.Cells[1, 1].Value = headerText;
        using (var r = ws.Cells[1, 1, 1, 6])
        {
            r.Style.Font.Bold = true;
            r.Style.Font.Color.SetColor(System.Drawing.Color.Blue);
        }
    }

    private void ProcessCamera(
        Guid camera,
        string cameraName,
        ExcelWorksheet aws,
        ExcelWorksheet iws,
        ref int c1,
        ref int c2)
    {
        // c1 counts rows on the activity sheet and c2 on the inactivity sheet, and each zone adds
        // to both.
        var zones = eventData.Cameras[camera].Keys;
        foreach (var zone in zones)
        {
            string zoneName = eventData.Cameras[camera][zone].ZoneName;
            var list = eventData.Cameras[camera][zone].ActiveRanges;

            var splited = SplitPeriodsIfDayChanged(list);

            // Activity list
            var activityList = GroupSPByDateDifference(splited);

            // Inactivity list
            var inactivityList = AddIntervals(activityList);

            // Write down in WS
            AddRows(cameraName, zoneName, activityList, aws, ref c1);
            AddRows(cameraName, zoneName, inactivityList, iws, ref c2);
        }
    }

    /// <summary>
    /// Each period yields one clipped range per daily interval it overlaps. Example: 09:00–17:00
    /// with intervals 08:00–10:00 and 15:00–18:00 gives 09:00–10:00 and 15:00–17:00.
    /// </summary>
    private List<TimeOfDayRange> GroupSPByDateDifference(IEnumerable<TimeOfDayRange> list)
    {
        return list.Where(period => period.StartTime != period.EndTime)
        .SelectMany(timeInterval => intervals
          .Where(timeInterval2 => InPeriod(timeInterval, timeInterval2.TimeFrom, timeInterval2.TimeTo))
          .Select(timeInterval2 => GetIntersectedPeriod(timeInterval, timeInterval2))
        ).ToList();
    }

    // Generate default intervals from event start to event finish
    private IEnumerable<TimeOfDayRange> GenerateActivityFullIntervals()
    {
        // Example: 14:00 on day 1 to 09:00 on day 3 gives d1 14:00–d2 00:00, d2 00:00–d3 00:00 and
        // d3 00:00–09:00. An end date before the start date gives an empty list.
        List<TimeOfDayRange> ret = new List<TimeOfDayRange>();
        for (DateTime date = eventData.StartDate.ToLocalTime().Date; date <= eventData.EndDate.ToLocalTime().Date; date = date.AddDays(1))
        {
            ret.Add(new TimeOfDayRange()
            {
                StartTime = date,
                EndTime = date.AddDays(1)
            });
        }

        var first = ret.FirstOrDefault();
        // On a single day both trims apply to one range, and an end at exactly local midnight
        // leaves a zero-length last range, which is dropped later.
        if (first != null) first.StartTime = eventData.StartDate.ToLocalTime();
        var last = ret.LastOrDefault();
        if (last != null) last.EndTime = eventData.EndDate.ToLocalTime();
        return ret;
    }

    // Cut the full intervals by given intervals
    private IEnumerable<TimeOfDayRange> AddIntervals(IReadOnlyCollection<TimeOfDayRange> cuttingIntervals)
    {
        // Each clipped day-piece starts as its own list and has every activity range subtracted by
        // Merge, so one piece can end up as several gaps or none.
        var fullIntervals = GenerateActivityFullIntervals();
        var splited = GroupSPByDateDifference(fullIntervals);
        List<TimeOfDayRange> activityIntervals = new List<TimeOfDayRange>();
        foreach (var interval in splited)
        {
            var pieces = new List<TimeOfDayRange> { interval };
            foreach (var cuttingInterval in cuttingIntervals)
            {
                Merge(pieces, cuttingInterval);
            }

            activityIntervals.AddRange(pieces);
        }

        return activityIntervals;
    }
}
