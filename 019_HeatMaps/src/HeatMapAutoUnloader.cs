/*
 * Periodically exports heat maps of the saving-enabled channels, drawn onto plan images, as JPEG
 * files. The constructor reads the general plugin settings. Only when they are heat-map general
 * settings does it collect the flagged channels, make sure the target folder exists and start a
 * timer that ticks every 10 seconds. Each tick checks whether the configured period boundary has
 * passed since the last unload. If it has, the tick renders one picture per plan for a window
 * starting at the last unload time, then moves that time forward. Stop halts and releases the
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using HeatMaps.Logic;
using Gardalor.Utilities;

class HeatMapAutoUnloader
{
    private readonly IPluginsConfigReader _configReader;
    private readonly bool _isHeatMapDataSaving;
    private readonly string _pathToSave;
    private readonly PeopleCountingReportPeriodDuration _unloadPeriod;
    /// <summary>
    /// Start of the next export window. It is set at construction and moved to the tick time only
    /// after all plans were processed without an exception, so a failing tick is retried with the
    /// same window on the next tick.
    /// </summary>
    private DateTime _lastUnloadPeriodDate;
    /// <summary>
    /// Channels whose specific settings ask for saving. The list is read once in the constructor,
    /// so later changes to channel settings are not seen by this instance.
    /// </summary>
    private readonly List<Guid> _heatMapChannelsIds;
    private readonly Timer _timer;
    private readonly IArchiveEventsReader _eventsReader;

    private const string UnderScore = "_";
    private const string JpgFileExt = ".jpg";

    /// <summary>
    /// Used to look up both the general settings and the channel-specific settings of the heat-map
    /// plugin.
    /// </summary>
    private readonly Guid _pluginId = new Guid("EDF48EE0-78B0-45C0-93A0-98E739996124");

    /// <summary>
    /// Timer period in milliseconds. With the due time of 0 used in the constructor, the first
    /// check runs immediately.
    /// </summary>
    int _checkTimerInverval = 10000;

    public HeatMapAutoUnloader(IPluginsConfigReader reader, IArchiveEventsReader eventsReader)
    {
        _configReader = reader;
        _eventsReader = eventsReader;
        // A null result returns before the timer is created, leaving the instance inactive.
        var settings = _configReader.FindGeneralPluginSettings(_pluginId);
        if (settings == null)
            return;
        var mainSettings = settings as HeatMapGeneralSettings;
        if (mainSettings == null)
        {
            _isHeatMapDataSaving = false;
            return;
        }
        _isHeatMapDataSaving = true;
        _pathToSave = mainSettings.PathToSavedHMData;
        _unloadPeriod = mainSettings.SaveHMDataUnloadPeriod;
        _heatMapChannelsIds = FindHeatMapChanneslIds();
        // The first export window therefore begins at the moment the unloader was created.
        _lastUnloadPeriodDate = DateTime.UtcNow;
        try
        {
            // A failure to create the folder is only logged. The timer still starts, and later
            // save errors are caught by the tick's own exception handler.
            if (!Directory.Exists(_pathToSave))
            {
                Directory.CreateDirectory(_pathToSave);
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogException(ex, "Ошибка при создании каталога");
        }
        _timer = new Timer(OnTimerTick, null, 0, _checkTimerInverval);
    }

    /// <summary>
    /// Keeps a channel only when its channel-specific settings exist, are heat-map settings and
    /// have IsSaveHMData set. Channels failing any of these tests are skipped silently.
    /// </summary>
    private List<Guid> FindHeatMapChanneslIds()
    {
        var result = new List<Guid>();
        var channelIds = _configReader.GetChannels().Select(item => item.Id).ToList();
        foreach (var channelId in channelIds)
        {
            var pluginSettings = _configReader.GetFullPluginSettingsForChannel(_pluginId, channelId).channelSpecificSettings;
            if (pluginSettings == null) continue;
            HeatMapChannelSpecificSettings channelSettings = pluginSettings as HeatMapChannelSpecificSettings;
            if (channelSettings == null) continue;
            if (channelSettings.IsSaveHMData)
                result.Add(channelId);
        }
        return result;
    }

    /// <summary>
    /// Maps the unload period to the length of the rendered window. Month is a fixed 30 days, and
    /// any other value throws.
    /// </summary>
    private TimeSpan GetTimePeriod(PeopleCountingReportPeriodDuration saveHmDataDuration)
    {
        switch (saveHmDataDuration)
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
        }

        throw new NotImplementedException("Unrecognized PeriodDuration");
    }

    public bool IsActive => _isHeatMapDataSaving;

    /// <summary>
    /// Every exception in a tick is caught and logged, so one failure does not stop later ticks.
    /// </summary>
    public void OnTimerTick(object state)
    {
        try
        {
            var currentTime = DateTime.UtcNow;
            // Both times are compared in local time so that boundaries follow the local clock. For
            // example, with Hour, a last unload at 10:59:50 and a tick at 11:00:00 differ in Hour,
            // so the window from 10:59:50 to 11:59:50 is exported.
            if (!IsTimeExceeded(currentTime.ToLocalTime(), _lastUnloadPeriodDate.ToLocalTime(), _unloadPeriod))
                return;
            var plans = _configReader.GetPlans();
            foreach (var plan in plans)
            {
                // A plan whose picture cannot be built yields null and is skipped without writing
                // a file.
                var fileName = GetFileName(_lastUnloadPeriodDate, _unloadPeriod, plan.Name);
                var bitmap = CreateHeatMapsPicture(_lastUnloadPeriodDate, _lastUnloadPeriodDate + GetTimePeriod(_unloadPeriod), plan,
                    _heatMapChannelsIds);
                if (bitmap == null)
                    continue;
                // If Save throws, the loop stops for this tick and the remaining plans are retried
                // with the unchanged window.
                bitmap.Save(fileName, ImageFormat.Jpeg);
                bitmap.Dispose();
            }
            _lastUnloadPeriodDate = currentTime;
        }
        catch (Exception ex)
        {
            LogHelper.LogException(ex, "Исключение в автовыгрузке данных тепловых карт");
        }
    }

    /// <summary>
    /// Builds PlanWithHeatMap_&lt;plan name&gt;_&lt;start stamp&gt;.jpg inside the save folder,
    /// using the plan name as it stands.
    /// </summary>
    private string GetFileName(DateTime periodStartTime, PeopleCountingReportPeriodDuration unloadPeriod, string planName)
    {
        var dateTime = GetStartDateTime(periodStartTime, unloadPeriod);
        var fileName = "PlanWithHeatMap" + UnderScore + planName + UnderScore + dateTime + JpgFileExt;   
        var path = Path.Combine(_pathToSave, fileName);
        return path;
    }

    /// <summary>
    /// Formats the local start time with a precision that matches the period: down to minutes for
    /// Minute, hours for Hour, and only day, month and year for Day, Week and Month. The date part
    /// is separated from the time part by #.
    /// </summary>
    private static string GetStartDateTime(DateTime periodStartTime, PeopleCountingReportPeriodDuration unloadPeriod)
    {
        switch (unloadPeriod)
        {
            case PeopleCountingReportPeriodDuration.Minute:
                return $"{periodStartTime.ToLocalTime():ddMMyyyy#HH_mm}";
            case PeopleCountingReportPeriodDuration.Hour:
                return $"{periodStartTime.ToLocalTime():ddMMyyyy#HH}";
            case PeopleCountingReportPeriodDuration.Day:
                return $"{periodStartTime.ToLocalTime():ddMMyyyy}";
            case PeopleCountingReportPeriodDuration.Week:
                return $"{periodStartTime.ToLocalTime():ddMMyyyy}";
            case PeopleCountingReportPeriodDuration.Month:
                return $"{periodStartTime.ToLocalTime():ddMMyyyy}";
            default:
                throw new NotImplementedException("Unrecognized PeriodDuration");
        }
    }

    /// <summary>
    /// Reports a new period when the single matching field of the two local times differs, and only
    /// that field is compared. Week fires only on a Monday whose day of the month differs from that
    /// of the last unload.
    /// </summary>
    private static bool IsTimeExceeded(DateTime currentTime, DateTime lastTime, PeopleCountingReportPeriodDuration unloadPeriod)
    {
        switch (unloadPeriod)
        {
            case PeopleCountingReportPeriodDuration.Minute:
                return !(currentTime.Minute == lastTime.Minute);
            case PeopleCountingReportPeriodDuration.Hour:
                return !(currentTime.Hour == lastTime.Hour);
            case PeopleCountingReportPeriodDuration.Day:
                return !(currentTime.Day == lastTime.Day);
            case PeopleCountingReportPeriodDuration.Week:
                return currentTime.DayOfWeek == DayOfWeek.Monday && !(currentTime.Day == lastTime.Day);
            case PeopleCountingReportPeriodDuration.Month:
                return !(currentTime.Month == lastTime.Month);
            default:
                throw new NotImplementedException("Unrecognized PeriodDuration");
        }
    }

    /// <summary>
    /// Returns null when no given channel lies on the plan, when no channel yields a thumbnail, or
    /// when composing fails. Otherwise the caller owns the returned bitmap and must dispose it.
    /// </summary>
    private Bitmap CreateHeatMapsPicture(DateTime startTime, DateTime endTime, IPlanDescription planDescription, List<Guid> channelIds)
    {
        var heatMaps = new Dictionary<Guid, Bitmap>();
        var heatMapArchiveData = new HeatMapImageService(_eventsReader, _configReader);
        var finalChannelIds = PlanHeatMapComposer.FilterCamerasOnPlan(planDescription, channelIds);
        if (finalChannelIds == null || finalChannelIds.Count == 0)
        {
            return null;
        }
        // The render parameters cover every plan channel for the window and are applied once,
        // before thumbnails are fetched channel by channel.
        var mergedParams = ImageRenderParameters.Create(_eventsReader,
                                                          _configReader,
                                                          finalChannelIds, startTime,
                                                          endTime);
        heatMapArchiveData.ApplyOptions(mergedParams);
        foreach (var channelId in finalChannelIds)
        {
            var calculatedHeatMap = heatMapArchiveData.GetThumbnail(channelId);
            if (calculatedHeatMap != null)
                heatMaps.Add(channelId, calculatedHeatMap);
        }

        if (heatMaps.Count == 0)
        {
            LogHelper.WriteInfo("Не удалось создать тепловые карты для размещения на плане");
            return null;
        }

        var finalHeatMapWithPlan = PlanHeatMapComposer.ComposeHeatMapOnPlan(planDescription, heatMaps);
        // Per-channel bitmaps are released once the composed picture has been built.
        PlanHeatMapComposer.DisposeBitmaps(heatMaps.Values.ToList());
        heatMapArchiveData.Dispose();
        if (finalHeatMapWithPlan == null)
        {
            LogHelper.WriteInfo("Не удалось разместить тепловые карты на плане" +
                                     ". Все выбранные каналы должны быть привязаны к одному плану");
            return null;
        }
        return finalHeatMapWithPlan;
    }

    public void Stop()
    {
        // Change(-1, -1) disables further callbacks before the timer is disposed.
        _timer.Change(-1, -1);
        _timer.Dispose();
    }
}
