/*
 * Video analysis plugin that runs three people-counting algorithms over each channel's motion maps
 * and turns their per-zone counts into events. Initialize must run before frames arrive, because
 * it builds the zones, perspective model, mode and counter list from channel settings.
 * ProcessFrame passes at most one frame every three seconds to ProcessFrameWithCounter. That
 * method collects counts from ready counters, combines them per zone, feeds the total to counters
 * still learning, and emits count, threshold, calm and visualisation events. ShowSettings runs a
 * modal editor that receives live frames while open, and ExportSettings turns a JSON zone snapshot
 * into binary-serialized channel settings.
 */
using Gardalor;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;
using CrowdCounter;
using CrowdCounter.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows;
using Localization;
using Strings = Localization.Strings;

[System.Runtime.InteropServices.Guid("65051ABD-6493-4078-A187-628A1E04FCEF")]
[PluginHasSettings]
[PluginGUILocalizedName("Plugins.CrowdCounter.CrowdCounterPluginName")]
public class CrowdCounterAnalyst : VideoAnalyst {
    public static string PluginFolder = @"Plugins\CrowdCounter";

    private CrowdCounterSettings _settings;

    // детекторные зоны
    private List<DetectZoneDef> _zones;

    // корректировка перспективы кадра изображения
    private PerspectiveModel _perspModel;

    // режим работы алгоритма определения числа людей
    private CrowdCounterMode _mode;

    // алгоритмы подсчёта
    private readonly MotionCounter _simpleCounter = new MotionCounter();
    /// <summary>
    /// Created in Initialize because it needs the plugin's model folder path; the other two
    /// counters take no arguments.
    /// </summary>
    private SoloCounter _randomCounter;
    private readonly CrowdDensityCounter _densityCounter = new CrowdDensityCounter();
    /// <summary>
    /// Fixed order of motion, solo and density counters; counts are gathered in this order,
    /// skipping counters that are not ready.
    /// </summary>
    private List<CounterBase> _counters;

    // количество вызовов обработчика кадра
    private int _numberOfCalls = 0;

    // минимальный интервал между обрабатываемыми кадрами, с
    private const int _subsampleCoef = 3;

    private DateTime _lastPluginTicks;
    /// <summary>
    /// Per-zone time of the last threshold check, indexed like DetectionAreas; MinValue lets the
    /// first check pass at once.
    /// </summary>
    private DateTime[] _notifyTicks;
    private DateTime _visEventTicks;

    // Held as object: a field of a WPF type keeps the analyst's class from loading where WPF is missing (the server under Mono).
    private object _pluginSettingsForm = null;

    // Период отправки события о превышении
    readonly TimeSpan _notifyPeriod = new TimeSpan(0, 0, 0, 10);
    // Период отправки данных для визуализации
    readonly TimeSpan _visDataPeriod = new TimeSpan(0, 0, 0, 1);

    public CrowdCounterAnalyst() {
    }

    /// <summary>
    /// Missing channel settings fall back to defaults, and perspective settings from the channel,
    /// when present, replace the ones stored with the plugin.
    /// </summary>
    public override void Initialize(Guid channelId, IPluginAnalystToolSet pluginAnalystToolSet, PluginEnvironment pluginEnvironment) {
        var settings = pluginEnvironment.pluginSettings.channelSpecificSettings as CrowdCounterSettings;
        var initSettings = settings ?? CrowdCounterSettings.DefaultSettings();
        initSettings.PerspectiveSettings = pluginEnvironment.channelSettings.perspectiveSettings as PerspectiveSettings ?? initSettings.PerspectiveSettings;

        _perspModel = new PerspectiveModel(initSettings.PerspectiveSettings);
        _zones = new List<DetectZoneDef>(initSettings.DetectionAreas);
        _mode = initSettings.Mode;
        _settings = initSettings;

        _lastPluginTicks = DateTime.Now;

        _notifyTicks = new DateTime[_settings.DetectionAreas.Count];
        for (var i = 0; i < _settings.DetectionAreas.Count; i++)
            _notifyTicks[i] = DateTime.MinValue;

        _visEventTicks = DateTime.MinValue;

        // SoloCounter's folder is the application path joined with Plugins\CrowdCounter and cc.
        var fullPath = System.IO.Path.Combine(AppInfoHolder.AppInfo.AppPath, PluginFolder, "cc");
        _randomCounter = new SoloCounter(fullPath);

        _counters = new List<CounterBase>() {
            _simpleCounter,
            _randomCounter,
            _densityCounter
        };
    }

