// ReSharper disable ConvertIfStatementToSwitchStatement

using System;

using Gardalor;
using Gardalor.Analysis.TrackerNS;
using CommonTools.Algorithms.Tracking;
using System.Windows;

using Trajectory = CommonTools.Algorithms.Tracking.Trajectory;

/// <summary>
/// Подключаем счетчик трекинга.
/// </summary>
public class FrameRateMonitor
{
    private readonly IMcLogger _logger;
    private readonly string _title;

    /// <summary>
    /// Counts reports written and is never reset, so it numbers every report of this monitor.
    /// </summary>
    private int _updateCount;
    private readonly Guid _channelId;
    private int _frameCount;
    private readonly int _reportIntervalSeconds;

    /// <summary>
    /// Buckets of the gap in milliseconds between consecutive frames, filled by RecordFrame and
    /// cleared after each report. _count0To100 is the sum of the ten 10 ms buckets and also counts
    /// gaps that fit none of them.
    /// </summary>
    private int _count0To9; // [0-9]
    private int _count10To19; // [10-19]
    private int _count20To29; // [20-29]
    private int _count30To39; // [30-39]
    private int _count40To49; // [40-49]
    private int _count50To59; // [50-59]
    private int _count60To69; // [60-69]
    private int _count70To79; // [70-79]
    private int _count80To89; // [80-89]
    private int _count90To100; // [90-100]
    private int _count0To100; // [0-100]
    private int _count101To200; // [101-200]
    private int _count201To1000; // [201-1000]
    private int _countOver1000; // [1001-...]

    /// <summary>
    /// MinValue marks that no frame has been seen yet; the first RecordFrame call replaces it.
    /// </summary>
    private DateTime _reportStartTime = DateTime.MinValue;
    private DateTime _lastFrameTime = DateTime.MinValue;
    /// <summary>
    /// Time of the frame that ended the longest gap. It is not reset, because resetting
    /// _maxInterval to int.MinValue makes the next gap overwrite it.
    /// </summary>
    private DateTime _maxIntervalTime = DateTime.MinValue;

    /// <summary>
    /// Start at the extremes so the first measured gap sets both.
    /// </summary>
    private int _minInterval = int.MaxValue;
    private int _maxInterval = int.MinValue;

    public FrameRateMonitor(string title, string logger, Guid chanID)
    {
        _title = title;
        _logger = ActivityLogger.FileLogger(logger);
        _channelId = chanID;
        _reportIntervalSeconds = 60; // 60 секунд - Интервал записи fps
    }

    public void RecordFrame(DateTime time)
    {
        // The first frame is counted as well, though it only sets the baseline and yields no gap.
        _frameCount++;

        if (_reportStartTime == DateTime.MinValue)
        {
            _reportStartTime = time;
            _lastFrameTime = time;

            return;
        }
        // Gap since the previous frame, truncated to whole milliseconds.
        var vTimeInterval = (int)(time - _lastFrameTime).TotalMilliseconds;
        // Zero and negative gaps never become the minimum.
        if (vTimeInterval < _minInterval && vTimeInterval > 0)
            _minInterval = vTimeInterval;
        if (vTimeInterval > _maxInterval)
        {
            _maxInterval = vTimeInterval;
            _maxIntervalTime = time;
        }

        // A negative gap enters this branch and adds to the 0-100 total, but it matches none of
        // the 10 ms buckets.
        if (vTimeInterval <= 100)
        {
            _count0To100++;
            if (vTimeInterval >= 0 && vTimeInterval <= 9) _count0To9++; else
            if (vTimeInterval >= 10 && vTimeInterval <= 19) _count10To19++; else
            if (vTimeInterval >= 20 && vTimeInterval <= 29) _count20To29++; else
            if (vTimeInterval >= 30 && vTimeInterval <= 39) _count30To39++; else
            if (vTimeInterval >= 40 && vTimeInterval <= 49) _count40To49++; else
            if (vTimeInterval >= 50 && vTimeInterval <= 59) _count50To59++; else
            if (vTimeInterval >= 60 && vTimeInterval <= 69) _count60To69++; else
            if (vTimeInterval >= 70 && vTimeInterval <= 79) _count70To79++; else
            if (vTimeInterval >= 80 && vTimeInterval <= 89) _count80To89++; else
            if (vTimeInterval >= 90) _count90To100++;
        }
        else
        {
            if (vTimeInterval > 100 && vTimeInterval <= 200) _count101To200++; else
            if (vTimeInterval > 200 && vTimeInterval <= 1000) _count201To1000++; else
            if (vTimeInterval > 1000) _countOver1000++;
        }
        _lastFrameTime = time;

        // A report is due when the clock minute changes, not after 60 elapsed seconds. Starting at
        // hh:15:40, the first frame at hh:16:xx triggers it about 20 s later. The triggering
        // frame's gap is included in that report, and _lastFrameTime stays set, so the next gap is
        // measured from it.
        if (time.Minute == _reportStartTime.Minute) return;

        _reportStartTime = time;
        WriteReport();
        ResetCounters();
    }

    private void WriteReport()
    {
        _updateCount++;

        var vOutStr = string.Format("ChannelID: {0}",_channelId) + Environment.NewLine;
        vOutStr += string.Format("Update #{0}",_updateCount) + Environment.NewLine;
        // The frame rate divides the frame count by the fixed 60-second interval, whatever the
        // period's real length: 1500 frames gives 25 fps.
        vOutStr += string.Format("{0}: {1} {2} fps", _title, DateTime.Now.ToShortTimeString(), _frameCount / (double)_reportIntervalSeconds) + Environment.NewLine;
        vOutStr += string.Format("0-100 ms: {0};  ",_count0To100);
        // The ten bucket counts follow the total, in order from 0-9 ms up to 90-100 ms.
        vOutStr += string.Format("{0}, {1}, {2}, ", _count0To9, _count10To19, _count20To29);
        vOutStr += string.Format("{0}, {1}, {2}, ", _count30To39, _count40To49, _count50To59);
        vOutStr += string.Format("{0}, {1}, {2}, ", _count60To69, _count70To79, _count80To89);
        vOutStr += string.Format("{0}", _count90To100) + Environment.NewLine;
        vOutStr += string.Format("101-200 ms: {0}",_count101To200) + Environment.NewLine;
        vOutStr += string.Format("201-1000 ms: {0}",_count201To1000) + Environment.NewLine;
        vOutStr += string.Format(">1000 ms: {0}",_countOver1000) + Environment.NewLine;
        // If every gap in the period was zero or negative, tMin prints int.MaxValue.
        vOutStr += string.Format("tMin = {0}ms",_minInterval) + Environment.NewLine;
        vOutStr += string.Format("tMax = {0}ms ({1})", _maxInterval, _maxIntervalTime.ToLocalTime().ToString("HH:mm:ss.fff")) + Environment.NewLine;

        _logger.LogInfo(vOutStr);
    }

    /// <summary>
    /// Runs right after each report; _updateCount, _lastFrameTime, _reportStartTime and
    /// _maxIntervalTime keep their values.
    /// </summary>
    private void ResetCounters()
    {
        _frameCount = 0;
        _count0To100 = 0;

        _count0To9 = 0;
        _count10To19 = 0;
        _count20To29 = 0;
        _count30To39 = 0;
        _count40To49 = 0;
        _count50To59 = 0;
        _count60To69 = 0;
        _count70To79 = 0;
        _count80To89 = 0;
        _count90To100 = 0;
        _count101To200 = 0;
        _count201To1000 = 0;
        _countOver1000 = 0;

        _minInterval = int.MaxValue;
        _maxInterval = int.MinValue;
    }
}
