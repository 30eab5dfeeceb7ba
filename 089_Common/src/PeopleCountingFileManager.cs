/*
 * Finds or names the CSV file that holds one camera's people-counting report for a time period.
 * All files live in one folder and are named "Counters_{camera}_{stamp}.csv". The period chosen at
 * construction decides the stamp format, the regex that filters folder entries, how a stamp is
 * parsed back and when two times share a period. FindExistingFile lists the files, parses each
 * stamp, compares it with the save time and falls back to BuildNewFileName when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Analysis.TrackerNS;

public class PeopleCountingFileManager
{
  private readonly PeopleCountingReportPeriodDuration _unloadPeriod;

  private const string _reportFileNameStartString = "Counters";

  private readonly string _cameraId;

  private const char _reportFileSeparator = '_';

  private readonly string _pathToSavedPcData;

  private readonly IMcLogger _logger;

  private const string _unloadFileExtension = ".csv";

  /// <summary>
  /// Creates the report folder if it is missing. PluginLog.InitializeLogging must already have run,
  /// because the logger is taken from PluginLog.LogManager here.
  /// </summary>
  public PeopleCountingFileManager(PeopleCountingReportPeriodDuration unloadPeriod, string cameraId, string pathToSavedPcData)
  {
    _unloadPeriod = unloadPeriod;
    _cameraId = cameraId;
    _pathToSavedPcData = pathToSavedPcData;
    if (!Directory.Exists(pathToSavedPcData)) Directory.CreateDirectory(pathToSavedPcData);
    _logger = PluginLog.LogManager.GetLogger("PeopleCounter");
  }

  /// <summary>
  /// Week is a fixed 7 days, and Month is always 30 days rather than the length of a calendar
  /// month.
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
        throw new NotImplementedException("Unrecognized PeriodDuration");
    }
  }

  /// <summary>
  /// Stamps are in local time. Under Minute, 14:30 on 5 March 2024 becomes "05032024#14-30" and
  /// under Hour "05032024#14". Day, Week and Month all give "05032024", so for them the stamp is
  /// the date passed in, not a computed period start.
  /// </summary>
  public string FormatPeriodStamp(DateTime time)
  {
    switch (_unloadPeriod)
    {
      case PeopleCountingReportPeriodDuration.Minute:
        return $"{time.ToLocalTime():ddMMyyyy#HH-mm}";
      case PeopleCountingReportPeriodDuration.Hour:
        return $"{time.ToLocalTime():ddMMyyyy#HH}";
      case PeopleCountingReportPeriodDuration.Day:
        return $"{time.ToLocalTime():ddMMyyyy}";
      case PeopleCountingReportPeriodDuration.Week:
        return $"{time.ToLocalTime():ddMMyyyy}";
      case PeopleCountingReportPeriodDuration.Month:
        return $"{time.ToLocalTime():ddMMyyyy}";
      default:
        throw new NotImplementedException("Unrecognized PeriodDuration");
    }
  }

  /// <summary>
  /// Compares calendar fields, not elapsed time: under Hour, 10:59 and 11:00 differ, while 11:00
  /// and 11:59 match. Under Week the year is compared too, so 31 December 2024 and 1 January 2025,
  /// both in ISO week 1, count as different periods. No kind conversion happens here.
  /// </summary>
  public static bool IsTimeExceeded(DateTime currentTime, DateTime lastTime, PeopleCountingReportPeriodDuration unloadPeriod)
  {
    switch (unloadPeriod)
    {
      case PeopleCountingReportPeriodDuration.Minute:
        return currentTime.Minute != lastTime.Minute || currentTime.Hour != lastTime.Hour || currentTime.Day != lastTime.Day || currentTime.Month != lastTime.Month || currentTime.Year != lastTime.Year;
      case PeopleCountingReportPeriodDuration.Hour:
        return currentTime.Hour != lastTime.Hour || currentTime.Day != lastTime.Day || currentTime.Month != lastTime.Month || currentTime.Year != lastTime.Year;
      case PeopleCountingReportPeriodDuration.Day:
        return currentTime.Day != lastTime.Day || currentTime.Month != lastTime.Month || currentTime.Year != lastTime.Year;
      case PeopleCountingReportPeriodDuration.Week:
        return GetIsoWeekNumber(currentTime) != GetIsoWeekNumber(lastTime) || currentTime.Year != lastTime.Year;
      case PeopleCountingReportPeriodDuration.Month:
        return currentTime.Month != lastTime.Month || currentTime.Year != lastTime.Year;
      default:
        throw new NotImplementedException("Unrecognized PeriodDuration");
    }
  }

  /// <summary>
  /// Moves the date to the Thursday of its Monday-based week, with Sunday counted as 7, then asks
  /// the current culture's calendar for the first-four-day week number. Sunday 5 January 2025 moves
  /// back three days to Thursday 2 January, which is week 1.
  /// </summary>
  public static int GetIsoWeekNumber(DateTime time)
  {
    var day = (int)CultureInfo.CurrentCulture.Calendar.GetDayOfWeek(time);
    return CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(time.AddDays(4 - (day == 0 ? 7 : day)), CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
  }

  /// <summary>
  /// Returns the first file, in Directory.GetFiles order, whose stamp falls in saveTime's period,
  /// as a path under the report folder. With no match it returns a fresh name, which is not created
  /// on disk.
  /// </summary>
  public string FindExistingFile(DateTime saveTime)
  {
    var filesInDirectory = ListPeriodFiles(_pathToSavedPcData);
    foreach (var fileName in filesInDirectory)
    {
      if (IsFileForPeriod(fileName, saveTime))
      {
        _logger.LogInfo($"lastTimeSavedFile:{saveTime} Найден существующий файл с именем {fileName}");
        return Path.Combine(_pathToSavedPcData, Path.GetFileName(fileName));
      }
      
    }

    return BuildNewFileName(saveTime);
  }

  /// <summary>
  /// Builds the path without touching the disk. Camera id "cam_1" under Day gives
  /// "Counters_cam_1_05032024.csv".
  /// </summary>
  public string BuildNewFileName(DateTime periodStartTime)
  {
    var fileDescription = FormatPeriodStamp(periodStartTime);
    var fileSavePeriod = $"{_reportFileNameStartString}_{_cameraId}_{fileDescription}{_unloadFileExtension}";
    var fileName = Path.Combine(_pathToSavedPcData, fileSavePeriod);
    _logger.LogInfo($"periodStartTime:{periodStartTime} Создаем новый файл:{fileName}");
    return fileName;
  }

  public bool IsFileForPeriod(string fileName, DateTime saveTime)
  {
    var fileDateTime = ParseFileStartTime(fileName);
    _logger.LogInfo($"Извлечение времени из файла. fn:{fileName} fdt:{fileDateTime} up:{_unloadPeriod}");
    if (!fileDateTime.HasValue) return false;
    // ToLocalTime lines saveTime up with the local stamp in the name; a value of kind Unspecified
    // is treated as UTC.
    return !IsTimeExceeded(saveTime.ToLocalTime(), fileDateTime.Value, _unloadPeriod);
  }

  public DateTime? ParseFileStartTime(string path)
  {
    var fileName = Path.GetFileName(path);
    if (string.IsNullOrEmpty(fileName)) return null;

    // The first piece must be "Counters" and the last piece is the stamp plus extension.
    // Everything in between is the camera id, which GetId rejoins, so ids containing '_' still
    // match.
    var subStrings = fileName.Split(_reportFileSeparator);
    if (subStrings.Length < 3) return null;
    if (subStrings[0] != _reportFileNameStartString) return null;
    var id = GetId(subStrings);
    if (id != _cameraId) return null;
    var sub1Strings = subStrings[subStrings.Length - 1].Split('.');
    if (sub1Strings.Length != 2) return null;
    var namePart = sub1Strings[0];
    if (namePart.Length < 8) return null;
    int minute = 0, hour = 0;
    // Digits are read by position, and GetNumericValue gives -1 for a non-digit. Digits that form
    // no valid date, such as month 13, make the DateTime constructor throw.
    int day = 10 * (int)char.GetNumericValue(namePart[0]) + (int)char.GetNumericValue(namePart[1]);
    int month = 10 * (int)char.GetNumericValue(namePart[2]) + (int)char.GetNumericValue(namePart[3]);
    int year = 1000 * (int)char.GetNumericValue(namePart[4]) + 100 * (int)char.GetNumericValue(namePart[5]) + 10 * (int)char.GetNumericValue(namePart[6]) + (int)char.GetNumericValue(namePart[7]);

    // Day, Week and Month keep midnight. For "05032024#14-30" under Minute, characters 9-10 ("14")
    // become the constructor's hour argument and 12-13 ("30") its minute argument, giving 14:30.
    // Under Hour, characters 9-10 go to the hour argument.
    switch (_unloadPeriod)
    {
      case PeopleCountingReportPeriodDuration.Minute:
        if (namePart.Length != 14) return null;
        minute = 10 * (int)char.GetNumericValue(namePart[9]) + (int)char.GetNumericValue(namePart[10]);
        hour = 10 * (int)char.GetNumericValue(namePart[12]) + (int)char.GetNumericValue(namePart[13]);
        break;
      case PeopleCountingReportPeriodDuration.Hour:
        if (namePart.Length != 11) return null;
        minute = 10 * (int)char.GetNumericValue(namePart[9]) + (int)char.GetNumericValue(namePart[10]);
        break;
    }

    var result = new DateTime(year, month, day, minute, hour, 0, DateTimeKind.Local);
    return result;
  }

  /// <summary>
  /// ["Counters","cam","1","05032024.csv"] gives "cam_1".
  /// </summary>
  private string GetId(string[] subStrings)
  {
    if (subStrings.Length < 3) return "";
    var result = "";
    for (var i = 1; i < subStrings.Length - 1; i++)
    {
      result += subStrings[i];
      if (i != subStrings.Length - 2) result += _reportFileSeparator;
    }

    return result;
  }

  /// <summary>
  /// Returns an empty list if the folder is missing.
  /// </summary>
  public List<string> ListPeriodFiles(string pathToSavedPcData)
  {
    var result = new List<string>();

    if (!Directory.Exists(pathToSavedPcData)) return result;

    result = Directory.GetFiles(pathToSavedPcData, $"*{_unloadFileExtension}").ToList();

    Regex reg;

    // The patterns are not anchored, so each only requires the stamp shape directly before ".csv"
    // somewhere in the path. Day, Week and Month share one pattern.
    switch (_unloadPeriod)
    {
      case PeopleCountingReportPeriodDuration.Minute:
        reg = new Regex(@"\d{8}#\d\d-\d\d\.csv");
        break;
      case PeopleCountingReportPeriodDuration.Hour:
        reg = new Regex(@"\d{8}#\d\d\.csv");
        break;
      case PeopleCountingReportPeriodDuration.Day:
        reg = new Regex(@"\d{8}\.csv");
        break;
      case PeopleCountingReportPeriodDuration.Week:
        reg = new Regex(@"\d{8}\.csv");
        break;
      case PeopleCountingReportPeriodDuration.Month:
        reg = new Regex(@"\d{8}\.csv");
        break;
      default:
        throw new NotImplementedException("Unrecognized PeriodDuration");
    }

    var res = new List<string>();
    foreach (var item in result)
    {
      if (reg.IsMatch(item)) res.Add(item);
    }

    return res;
  }
}