    public override void ProcessFrame(ImageData imageData, MotionMap motionMap, BackgroundImage background) {
        if (motionMap == null) return;

        // Stamped before the throttle below, so the background timestamp follows every frame,
        // including frames that are not counted.
        background.Background.Timestamp = imageData.Timestamp;

        DateTime currcTicks = DateTime.Now;
        // Wall-clock throttle: with Initialize at t=0 and frames at 1 s, 2.5 s and 3.1 s, only the
        // 3.1 s frame is counted, and the next one must come at 6.1 s or later.
        if ((currcTicks - _lastPluginTicks).TotalSeconds < _subsampleCoef) return;
        _lastPluginTicks = currcTicks;

        ProcessFrameWithCounter(imageData, motionMap, background);
    }

    private void ProcessFrameWithCounter(ImageData imageData, MotionMap motionMap, BackgroundImage background) {
        try {
            var counts = new List<int[]>(_counters.Count);
            var sw = new Stopwatch();
            sw.Start();

            var log = "";
            foreach (var counter in _counters) {
                // Every counter prepares the frame whether or not it is ready, but only ready
                // counters add an array, so counts can hold fewer arrays than _counters. Counting
                // and state updates lock the counter instance.
                counter.PrepareFrame(imageData, motionMap, _zones, _perspModel);
                if (counter.IsReady) {
                    lock (counter) {
                        counts.Add(counter.CountPeople(imageData, motionMap, _zones, _perspModel, _mode, _settings));
                    }

                    log += "+";
                } else {
                    log += "-";
                }
            }

            // One value per zone from the collected arrays; their total across all zones is what
            // the not-ready counters receive below.
            var mean = StatisticsHelper.AverageColumns(counts, _zones.Count);

            var sum = 0;
            foreach (var item in mean) sum += item;

            foreach (var counter in _counters) {
                // Only counters that are not ready yet are updated, and only on calls whose number
                // is a multiple of their UpdateInterval, e.g. an interval of 5 gives calls 0, 5
                // and 10.
                if (counter.IsReady || _numberOfCalls%counter.UpdateInterval != 0) continue;

                lock (counter) {
                    counter.UpdateState(imageData, motionMap, _zones, _perspModel, sum, _mode);
                }
            }

            var msg = "";
            // Builds index:count pairs, e.g. means {3, 0} give "0:3;1:0;".
            for (int i = 0; i < _zones.Count; i++) {
                msg += i;
                msg += ":";
                msg += mean[i];
                msg += ";";
            }

            sw.Reset();

            var measureEvent = new CrowdCountEvent(msg);
            GenerateEvent(measureEvent, false);

            bool calm = true;
            for (int i = 0; i < mean.Length; ++i) {
                if (DateTime.Now.Subtract(_notifyTicks[i]) < _notifyPeriod) return;
                _notifyTicks[i] = DateTime.Now;

                var zoneCnt = mean[i];

                // A count above CntMax raises an alert carrying the zone name and count; a count
                // above CntMed but not above CntMax raises only a notice. E.g. CntMax 20, CntMed
                // 10 and count 15 give a notice.
                if (zoneCnt > _settings.DetectionAreas[i].CntMax) {
                    var alert = new CrowdCountAlertEvent(Strings.Plugins.CrowdCounter.AlertMessage) {
                        ZoneName = _zones[i].Name,
                        ZoneCnt = zoneCnt
                    };

                    GenerateEvent(alert, true);
                    calm = false;
                } else if (zoneCnt > _settings.DetectionAreas[i].CntMed) {
                    var notice = new CrowdCountNoticeEvent(Strings.Plugins.CrowdCounter.NoticeMessage);
                    GenerateEvent(notice, false);
                    calm = false;
                }
            }

            // Sent only when no checked zone went above its CntMed.
            if (calm) {
                var calmEvent = new CrowdCountCalmEvent(Strings.Plugins.CrowdCounter.CalmMessage);
                GenerateEvent(calmEvent, false);
            }

            // отправить события для визуализации
            if (DateTime.Now.Subtract(_visEventTicks) > _visDataPeriod) {
                // At most one visualisation event per second; the MinValue start lets the first
                // processed frame send one.
                _visEventTicks = DateTime.Now;

                var visEvent = new CrowdCountVisEvent("");
                for (var i = 0; i < mean.Length; ++i) {
                    // Each entry pairs a zone's combined count with that zone's rectangle,
                    // thresholds and name from the settings, in zone order.
                    var data = new CrowdCountZoneData() {
                        Cnt = mean[i],
                        ZoneRect = _settings.DetectionAreas[i].Zone,
                        MaxCnt = _settings.DetectionAreas[i].CntMax,
                        MedCnt = _settings.DetectionAreas[i].CntMed,
                        Name = _settings.DetectionAreas[i].Name
                    };

                    visEvent.Data.Add(data);
                }
                GenerateEvent(visEvent, false);
            }

            // Counts processed frames for the UpdateInterval schedule above.
            Interlocked.Increment(ref _numberOfCalls);
        } catch (Exception e) {
            // Exceptions from counting or from event generation are logged here instead of leaving
            // ProcessFrame.
            ErrorLogger.LogError(e, "Ошибка при попытке обработать кадр");
        }
    }

