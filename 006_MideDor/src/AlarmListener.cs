/*
 * Turns a camera's alarm message text into thermal alarm events. HandleDetections logs the text,
 * has AlarmMessageParser split it into items, and raises ThermalAlarmRaised with a temperature and
 * a rectangle for each over-temperature face item and each hot-spot item, after converting device
 * coordinates with _unitChanger. Repeat alarms for the same face id are held back by _tracker,
 * which is pruned from time to time. The JSON-mapped classes below are the item shapes the handler
 * tests for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gardalor;
using Basic.Device.Analysts.Events;
using Newtonsoft.Json;

internal class ThermalAlarmHandler
{
    #region Parameters

    private const double XCoordinateUnit = 8192;

    /// <summary>
    /// Passed with stored Environment.TickCount values to TimeHelper.IsElapsed; within this window
    /// a face id that already alarmed is skipped.
    /// </summary>
    private const int RefreshCycle = 25000;
    
    /// <summary>
    /// How often _tracker is pruned: 600,000, which is ten minutes if counted in milliseconds like
    /// Environment.TickCount.
    /// </summary>
    private const int CleanInterval = 1000 * 600;

    #endregion

    #region Fields

    private readonly RangeMapper _unitChanger = new RangeMapper(XCoordinateUnit, 0, 1, 0);

    /// <summary>
    /// Face ObjectId mapped to the Environment.TickCount at which its last alarm was raised.
    /// </summary>
    private readonly Dictionary<long, int> _tracker = new Dictionary<long, int>();

    private readonly IMcLogger _logger = Logger.Create("DevConMelnonexEvents");

    private int? _lastCleanTick = Environment.TickCount;

    #endregion

    #region Properties

    public event Action<CameraBuiltInThermalAlarmEvent> ThermalAlarmRaised;

    #endregion

    #region Public

    public void HandleDetections(string msg)
    {
        _logger.LogDebug(msg);
        var messages = AlarmMessageParser.ParseAlarmMessage(msg);
        foreach (var message in messages)
        {
            if (message is FaceDetectionItem temperatureNotify)
            {
                if (temperatureNotify.TemperatureInfo.IsOverTemp)
                {
                    var id = temperatureNotify.TemperatureInfo.ObjectId;
                    // An id that has never been seen always passes; a known id passes only once
                    // RefreshCycle has elapsed since its stored tick.
                    if (_tracker.TryGetValue(id, out var tick) && !Gardalor.Util.TimeHelper.IsElapsed(tick, RefreshCycle))
                    {
                        _logger.LogDebug("Found same face id " + id);
                        continue;
                    }
                    
                    // The tick is refreshed only when an alarm is raised, so a face that stays
                    // over temperature alarms again once per cycle instead of being silenced for
                    // good.
                    _tracker[id] = Environment.TickCount;
                    // BoundingBox is read as two corners [x1, y1, x2, y2] and must hold at least
                    // four values; for example, [100, 200, 300, 500] gives a width of 200 and a
                    // height of 300 before conversion.
                    var x = temperatureNotify.TemperatureInfo.BoundingBox[0];
                    var y = temperatureNotify.TemperatureInfo.BoundingBox[1];
                    var width = temperatureNotify.TemperatureInfo.BoundingBox[2] - x;
                    var height = temperatureNotify.TemperatureInfo.BoundingBox[3] - y;
                    var rect = new Rect(_unitChanger.Map(x), _unitChanger.Map(y),
                        _unitChanger.Map(width), _unitChanger.Map(height));
                    var notify = new CameraBuiltInThermalAlarmEvent(temperatureNotify.TemperatureInfo.HighTemperature, rect);
                    ThermalAlarmRaised?.Invoke(notify);
                }
            }
            else if (message is AlarmNotify hotNotify)
            {
                // A hot spot has only a point, so a box with a side of 0.2 is built around it.
                var x = _unitChanger.Map(hotNotify.Point[0]);
                var y = _unitChanger.Map(hotNotify.Point[1]);
                var rect = Inflate(x, y, 0.2);
                var notify = new CameraBuiltInThermalAlarmEvent(hotNotify.HotSpotValue, rect);
                ThermalAlarmRaised?.Invoke(notify);
            }
        }

        // Pruning only runs at the end of a call, so _tracker shrinks only while messages keep
        // arriving.
        if (IntervalTimer.HasTimedOut(ref _lastCleanTick, CleanInterval, false))
        {
            // Works on a snapshot, so entries can be removed without changing the dictionary while
            // it is being enumerated.
            var list = _tracker.ToList();
            foreach (var tick in list.Where(tick => Gardalor.Util.TimeHelper.IsElapsed(tick.Value, RefreshCycle)))
            {
                _tracker.Remove(tick.Key);
            }
        }
    }

    /// <summary>
    /// Builds a square with a side of width, centred on (x, y), then moves it back inside 0..1
    /// without shrinking it. With x = 0.95 and width 0.2 the edges are 0.85 and 1.05, and the
    /// square shifts left by 0.05 to span 0.8 to 1.0. With x = 0.05 the left edge is -0.05, so X is
    /// set to 0 and the square spans 0 to 0.2.
    /// </summary>
    private static Rect Inflate(double x, double y, double width)
    {
        var rect = new Rect(x, y, 0, 0);
        rect.Inflate(width / 2, width / 2);
        if (rect.Left < 0)
        {
            rect.X = 0;
        }

        if (rect.Right >= 1)
        {
            rect.X -=  (rect.Right - 1);
        }

        if (rect.Top < 0)
        {
            rect.Y = 0;
        }

        if (rect.Bottom >= 1)
        {
            rect.Y -= (rect.Bottom - 1);
        }

        return rect;
    }

    #endregion
}

/// <summary>
/// Common base of the parsed items; it has no members, and the handler tells items apart by their
/// concrete type.
/// </summary>
internal abstract class DetectionItemBase
{
    protected DetectionItemBase()
    {
    }
}

internal class FaceDetectionItem : DetectionItemBase
{
    [JsonProperty("Class")]
    public string ClassName { get; set; }

    [JsonProperty("CountInGroup")]
    public long CountInGroup { get; set; }

    [JsonProperty("DetectRegion")]
    public long[][] DetectRegion { get; set; }

    [JsonProperty("EventSeq")]
    public long EventSequence { get; set; }

    [JsonProperty("FrameSequence")]
    public long FrameSequence { get; set; }

    [JsonProperty("GroupID")]
    public long GroupId { get; set; }

    [JsonProperty("IndexInGroup")]
    public long IndexInGroup { get; set; }

    [JsonProperty("IsHaveSmallPic")]
    public bool HasSmallPicture { get; set; }

    /// <summary>
    /// Of all the face item's properties, only this one is read by HandleDetections.
    /// </summary>
    [JsonProperty("ManTempInfo")]
    public ManTemp TemperatureInfo { get; set; }

    [JsonProperty("Mark")]
    public long Mark { get; set; }

    [JsonProperty("Name")]
    public string Name { get; set; }

    [JsonProperty("Object")]
    public object AttachedObject { get; set; }

    [JsonProperty("PTS")]
    public long PresentationTimestamp { get; set; }

    [JsonProperty("PresetID")]
    public long PresetId { get; set; }

    [JsonProperty("RuleId")]
    public long RuleId { get; set; }

    [JsonProperty("Sequence")]
    public long Sequence { get; set; }

    [JsonProperty("Source")]
    public long Source { get; set; }

    [JsonProperty("Track")]
    public object Track { get; set; }

    [JsonProperty("UTC")]
    public long UtcSeconds { get; set; }

    [JsonProperty("UTCMS")]
    public long UtcMilliseconds { get; set; }
}

internal class AlarmNotify : DetectionItemBase
{
    [JsonProperty("AlarmCondition")]
    public string AlarmCondition { get; set; }

    /// <summary>
    /// Becomes the event's temperature; TemperatureUnit is not read.
    /// </summary>
    [JsonProperty("HotSpotValue")]
    public double HotSpotValue { get; set; }

    /// <summary>
    /// Read as [x, y]; it must hold at least two values.
    /// </summary>
    [JsonProperty("Point")]
    public long[] Point { get; set; }

    [JsonProperty("TemperatureUnit")]
    public string TemperatureUnit { get; set; }
}

internal class ManTemp
{
    [JsonProperty("BoundingBox")]
    public long[] BoundingBox { get; set; }

    [JsonProperty("HighTemp")]
    public double HighTemperature { get; set; }

    [JsonProperty("IsOverTemp")]
    public bool IsOverTemp { get; set; }

    [JsonProperty("IsUnderTemp")]
    public bool IsUnderTemperature { get; set; }

    [JsonProperty("ObjectID")]
    public long ObjectId { get; set; }

    [JsonProperty("TempUnit")]
    public long TempUnit { get; set; }
}
