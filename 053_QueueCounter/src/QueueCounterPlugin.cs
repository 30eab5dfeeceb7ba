/*
 * Turns video frames into per-zone queue counts and raises events from them. Initialize reads the
 * channel settings and builds the list of counting algorithms. ProcessFrame limits work to one
 * pass per 250 ms of wall-clock time and hands the frame to ProcessFrameInternal. That method runs
 * the enabled algorithms, merges their per-zone results with Reduce, combines them with
 * CountEstimator and averages them over a 10-second window. From those counts it raises summary,
 * alert and visualization events. ShowSettings opens the options dialog while the settings host
 * feeds it frames through OnFrameReceived, and the two share the _editor field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using QueueCounter;
using QueueCounter.Common;

[Guid("AFB97843-1E21-432D-92D7-B7A8E271B321")]
[PluginHasSettings]
[PluginGUILocalizedName("Plugins.QueueCounter.QueueCounterPluginName")]
public class QueueCounterPlugin : VideoAnalyst
{
    public static string PluginFolder = "Plugins\\QueueCounter";
    private List<DetectZoneDef> _detectionAreas = null;
    private int _maxTotal = 0;
    private int _medTotal = 0;
    private QueueCounterSettings _settings;
    private List<ZoneAnalyzerBase> _algorithms;
    const int DEFAULT_ALERT_DELAY = 120;
    const int DEFAULT_SMOOTH = 10;
    /// <summary>
    /// Wall-clock time of the last processed pass. Initialize sets it, so frames arriving within
    /// the first 250 ms are skipped.
    /// </summary>
    DateTime _pluginTime = DateTime.MinValue;
    /// <summary>
    /// One slot per zone holding the image timestamp of that zone's last alert. MinValue makes the
    /// first overflow pass the delay check at once.
    /// </summary>
    DateTime[] _LastAlertTimes;
    int frameCounter = 0;
    /// <summary>
    /// Counts processed passes and sets how often the summary event is raised.
    /// </summary>
    ulong summaryCounter = 0;
    // Held as object: a field of a WPF type keeps the analyst's class from loading where WPF is missing (the server under Mono).
    private object _editor = null;

    public override void Initialize(Guid channelGuid, IPluginAnalystToolSet toolSet, PluginEnvironment environment)
    {
        var settings = environment.pluginSettings.channelSpecificSettings as QueueCounterSettings;
        // Without channel-specific settings the defaults are used, and the channel's perspective
        // settings are attached either way.
        var stg = settings ?? QueueCounterSettings.DefaultSettings();
        stg.PerspectiveSettings = environment.channelSettings.perspectiveSettings as
            BasePerspectiveInitialiseSettings;
        _detectionAreas = new List<DetectZoneDef>(stg.DetectionAreas);
        _maxTotal = stg.CntMaxTotal;
        _medTotal = stg.CntMedTotal;
        _settings = stg;

        // Indexed like DetectionAreas, which ProcessFrameInternal relies on when it indexes alert
        // times by zone.
        _LastAlertTimes = new DateTime[_settings.DetectionAreas.Count];
        for (int i = 0; i < _LastAlertTimes.Length; i++)
            _LastAlertTimes[i] = DateTime.MinValue;

        _pluginTime = DateTime.Now;

        // создаем список алгоритмов - сначала базовый подсчет по зонам
        _algorithms =
            new List<ZoneAnalyzerBase>
            {
                new MotionZoneCounter()
            };

        int count = _settings.DetectionAreas.Count;
        // теперь попробуем определить только в том случае если надо - если вообще по всей зоне надо искать чтолибо
        for (int i = 0; i < count; i++)
        {
            // Only the first zone with StandingPeopleMode picks the extra algorithm. For example,
            // if zone 1 asks for algorithm 1 and zone 3 for algorithm 0, only
            // BackgroundChangeCounter is added, so the list never has more than two entries.
            bool seMode = _settings.DetectionAreas[i].StandingPeopleMode;
            if (seMode)
            {
                // узнаем какой алгоритм
                int algone = _settings.DetectionAreas[i].StandingPeopleAlgorithm;
                ZoneAnalyzerBase seq;
                switch (algone)
                {
                    case 0:
                        {
                            seq = new StillnessDetector();
                            break;
                        }
                    case 1:
                        {
                            seq = new BackgroundChangeCounter();
                            break;
                        }
                    // An unknown algorithm number makes Initialize fail with this exception.
                    default:
                        throw new ArgumentException("Неизвестный алгоритм подсчета длительного пребывания людей в очереди");
                }
                _algorithms.Add(seq);

                // если вообще должны искать, то дальше циклить нет смысла
                break;
            }
        }
    }

    TimeSpan _motionTimeThreshold = new TimeSpan(0, 0, 0, 0, 250);

    public override void ProcessFrame(ImageData image, MotionMap motionMap, BackgroundImage background)
    {
        if (motionMap == null)
            return;

        // Runs before the throttle check, so the background gets the image timestamp on every
        // frame, skipped ones included.
        background.Background.Timestamp = image.Timestamp;
        frameCounter++;

        DateTime currentTime = DateTime.Now;
        TimeSpan time = currentTime - _pluginTime;

        // The throttle uses DateTime.Now, not image timestamps. If frames arrive 40 ms apart, the
        // seventh one after a processed pass (280 ms) is the next one processed.
        if (time < _motionTimeThreshold)
            return;

        _pluginTime = currentTime;

        ProcessFrameInternal(image, motionMap, background);
    }

    /// <summary>
    /// Window of recent reduced counts, oldest first, which ApplySmoothing keeps trimmed to 10
    /// seconds of image time.
    /// </summary>
    private List<TimedIndices> values = new List<TimedIndices>();

    /// <summary>
    /// Drops entries more than 10 s older than currentTime, appends counts, and returns the
    /// per-zone mean rounded with Math.Round. For example, 3, 4 and 4 give 11/3 ≈ 3.67, which
    /// becomes 4, while 2.5 becomes 2 under banker's rounding.
    /// </summary>
    private int[] ApplySmoothing(DateTime currentTime, int[] counts)
    {
        int[] smooth = new int[counts.Length];

        // The comparison is strict, so an entry exactly 10 s old stays in the window.
        while (values.Count > 0 && (currentTime - values[0].Timestamp).TotalSeconds > DEFAULT_SMOOTH)
            values.RemoveAt(0);

        values.Add(new TimedIndices { Indices = counts, Timestamp = currentTime });

        for (int i = 0; i < values[0].Indices.Length; ++i)
        {
            int n = 0;
            double sum = 0;
            for (int j = 0; j < values.Count; ++j)
            {
                // Entries shorter than zone i are left out of both the sum and n, so each zone is
                // averaged only over the entries that have it.
                if (i < values[j].Indices.Length)
                {
                    sum += values[j].Indices[i];
                    n++;
                }
            }

            smooth[i] = (int)Math.Round(sum / n);
        }

        return smooth;
    }

    private void ProcessFrameInternal(ImageData image, MotionMap motionMap, BackgroundImage background)
    {
        try
        {
            var allAlgorithmResults = new List<int[]>(_algorithms.Count);

            DateTime currentTime = image.Timestamp;
            Stopwatch s = new Stopwatch();
            s.Start();
            string ts = "";
            // прокручиваемся по всем алгорбитмам
            foreach (ZoneAnalyzerBase algorithm in _algorithms)
            {
                // A disabled algorithm adds no row, so there can be fewer rows than algorithms.
                if (algorithm.IsEnabled)
                {
                    // выполняем вычисления для каждого из наших алгоритмов
                    // блокируем доступ к алгоритму на время вычислений
                    lock (algorithm)
                    {
                        int[] algorithmResult = algorithm.CountPerZone(image, motionMap, _detectionAreas, _settings);
                        // в общий массив складываем результаты подсчета каждого из них
                        allAlgorithmResults.Add(algorithmResult);
                    }
                    ts += "+";
                }
                else
                    ts += "-";
            }

            // Reduce rewrites the algorithms' result arrays in place before they are combined.
            Reduce(allAlgorithmResults, _detectionAreas.Count);
            // One value per zone from the merged rows.
            int[] discrits = CountEstimator.ReduceAllAlgorithmsResult(allAlgorithmResults, _detectionAreas.Count);
            string ttsa = "";
            int[] smoothed = ApplySmoothing(currentTime, discrits);
            // Builds a summary such as "0:3;1:5;" from the smoothed counts.
            for (int i = 0; i < _detectionAreas.Count; i++)
            {
                ttsa += i + ":";
                ttsa += smoothed[i] + ";";
            }

            s.Reset();

            // Fires on the first pass and then on every 24th pass.
            if ((summaryCounter++ % 24) == 0)
            {

                // генерируем событие со сводкой количеств во всех зонах
                var ext = new QueueCounter.Common.QueueCountEvent(ttsa);
                GenerateEvent(ext, false);

            }


            for (int i = 0; i < smoothed.Length; i++)
            {
                // The alert delay is measured in image time, separately for each zone.
                if ((currentTime - _LastAlertTimes[i]).TotalSeconds > DEFAULT_ALERT_DELAY)
                {
                    int zoneCount = smoothed[i];
                    DetectZoneDef zone = _settings.DetectionAreas[i];

                    // Only counts strictly above CntMax raise an alert, and the smoothed count is
                    // the one compared.
                    if (zoneCount > _settings.DetectionAreas[i].CntMax)
                    {
                        // если превысили максимум - генерируем событие оповещения, что очередь очень велика
                        QueueCountAlertEvent evt1 = new QueueCountAlertEvent(Guid.Empty, zone.Name, zoneCount, currentTime)
                        {
                            Comment = Localization.Strings.Plugins.QueueCounter.AlertMessage
                        };
                        GenerateEvent(evt1, true);
                        _LastAlertTimes[i] = currentTime;
                    }
                }
            }

            // собираем новое событие - с данными для визуализации на клиенте

            QueueCountVisEvent e = new QueueCountVisEvent("");
            // The visualization carries the counts before smoothing, while alerts use the smoothed
            // ones.
            for (int i = 0; i < discrits.Length; i++)
            {
                QueueCountZoneData qcd = new QueueCountZoneData();
                qcd.Cnt = discrits[i];
                qcd.ZoneRect = _settings.DetectionAreas[i].Zone;
                qcd.MaxCnt = _settings.DetectionAreas[i].CntMax;
                qcd.MedCnt = _settings.DetectionAreas[i].CntMed;
                qcd.Name = _settings.DetectionAreas[i].Name;

                e.Data.Add(qcd);
            }

            // генерируем событие для визуализации
            GenerateEvent(e, false);

            Interlocked.Increment(ref frameCounter);
        }
        catch (Exception x)
        {
            // Any failure in the pass is logged, and the next throttled frame is processed as
            // usual.
            ExceptionLogger.LogException(x, "Ошибка при попытке обработать кадр");
        }
    }

    /// <summary>
    /// Walks the rows in order and copies each non-negative entry into the same index of every row.
    /// Because rows are overwritten in place, the first row with a non-negative value for a zone
    /// wins. For example, rows [-1,3] and [4,-1] both end as [4,3], and a zone that is negative in
    /// every row keeps its values. Each row must be at least as long as any other row.
    /// </summary>
    private void Reduce(List<int[]> allAlgorithmResults, int count)
    {
        if (allAlgorithmResults == null || allAlgorithmResults.Count == 0)
            return;

        int algCount = allAlgorithmResults.Count;

        for (int i = 0; i < algCount; i++)
        {
            int[] values = allAlgorithmResults[i];
            int length = values.Length;

            for (int k = 0; k < length; k++)
            {
                if (values[k] < 0)
                    continue;

                int zoneCount = values[k];

                // копируем значение во все алгоритмы
                for (int j = 0; j < algCount; j++)
                {
                    allAlgorithmResults[j][k] = zoneCount;
                }
            }
        }
    }

    public override void Dispose()
    {
    }

    public override PluginSettings ShowSettings(Guid channelGuid, ISettingsHost settingsHost, PluginSettings pluginSettings)
    {
        // The dialog edits a copy, so the channel's current settings stay untouched until the
        // result is returned.
        QueueCounterSettings settings = new QueueCounterSettings((QueueCounterSettings)pluginSettings.channelSpecificSettings);
        _editor = new QueueCounterOptionsEditor(settings);
        QueueCounterOptionsEditor editor = (QueueCounterOptionsEditor)_editor;
        Application app = Application.Current;
        editor.Owner = app == null ? null : app.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
        // Registered before the modal ShowDialog so the editor receives live frames while it is
        // open.
        settingsHost.SetFramesHandler(new OnFrameReceivedHandler(OnFrameReceived));
        editor.ShowDialog();
        // If the editor does not ask to save, the unedited copy is returned.
        if (editor.NeedSaveSettings)
            settings = editor.Settings;
        // Locks the same object OnFrameReceived locks, so clearing the field waits for an
        // UpdateFrame already in progress.
        lock (_editor)
        {
            _editor = null;
        }

        return new PluginSettings
        {
            generalSettings = pluginSettings.generalSettings,
            channelSpecificSettings = settings
        };
    }

    private void OnFrameReceived(int width, int height, int stride, int format, byte[] data, int dataLength)
    {
        // The frame handler may run on another thread, so _editor is read once: the dialog may
        // already have closed and cleared it.
        var editor = _editor;
        if (editor != null)
        {
            lock (editor)
            {
                ((QueueCounterOptionsEditor)editor).UpdateFrame(width, height, stride, format, data, dataLength);
            }
        }
    }
}
