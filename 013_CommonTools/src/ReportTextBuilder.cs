/*
 * Builds the text that describes a scheduled report, in two forms: a plain multi-line form that
 * includes the camera name and an HTML form without it. Both get a count and a unit word from
 * PeriodHelper and show the start and end in local short time. Intervals come from
 * GetFormattedIntervals, so they appear as entered, not merged.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.ScheduledReports;
using CommonTools.ScheduledReports;
using Gardalor.Action_;
using Localization;
using Strings = Localization.Strings;

/// <summary>
/// Вспомогательный класс для работы с отчетами по плагинам
/// </summary>
public static class ReportTextBuilder
{
    /// <summary>
    /// Получает описание отчета без разделения на строки
    /// </summary>
    /// <param name="settings">Настройки отчета</param>
    /// <param name="pluginName">Название плагина</param>
    /// <param name="archiveEventsReader">Объект для работы с архивами</param>
    /// <param name="cameraId">ID камеры</param>
    /// <returns>Описание отчета без разделения на строки</returns>
    public static string GetUnformattedDescription(IScheduledReportSettings settings, string pluginName, 
        IArchiveEventsReader archiveEventsReader, Guid cameraId)
    {
        // An id that matches no archive channel gives an empty name, not an error.
        string cameraName = GetChannelName(cameraId, archiveEventsReader);
        string periodName = GetPeriodName(settings);
        // A length of 2 hours gives unit Hour and count 2, and 90 minutes gives unit Minute and
        // count 90.
        uint periodCount = PeriodHelper.GetPeriodCount(settings.Period.PeriodLength);
        // The stored end is shown one minute earlier, so an end of 10:00 UTC prints as 09:59 UTC
        // converted to local time.
        DateTime endTimeUtc = settings.Period.EndTimeUtc - TimeSpan.FromMinutes(1);
        var intervalHelper = new TimeIntervalNormalizer(settings.Intervals);
        string formattedIntervals = intervalHelper.GetFormattedIntervals();

        // Line one is the plugin name, line two joins count, unit, camera and time range, and line
        // three lists the intervals.
        return $"{pluginName}{Environment.NewLine}" +
               $"{Strings.Plugins.PeopleCounting.GUI.Report.PeopleTotalDetailed} {periodCount} {periodName} " +
               $"{Strings.Plugins.PeopleCounting.GUI.Report.ForChannelsLower} {cameraName} " +
               $"{Strings.Plugins.PeopleCounting.GUI.Report.FromLower} {settings.Period.StartTimeUtc.ToLocalTime():g} " +
               $"{Strings.Plugins.PeopleCounting.GUI.Report.ToLower} {endTimeUtc.ToLocalTime():g}{Environment.NewLine}" +
               $"{Strings.Plugins.ActivityMonitoring.OnIntervals} {formattedIntervals}";

    }

    /// <summary>
    /// Получает описание отчета в виде объекта для визуализации на карточке и в отчетном сообщении
    /// </summary>
    /// <param name="settings">Настройки отчета</param>
    /// <param name="pluginName">Название плагина</param>
    /// <returns>Описание отчета</returns>
    public static string GetSummary(IScheduledReportSettings settings, string pluginName)
    {
        string periodName = GetPeriodName(settings);

        string periodBodyName = Strings.Plugins.PeopleCounting.GUI.Report.PeopleTotalDetailed;
        DateTime endTimeUtc = settings.Period.EndTimeUtc - TimeSpan.FromMinutes(1);
        uint numberOfPeriods = PeriodHelper.GetPeriodCount(settings.Period.PeriodLength);
        var intervalHelper = new TimeIntervalNormalizer(settings.Intervals);
        string formattedIntervals = intervalHelper.GetFormattedIntervals();

        // Same content without the camera, inside a font element, with the plugin name in bold and
        // <br> in place of new lines.
        return "<font face=\"Open Sans\" color=\"black\">" +
               $"<b>{pluginName}.</b><br><br>" +
               $"{periodBodyName} {numberOfPeriods} {periodName} " +
               $"{Strings.Plugins.PeopleCounting.GUI.Report.FromLower} {settings.Period.StartTimeUtc.ToLocalTime():g}" +
               $" {Strings.Plugins.PeopleCounting.GUI.Report.ToLower} {endTimeUtc.ToLocalTime():g}" +
               $"<br>{Strings.Plugins.ActivityMonitoring.OnIntervals} {formattedIntervals}</font><br><br>";
    }

    /// <summary>
    /// Получить имя канала
    /// </summary>
    public static string GetChannelName(Guid cameraId, IArchiveEventsReader archiveEventsReader)
    {
        List<RawChannelInfo> cameras = archiveEventsReader.GetChannels(null);
        RawChannelInfo find = cameras.Find(a => a.Id == cameraId);
        // Find yields the first channel whose Id matches, or null, which becomes an empty string
        // here.
        return find?.Name ?? string.Empty;
    }

    private static string GetPeriodName(IScheduledReportSettings settings)
    {
        // GetPeriodType returns only Minute, Hour or Day, so for lengths passed through it the
        // empty default is not reached.
        switch (PeriodHelper.GetPeriodType(settings.Period.PeriodLength))
        {
            case PeriodType.Minute:
                return Strings.Common.Action.MinutesLower;
            case PeriodType.Hour:
                return Strings.Common.Action.HoursLower;
            case PeriodType.Day:
                return Strings.Common.Action.DaysLower;
            default:
                return string.Empty;
        }
    }
}