    public override void Dispose() {
    }

    /// <summary>
    /// Blocks in a modal editor while the host streams frames to it. The editor's settings are kept
    /// only when it reports NeedSaveSettings; otherwise the incoming settings are returned. In both
    /// cases Mode is set to Object.
    /// </summary>
    public override PluginSettings ShowSettings(Guid channelId,ISettingsHost settingsHost,PluginSettings settings) {
        var channelSpecSettings = settings.channelSpecificSettings as CrowdCounterSettings;

        var form = new CrowdCounterOptionsEditor(channelSpecSettings) {
            Owner = Application.Current?.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive)
        };
        _pluginSettingsForm = form;
        // Routes live frames into the open editor; the handler drops frames once the field is
        // cleared.
        settingsHost.SetFramesHandler(CrowdCounter_OnFrameReceived);
        form.ShowDialog();

        if (form.NeedSaveSettings) {
            channelSpecSettings = form.Settings;
        }

        // Locks the form itself, the same object the frame handler locks, so a frame update
        // already in progress finishes before the reference is cleared.
        lock (_pluginSettingsForm) {
            _pluginSettingsForm = null;
        }

        if (channelSpecSettings != null) {
            channelSpecSettings.Mode = CrowdCounterMode.Object;
        }

        var newSettingsObj = new PluginSettings() {
            generalSettings = settings.generalSettings,
            channelSpecificSettings = channelSpecSettings
        };

        return newSettingsObj;
    }

    private void CrowdCounter_OnFrameReceived(int sourceId, int frameNumber, int width, int height, byte[] data, int bytesPerLine) {
        // _pluginSettingsForm can be cleared at any time by the closing dialog, so it is read once.
        var form = _pluginSettingsForm;
        if (form == null) return;

        lock (form) {
            ((CrowdCounterOptionsEditor)form).UpdateFrame(sourceId, frameNumber, width, height, data, bytesPerLine);
        }
    }

    /// <summary>
    /// Maps a JSON zone snapshot to channel settings and binary-serializes them; an empty array
    /// means the mapper returned null.
    /// </summary>
    public byte[] ExportSettings(string serializedSettings) {
        var settings = ObjectLoader.DeserializeSettingsFromJson<ZoneSnapshot>(serializedSettings);
        var chanSettings = SettingsMapper.BuildSettings(settings);

        if (chanSettings == null)
            return new byte[] { };

        // сериализовать в объект и далее как обычно
        var ms = new MemoryStream();
        var bf = new BinaryFormatter();
        bf.Serialize(ms, chanSettings);

        return ms.ToArray();
    }
}
