/*
 * Periodically writes plan images overlaid with heat maps to JPEG files in a configured folder.
 * The private constructor reads the general heat-map settings, collects the channels whose own
 * settings ask for saved data, and starts a timer that calls TryToSavePcData every ten seconds. If
 * settings are missing it returns early, leaving saving off and no timer. Each tick checks whether
 * the unload period has rolled over since the last save, then for each plan combines its channels'
 * heat maps over the elapsed period and saves the result. Dispose stops and releases the timer.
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
using Gardalor.Config;
using HeatMaps.Logic;

namespace HeatMaps
{
    public class SaveHmDataHelper: Singleton<SaveHmDataHelper>
    {
        /// <summary>
        /// Key under which heat-map settings are stored in both the general plugin settings and
        /// each channel's analyst settings.
        /// </summary>
        private readonly Guid _heatMapId = new Guid("EDF48EE0-78B0-45C0-93A0-98E739996124");

        private readonly bool _isNeedSaveHmData;
        private readonly string _pathToSavedHmData;
        private readonly PeopleCountingReportPeriodDuration _unloadPeriod;
        private DateTime _lastTimeSavedFile;
        private readonly List<Guid> _channels;
        private readonly int _timerPeriodMs = 10000;
        private readonly Timer _saveHmDataTimer;
        /// <summary>
        /// Set to 1 while a save is running; timer callbacks that find it already 1 return at once,
        /// so saves never overlap.
        /// </summary>
        private int _isSaving;

        private const string UnderscoreMarker = "_";
        private const string CountersFileNameExtension = ".jpg";

        private SaveHmDataHelper()
        {
            var generalSettings = AppHost.Config.PluginSettings;
            if (generalSettings == null)
                return;

            byte[] serializedSettings;
            if (!generalSettings.TryGetValue(_heatMapId, out serializedSettings) || serializedSettings == null)
                return;

            var heatMapGeneralSettings = SettingsSerializer.Deserialize(serializedSettings) as HeatMapGeneralSettings;

            if (heatMapGeneralSettings == null)
            {
                _isNeedSaveHmData = false;
                return;
            }

            _isNeedSaveHmData = true;
            _pathToSavedHmData = heatMapGeneralSettings.PathToSavedHMData;
            _unloadPeriod = heatMapGeneralSettings.SaveHMDataUnloadPeriod;
            _channels = GetAllChannelsToSaveHeatMaps();
            _lastTimeSavedFile = DateTime.UtcNow;
            // A failure to create the folder is only logged; the timer still starts.
            try
            {
                if (!Directory.Exists(_pathToSavedHmData))
                {
                    Directory.CreateDirectory(_pathToSavedHmData);
                }
            }
            catch(Exception e)
            {
                AppLogger.Error(e, "Ошибка при создании каталога");
            }

            // Due time 0 makes the first tick run immediately, on a thread-pool thread, and then
            // every 10000 ms.
            _saveHmDataTimer = new Timer(TryToSavePcData, null, 0, _timerPeriodMs);
        }

        private List<Guid> GetAllChannelsToSaveHeatMaps()
        {
            var channels = new List<Guid>();

            foreach (SecChannel secChannel in AppHost.Config.ChannelsConfig.SecChannels)
            {
                byte[] serializedSettings;
                // Channels without heat-map settings, or whose settings are not the
                // channel-specific type, are skipped; only ones with IsSaveHMData set are kept.
                if (secChannel.AnalystsSettings.TryGetValue(_heatMapId, out serializedSettings) && serializedSettings != null)
                {
                    var heatMapSettingsExternal = SettingsSerializer.Deserialize(serializedSettings) as HeatMapChannelSpecificSettings;
                    if (heatMapSettingsExternal != null && heatMapSettingsExternal.IsSaveHMData)
                    {
                        channels.Add(secChannel.Id);
                    }
                }
            }

            return channels;
        }

        private TimeSpan GetTimePeriod(PeopleCountingReportPeriodDuration saveHmDataDuration)
        {
            switch (saveHmDataDuration)
            {
                case PeopleCountingReportPeriodDuration.OneMinute:
                    return TimeSpan.FromMinutes(1);
                case PeopleCountingReportPeriodDuration.OneHour:
                    return TimeSpan.FromHours(1);
                case PeopleCountingReportPeriodDuration.OneDay:
                    return TimeSpan.FromDays(1);
                case PeopleCountingReportPeriodDuration.OneWeek:
                    return TimeSpan.FromDays(7);
                case PeopleCountingReportPeriodDuration.OneMonth:
                    // A month is taken as a fixed 30 days here, so the saved window does not
                    // follow calendar month length.
                    return TimeSpan.FromDays(30);
                default:
                    throw new NotImplementedException("Unrecognized PeriodDuration");
            }
        }

        public bool IsNeedSaveHmData => _isNeedSaveHmData;

        public void TryToSavePcData(object state)
        {
            if (Interlocked.CompareExchange(ref _isSaving, 1, 0) != 0)
                return;
            try
            {
                DateTime currentTime = DateTime.UtcNow;

                // Both times are converted to local time so period boundaries follow the local
                // clock.
                if (!IsTimeExceeded(currentTime.ToLocalTime(), _lastTimeSavedFile.ToLocalTime(), _unloadPeriod))
                    return;

                var plans = GetPlans();

                // GetPlans returns null for no plans, so an empty list stands in and the loop
                // simply does nothing.
                foreach (Plan plan in plans ?? new List<Plan>())
                {
                    var fileName = GetFileName(_lastTimeSavedFile, _unloadPeriod, plan.Name);
                    // The window runs from the last save time for one period length; for OneHour
                    // with a last save at 09:00:05 it covers 09:00:05 to 10:00:05.
                    Bitmap bitmap = GetPlanWithHeatMaps(_lastTimeSavedFile, _lastTimeSavedFile + GetTimePeriod(_unloadPeriod), plan, _channels);
                    // A plan with none of the saving channels, or whose heat maps could not be
                    // built, produces no file.
                    if (bitmap == null) 
                        continue;
                    try
                    {
                        bitmap.Save(fileName, ImageFormat.Jpeg);
                    }
                    finally
                    {
                        bitmap.Dispose();
                    }
                }

                // The next window starts at this tick's time. An exception earlier in the loop
                // skips this line, so the same period is retried on the next tick, rewriting files
                // already saved.
                _lastTimeSavedFile = currentTime;
            }
            catch (Exception e)
            {
                AppLogger.Error(e, "Исключение в автовыгрузке данных тепловых карт");
            }
            finally
            {
                Interlocked.Exchange(ref _isSaving, 0);
            }
        }

        private IEnumerable<Plan> GetPlans()
        {
            var plans = AppHost.Config.Plans;

            if (plans == null || plans.Count == 0)
                return null;

            return plans;
        }

        private string GetFileName(DateTime periodStartTime, PeopleCountingReportPeriodDuration unloadPeriod, string planName)
        {
            string startDateTime = GetStartDateTime(periodStartTime, unloadPeriod);
            // For example, plan "Hall" with OneHour gives PlanWithHeatMap_Hall_ followed by day,
            // month, four-digit year, '#' and hour, then .jpg, inside the configured folder.
            string fileName = "PlanWithHeatMap" + UnderscoreMarker + planName + UnderscoreMarker + startDateTime + CountersFileNameExtension;
            return Path.Combine(_pathToSavedHmData, fileName);
        }

        private static string GetStartDateTime(DateTime periodStartTime, PeopleCountingReportPeriodDuration unloadPeriod)
        {
            switch (unloadPeriod)
            {
                case PeopleCountingReportPeriodDuration.OneMinute:
                    return String.Format("{0:ddMMyyyy#HH_mm}", periodStartTime.ToLocalTime());
                case PeopleCountingReportPeriodDuration.OneHour:
                    return String.Format("{0:ddMMyyyy#HH}", periodStartTime.ToLocalTime());
                case PeopleCountingReportPeriodDuration.OneDay:
                    return String.Format("{0:ddMMyyyy}", periodStartTime.ToLocalTime());
                // Week and month periods use the same day-only stamp as a day period, taken from
                // the period's start time.
                case PeopleCountingReportPeriodDuration.OneWeek:
                    return String.Format("{0:ddMMyyyy}", periodStartTime.ToLocalTime());
                case PeopleCountingReportPeriodDuration.OneMonth:
                    return String.Format("{0:ddMMyyyy}", periodStartTime.ToLocalTime());
                default:
                    throw new NotImplementedException("Unrecognized PeriodDuration");
            }
        }

        private static bool IsTimeExceeded(DateTime currentTime, DateTime lastTime, PeopleCountingReportPeriodDuration unloadPeriod)
        {
            switch (unloadPeriod)
            {
                case PeopleCountingReportPeriodDuration.OneMinute:
                    // Only the single component is compared: with OneMinute, 09:59 against 10:00
                    // gives 59 versus 0 and so true.
                    return currentTime.Minute != lastTime.Minute;
                case PeopleCountingReportPeriodDuration.OneHour:
                    return currentTime.Hour != lastTime.Hour;
                case PeopleCountingReportPeriodDuration.OneDay:
                    return currentTime.Day != lastTime.Day;
                case PeopleCountingReportPeriodDuration.OneWeek:
                    // A week period rolls over only on a Monday whose day of month differs from
                    // the last save's, so the first tick on a new Monday triggers it.
                    return (currentTime.DayOfWeek == DayOfWeek.Monday) && (currentTime.Day != lastTime.Day);
                case PeopleCountingReportPeriodDuration.OneMonth:
                    return currentTime.Month != lastTime.Month;
                default:
                    throw new NotImplementedException("Unrecognized PeriodDuration");
            }
        }

        private Bitmap GetPlanWithHeatMaps(DateTime start, DateTime finish, Plan plan, List<Guid> channels)
        {
            var heatMapsDictionary = new Dictionary<Guid, Bitmap>();

            var providerManager = new PictureSource();

            // Оставляем только те каналы, которые привязаны к указанному плану.
            List<Guid> channelsOnPlan = HeatMapPlanCombiner.GetChannelsOnPlan(plan, channels);
            // Returns null when none of the saving channels is placed on this plan.
            if(channelsOnPlan == null || channelsOnPlan.Count == 0)
                return null;

            var statisticResult =
                HeatMapOptions.CreateForCameras(channelsOnPlan, start, finish);

            Bitmap planWithHeatMaps;
            try
            {
                // Thumbnails for every channel come from the provider after it is given the time
                // window and camera list.
                providerManager.InitializeDbAccess(statisticResult);

                foreach (Guid channel in channelsOnPlan)
                {
                    Bitmap bitmap = providerManager.GetThumbnail(channel);
                    if (bitmap != null)
                    {
                        heatMapsDictionary.Add(channel, bitmap);
                    }
                }

                // Channels whose thumbnail came back null are left out; if all did, no image is
                // produced.
                if (heatMapsDictionary.Count == 0)
                {
                    AppLogger.Warn("Не удалось создать тепловые карты для размещения на плане");
                    return null;
                }

                planWithHeatMaps = HeatMapPlanCombiner.CombineHeatMapImagesWithPlan(plan, heatMapsDictionary);
            }
            finally
            {
                // The per-channel thumbnails and the provider are released whether combining
                // succeeded or threw. Only the combined bitmap outlives this method, and the
                // caller disposes it after saving.
                HeatMapPlanCombiner.DisposeBitmaps(heatMapsDictionary.Values.ToList());
                providerManager.Dispose();
            }

            if (planWithHeatMaps == null)
            {
                AppLogger.Warn("Не удалось разместить тепловые карты на плане. Все выбранные каналы должны быть привязаны к одному плану");
                return null;
            }

            return planWithHeatMaps;
        }

        public void Dispose()
        {
            // The timer is null when the constructor returned early, so there is nothing to stop.
            if (_saveHmDataTimer == null)
                return;

            _saveHmDataTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _saveHmDataTimer.Dispose();
        }
    }
}
