/*
 * Names and finds CSV files for one camera's people-count data, one file per reporting period, in
 * a folder it creates if absent. Names take the form Counters_<camera id>_<stamp>.csv, where the
 * stamp holds day, month and year, plus the hour for hourly files and the hour and minute for
 * per-minute files. GetFilePath filters the folder by the period's stamp pattern and parses each
 * stamp back into local time. It reuses the first file still in the same period as the given time,
 * or otherwise builds a new name from that time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Analysis.TrackerNS;

public class PeopleCountFileWriter
{
    private readonly PeopleCountingReportPeriodDuration _unloadPeriod;
    private readonly string _cameraId;
    private readonly string _pathToSavedPcData;
    private readonly IMcLogger _logger;

    private const string CountersPrefix = "Counters";
    private const char FileNameSeparator = '_';
    private const string CsvExtension = ".csv";

    public PeopleCountFileWriter(PeopleCountingReportPeriodDuration unloadPeriod, string cameraId, string pathToSavedPcData)
    {
        _unloadPeriod = unloadPeriod;
        _cameraId = cameraId;
        _pathToSavedPcData = pathToSavedPcData;
        if (!Directory.Exists(pathToSavedPcData)) Directory.CreateDirectory(pathToSavedPcData);
        _logger = LoggerProvider.GetLogger("PeopleCounter");
    }

    /// <summary>
    /// A month counts as a fixed 30 days here, while IsTimeExceeded compares calendar months
    /// instead.
    /// </summary>
    public static TimeSpan GetTimePeriod(PeopleCountingReportPeriodDuration savePcDataDuration)
    {
        switch (savePcDataDuration)
        {
            case PeopleCountingReportPeriodDuration.Minute:
                return TimeSpan.FromMinutes(1);
            case PeopleCountingReportPeriodDuration.Hour:
                return TimeSpan.FromHours(1);
            case PeopleCountingReportPeriodDuration.Day:
                return TimeSpan.FromDays(1);
            case PeopleCountingReportPeriodDuration.Week:
                return TimeSpan.FromDays(7);
            case PeopleCountingReportPeriodDuration.Month:
                return TimeSpan.FromDays(30);
            default:
                throw new ArgumentOutOfRangeException("savePcDataDuration", "Unrecognized PeriodDuration");
        }
    }

    /// <summary>
    /// The stamp is the day of the time passed in, not the first day of its week or month, so week
    /// and month files share the day-only form.
    /// </summary>
    public string FormatPeriodSuffix(DateTime time)
    {
        switch (_unloadPeriod)
        {
            case PeopleCountingReportPeriodDuration.Minute:
                // ToLocalTime treats Unspecified values as UTC and leaves Local ones unchanged;
                // the result is 14 characters, eight date digits, '#', hour, '-', minute, the
                // layout ParseFileTime indexes.
                return string.Format("{0:ddMMyyyy#HH-mm}", time.ToLocalTime());
            case PeopleCountingReportPeriodDuration.Hour:
                return string.Format("{0:ddMMyyyy#HH}", time.ToLocalTime());
            case PeopleCountingReportPeriodDuration.Day:
            case PeopleCountingReportPeriodDuration.Week:
            case PeopleCountingReportPeriodDuration.Month:
                return string.Format("{0:ddMMyyyy}", time.ToLocalTime());
            default:
                throw new InvalidOperationException("Unrecognized PeriodDuration");
        }
    }

    /// <summary>
    /// Tells whether two times fall in different periods by comparing calendar fields from the
    /// period's unit up to the year, ignoring seconds; both times are compared as given, with no
    /// time-zone conversion.
    /// </summary>
    public static bool IsTimeExceeded(DateTime currentTime, DateTime lastTime, PeopleCountingReportPeriodDuration unloadPeriod)
    {
        bool sameYear = currentTime.Year == lastTime.Year;
        switch (unloadPeriod)
        {
            case PeopleCountingReportPeriodDuration.Minute:
                return !(currentTime.Minute == lastTime.Minute && currentTime.Hour == lastTime.Hour && currentTime.Day == lastTime.Day && currentTime.Month == lastTime.Month) || !sameYear;
            case PeopleCountingReportPeriodDuration.Hour:
                return !(currentTime.Hour == lastTime.Hour && currentTime.Day == lastTime.Day && currentTime.Month == lastTime.Month) || !sameYear;
            case PeopleCountingReportPeriodDuration.Day:
                return !(currentTime.Day == lastTime.Day && currentTime.Month == lastTime.Month) || !sameYear;
            case PeopleCountingReportPeriodDuration.Week:
                // Because years are compared too, two dates in the same ISO week that straddle a
                // year boundary still count as exceeded.
                return GetIsoWeekOfYear(currentTime) != GetIsoWeekOfYear(lastTime) || !sameYear;
            case PeopleCountingReportPeriodDuration.Month:
                return currentTime.Month != lastTime.Month || !sameYear;
            default:
                throw new ArgumentOutOfRangeException("unloadPeriod", "Unrecognized PeriodDuration");
        }
    }

    /// <summary>
    /// Gets the ISO week number by moving to the Thursday of the Monday-based week, which fixes the
    /// week's year, then asking the current culture's calendar with the first-four-day rule. A
    /// Sunday has day 0, treated as 7, so it moves back 3 days; a Monday, day 1, moves forward 3.
    /// </summary>
    public static int GetIsoWeekOfYear(DateTime time)
    {
        Calendar calendar = CultureInfo.CurrentCulture.Calendar;
        int day = (int)calendar.GetDayOfWeek(time);
        return calendar.GetWeekOfYear(time.AddDays(4 - (day == 0 ? 7 : day)), CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
    }

    //Ищет файл текущего периода, если его нет – формирует имя нового файла
    public string GetFilePath(DateTime lastTimeSaved)
    {
        List<string> files = GetMatchingFiles(_pathToSavedPcData);
        foreach (string file in files)
        {
            // The first file whose stamp is in the same period as lastTimeSaved wins, in whatever
            // order Directory.GetFiles returned them.
            if (IsFileCurrent(file, lastTimeSaved))
            {
                _logger.LogInfo("lastTimeSavedFile:" + lastTimeSaved + " Найден существующий файл с именем " + file);
                // GetMatchingFiles yields full paths, so the bare name is taken and joined to the
                // folder again.
                return Path.Combine(_pathToSavedPcData, Path.GetFileName(file));
            }
        }
        return BuildNewFilePath(lastTimeSaved);
    }

    public string BuildNewFilePath(DateTime periodStartTime)
    {
        string suffix = FormatPeriodSuffix(periodStartTime);
        string fileName = CountersPrefix + FileNameSeparator + _cameraId + FileNameSeparator + suffix + CsvExtension;
        string path = Path.Combine(_pathToSavedPcData, fileName);
        _logger.LogInfo("periodStartTime:" + periodStartTime + " Создаем новый файл:" + path);
        return path;
    }

    public bool IsFileCurrent(string fileName, DateTime time)
    {
        DateTime? fileTime = ParseFileTime(fileName);
        _logger.LogInfo("Извлечение времени из файла. fn:" + fileName + " fdt:" + fileTime + " up:" + _unloadPeriod);
        if (!fileTime.HasValue) return false;
        return !IsTimeExceeded(time.ToLocalTime(), fileTime.Value, _unloadPeriod);
    }

    /// <summary>
    /// Rebuilds a local DateTime from a file name, or returns null when the prefix or camera
    /// differs, the last part lacks exactly one dot, or the stamp length is wrong for the period.
    /// </summary>
    public DateTime? ParseFileTime(string path)
    {
        string fileName = Path.GetFileName(path);
        if (string.IsNullOrEmpty(fileName)) return null;

        string[] parts = fileName.Split(FileNameSeparator);
        if (parts.Length < 3) return null;
        if (parts[0] != CountersPrefix) return null;
        // Camera ids may contain the separator, so the middle parts are rejoined:
        // Counters_cam_1_<stamp>.csv splits into four parts and gives camera id cam_1.
        if (ExtractCameraId(parts) != _cameraId) return null;

        string[] nameAndExt = parts[parts.Length - 1].Split('.');
        if (nameAndExt.Length != 2) return null;

        string stamp = nameAndExt[0];
        if (stamp.Length < 8) return null;

        int hour = 0;
        int minute = 0;
        // char.GetNumericValue returns -1 for a non-digit, so a malformed stamp yields odd
        // numbers, and new DateTime then throws for an out-of-range day, month or year.
        int day = 10 * (int)char.GetNumericValue(stamp[0]) + (int)char.GetNumericValue(stamp[1]);
        int month = 10 * (int)char.GetNumericValue(stamp[2]) + (int)char.GetNumericValue(stamp[3]);
        int year = 1000 * (int)char.GetNumericValue(stamp[4]) + 100 * (int)char.GetNumericValue(stamp[5]) + 10 * (int)char.GetNumericValue(stamp[6]) + (int)char.GetNumericValue(stamp[7]);

        // Day, week and month files keep the hour and minute at zero and accept any stamp of eight
        // or more characters.
        switch (_unloadPeriod)
        {
            case PeopleCountingReportPeriodDuration.Minute:
                // In ddMMyyyy#HH-mm, index 8 holds '#', indexes 9 and 10 the hour, 11 the '-', and
                // 12 and 13 the minute.
                if (stamp.Length != 14) return null;
                hour = 10 * (int)char.GetNumericValue(stamp[9]) + (int)char.GetNumericValue(stamp[10]);
                minute = 10 * (int)char.GetNumericValue(stamp[12]) + (int)char.GetNumericValue(stamp[13]);
                break;
            case PeopleCountingReportPeriodDuration.Hour:
                if (stamp.Length != 11) return null;
                hour = 10 * (int)char.GetNumericValue(stamp[9]) + (int)char.GetNumericValue(stamp[10]);
                break;
        }

        return new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Local);
    }

    private string ExtractCameraId(string[] parts)
    {
        if (parts.Length < 3) return "";
        string cameraId = "";
        for (int idx = 1; idx < parts.Length - 1; idx++)
        {
            cameraId += parts[idx];
            if (idx != parts.Length - 2) cameraId += "_";
        }
        return cameraId;
    }

    /// <summary>
    /// Returns an empty list for a missing folder; the regex is not anchored, so it matches the
    /// stamp shape anywhere in the full path rather than the whole name.
    /// </summary>
    public List<string> GetMatchingFiles(string folder)
    {
        List<string> files = new List<string>();
        if (!Directory.Exists(folder)) return files;

        files = Directory.GetFiles(folder, string.Format("*{0}", CsvExtension)).ToList();
        Regex pattern;
        switch (_unloadPeriod)
        {
            case PeopleCountingReportPeriodDuration.Minute:
                pattern = new Regex(@"\d{8}#\d\d-\d\d\.csv");
                break;
            case PeopleCountingReportPeriodDuration.Hour:
                pattern = new Regex(@"\d{8}#\d\d\.csv");
                break;
            case PeopleCountingReportPeriodDuration.Day:
            case PeopleCountingReportPeriodDuration.Week:
            case PeopleCountingReportPeriodDuration.Month:
                pattern = new Regex(@"\d{8}\.csv");
                break;
            default:
                throw new InvalidOperationException("Unrecognized PeriodDuration");
        }

        List<string> result = new List<string>();
        foreach (string file in files)
        {
            if (pattern.IsMatch(file)) result.Add(file);
        }
        return result;
    }
}
