/*
 * Polls a camera's operator CGI and turns the key=value text it returns into analyst events.
 * CameraBuiltInAnalystSubStream builds one AnalystEventSource for each built-in analyst the
 * connection reports as enabled. OpenStream subscribes to those sources, and each loop pass
 * fetches the alarm status text once and hands the same string to every source, which parses only
 * the keys it needs. AreaPeopleCountingSubStream works the same way with a single
 * AreaPeopleCounter, but it must first pass the region configuration to LoadAreas, because
 * HandleEvent walks the areas loaded there. ClearSources removes the subscriptions made in
 * OpenStream.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaPeopleCounting;
using Basic.Device.Analysts.Tampering;

/// <summary>
/// Holds a polygon, a rule name and the last on/off status, so a subclass can compare a new status
/// with the stored one through HasState and record it with SetState.
/// </summary>
abstract class AnalystBase
{
    /// <summary>
    /// Starts false, so an initial "off" status matches the stored value and counts as no change.
    /// </summary>
    private bool _isLastNotificationOn;
    private readonly List<PointF> _area;
    private readonly string _ruleName;

    public abstract RawEvent GetAlarmEvent();

    protected AnalystBase(List<PointF> area, string ruleName)
    {
        _area = area;
        _ruleName = ruleName;
    }

    public List<PointF> Polygon => _area;
    public string Name => _ruleName;

    public bool HasState(bool b)
    {
        return _isLastNotificationOn == b;
    }

    public void SetState(bool b)
    {
        _isLastNotificationOn = b;
    }
}

/// <summary>
/// Base for sources that parse one polled CGI response per HandleEvent call and forward any
/// resulting events through AnalystEventReceived. Reset does nothing unless a subclass overrides
/// it.
/// </summary>
abstract class AnalystEventSource
{
    public abstract void HandleEvent(string cgiResponse);
    public event Action<RawEvent> AnalystEventReceived;

    public virtual void Reset() { }
    
    /// <summary>
    /// Builds the regex "parameter=" followed by one digit and returns true only when the first
    /// match's digit is "1". A missing key leaves the group value empty, and any other digit also
    /// gives false.
    /// </summary>
    protected static bool ParseStatusFlag(string cgiResponse, string parameter)
    {
        string pattern = parameter + "=(?<status>\\d)";
        Match match = Regex.Match(cgiResponse, pattern);
        var statusValue = match.Groups["status"].Value == "1";
        return statusValue;
    }

    /// <summary>
    /// When no handler is attached, the null-conditional call drops the event silently.
    /// </summary>
    protected void NotifyEventReceiver(RawEvent rawEvent)
    {
        AnalystEventReceived?.Invoke(rawEvent);
    }
}

class CameraBuiltInAnalystSubStream : FrameProviderBase2
{
    /// <summary>
    /// Filled once in the constructor, so the set of sources stays fixed for this object's
    /// lifetime.
    /// </summary>
    private readonly IEnumerable<AnalystEventSource> analysts;
    /// <summary>
    /// Field initializers run before the base constructor, so this executor already exists when the
    /// constructor body calls GetMixedMetaAnalysts, which passes it on to the polygon-based
    /// sources.
    /// </summary>
    private readonly CgiCommandExecutor _cgiCommandExecutor = CgiCommandExecutorFactory.Create();
    /// <summary>
    /// WaitIfNeeded on this timer paces the loop before each status request.
    /// </summary>
    private readonly DelayTimer _waitInterval = new DelayTimer(200);

    public CameraBuiltInAnalystSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        analysts = GetMixedMetaAnalysts();
    }

    /// <summary>
    /// Resetting each source clears status left from an earlier run. Each call must be balanced by
    /// ClearSources, because a second OpenStream would attach the handler again and deliver every
    /// event twice. Returns true even when no analyst is enabled.
    /// </summary>
    protected override bool OpenStream(CancellationToken cancelationToken)
    {
        foreach (var analyst in analysts)
        {
            analyst.AnalystEventReceived += SendCameraBuiltInAnalystEvent;
            analyst.Reset();
        }

        return true;
    }

    protected override void ClearSources()
    {
        foreach (var analyst in analysts)
            analyst.AnalystEventReceived -= SendCameraBuiltInAnalystEvent;
    }

    /// <summary>
    /// A null response logs the problem and leaves the loop for good. AreaPeopleCountingSubStream
    /// instead keeps polling after a failed request.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested && !isRunning)
        {
            _waitInterval.WaitIfNeeded();
            var cgiResponse = HttpRequestExecutor.ExecuteGetRequest(_cgiCommandExecutor, ConParams,
                "/cgi-bin/operator/operator.cgi?action=get.all.alarmstatus&format=inf");
            if (cgiResponse == null)
            {
                Logger.Log("Can not get analysts alarm statuses.");
                break;
            }
            // Every source parses the same response string, in the order GetMixedMetaAnalysts
            // added them.
            foreach (var analyst in analysts)
                analyst.HandleEvent(cgiResponse);
        }
    }

    /// <summary>
    /// Each enabled check is independent, so any mix of sources is possible, including none. In
    /// that case the loop still polls but no source handles the response.
    /// </summary>
    private IEnumerable<AnalystEventSource> GetMixedMetaAnalysts()
    {
        var analysts = new List<AnalystEventSource>();
        if (ConnectionHelper.IsCameraBuiltInAnalystEnabled(ConParams, AnalystGuids.AnalystId1))
        {
            analysts.Add(new LineCrossingAnalyst(ConParams, _cgiCommandExecutor));
        }
        if (ConnectionHelper.IsCameraBuiltInAnalystEnabled(ConParams, AnalystGuids.AnalystId3))
        {
            analysts.Add(new RegionAlarmSource(ConParams, _cgiCommandExecutor));
        }
        if (ConnectionHelper.IsCameraBuiltInAnalystEnabled(ConParams, AnalystGuids.TamperingAnalystId))
        {
            analysts.Add(new TamperingAnalyst());
        }
        if (ConnectionHelper.IsCameraBuiltInAnalystEnabled(ConParams, AnalystGuids.AnalystId10))
        {
            analysts.Add(new ObjectLeftAlarmSource(ConParams, _cgiCommandExecutor));
        }
        if (ConnectionHelper.IsCameraBuiltInAnalystEnabled(ConParams, AnalystGuids.AnalystId8))
        {
            analysts.Add(new MilesightPeopleCountingAnalyst());
        }
        if (ConnectionHelper.IsCameraBuiltInAnalystEnabled(ConParams, AnalystGuids.AnalystId4))
        {
            analysts.Add(new AudioDetectionAnalyst());
        }
        return analysts;
    }
}

/// <summary>
/// Base for sources whose detection area is read from a CGI configuration action.
/// </summary>
abstract class PolygonAreaAnalyst : AnalystEventSource
{
    protected readonly ConnectionParameters ConnectionParameters;
    protected readonly CgiCommandExecutor cgiExecutor;

    protected PolygonAreaAnalyst(ConnectionParameters connectionParameters, CgiCommandExecutor cgiCommandExecutor)
    {
        ConnectionParameters = connectionParameters;
        cgiExecutor = cgiCommandExecutor;
    }

    /// <summary>
    /// Appends area to "action=" to build the request, and uses areaName as the key prefix when
    /// parsing. A failed request gives an empty list. X and y lists are paired by index and are
    /// expected to hold the same number of entries. A point is dropped when either coordinate is
    /// negative.
    /// </summary>
    protected List<PointF> LoadPolygon(string area, string areaName)
    {
        var getCommand = "/cgi-bin/operator/operator.cgi?action=" + area;
        var cgiResponse = HttpRequestExecutor.ExecuteGetRequest(cgiExecutor, ConnectionParameters, getCommand);
        if (cgiResponse == null)
        {
            Logger.Log($"Error when receiving the {areaName} area configuration from the device. Use default area");
            return new List<PointF>();
        }
    
        var xCoords = ExtractAreaAttributeFromCgiResponse(areaName, "x", cgiResponse);
        var yCoords = ExtractAreaAttributeFromCgiResponse(areaName, "y", cgiResponse);
    
        var result = new List<PointF>();
    
        for (var i = 0; i < xCoords.Length; i++)
        {
            var scaledX = xCoords[i];
            var scaledY = yCoords[i];
            if (scaledX < 0 || scaledY < 0)
                continue;
            var x = ScaledToPoint(scaledX);
            var y = ScaledToPoint(scaledY);
            var point = new PointF(x, y);
            result.Add(point);
        }
    
        return result;
    }

    /// <summary>
    /// Matches areaName_window_polygon_x = '...'; and splits the quoted text on colons, with empty
    /// entries removed. For example, '0:512:1024:' gives [0, 512, 1024]. A missing key leaves the
    /// group empty, so the result is an empty array and the polygon is empty.
    /// </summary>
    private static int[] ExtractAreaAttributeFromCgiResponse(string areaName, string attribute, string cgiResponse)
    {
        string pattern = areaName + "_window_polygon_"+attribute+"\\s*=\\s*'(?<coordinates>[^']*)';";
        var match = Regex.Match(cgiResponse, pattern);
        var coordinatesStr = match.Groups["coordinates"].Value;
        var xCoordsStr = coordinatesStr.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
        var xCoords = xCoordsStr.Select(coordinate => Convert.ToInt32(coordinate)).ToList();
        return xCoords.ToArray();
    }

    /// <summary>
    /// Passes the device value with source range 0 to 1024 and target range 0 to 1 to
    /// RangeMapper2.ToTarget.
    /// </summary>
    private static float ScaledToPoint(int scaledValue)
    {
        var valueS = RangeMapper2.ToTarget(scaledValue, 0d, 1024d, 0d, 1d);
        return (float)valueS;
    }
}

class TamperingAnalyst : AnalystEventSource
{
    private bool isLastNotificationOn = false;

    public override void Reset()
    {
        isLastNotificationOn = false;
    }

    /// <summary>
    /// The local flag shadows the field. The field changes only on a transition, and an event goes
    /// out only when the status turns on. For example, statuses 0,1,1,0,1 send events on the second
    /// and fifth polls. A missing key reads as off.
    /// </summary>
    public override void HandleEvent(string cgiResponse)
    {
        var isLastNotificationOn = ParseStatusFlag(cgiResponse, "tamper_alarm_status");
        if (isLastNotificationOn == this.isLastNotificationOn)
            return;
        
        this.isLastNotificationOn = isLastNotificationOn;
        if (!isLastNotificationOn)
            return;
        
        var ev = new CameraBuiltInTamperingEvent(TamperingType.Tampering);
        NotifyEventReceiver(ev);
    }
}

class AreaPeopleCounter : AnalystEventSource
{
    /// <summary>
    /// Null until LoadAreas runs, so calling HandleEvent first fails at the foreach.
    /// </summary>
    private List<CrowdZoneState> _areas;
    
    /// <summary>
    /// Last Environment.TickCount at which each area's count update was sent, keyed by Capacity,
    /// which HandleEvent treats as the area id. Every entry starts at 0.
    /// </summary>
    private Dictionary<int, int> _areaToLastRevocationTick;

    public void LoadAreas(string cgiResponse)
    {
        _areas = ExtractAreasFromCgiResponse(cgiResponse);
        // ToDictionary throws if two loaded areas share the same Capacity.
        _areaToLastRevocationTick = _areas.ToDictionary(area => area.Capacity, area => 0);
    }

    /// <summary>
    /// frame_alarm and stay_alarm are bitmasks, indexed by each area's CapacityLimit. In one pass
    /// an area can send a periodic count update and then a second update if its alarm state
    /// changed. Alarm-type checks run only on a change into alarm.
    /// </summary>
    public override void HandleEvent(string cgiResponse)
    {
        var frameAlarmStatus = GetIntFromCgiResponse(cgiResponse, "frame_alarm", "area common alarm");
        var peopleAlarmStatus = GetIntFromCgiResponse(cgiResponse, "stay_alarm", "people count alarm");
        var areaToPeople = GetAreaToPeopleCountFromCgiResponse(cgiResponse);
        foreach (var area in _areas)
        {
            int areaId = area.Capacity;
            bool isAlarmed = ByteArrayExtentions.IsBitSet(frameAlarmStatus, area.CapacityLimit);
            // When the response has no num entry for this id, the count stays at its default of 0.
            areaToPeople.TryGetValue(areaId, out var peopleCount);
            bool isTimeToNotifyPeople = IsTimeToNotifyAreaPeopleCount(areaId);
            if (isTimeToNotifyPeople)
                NotifyAreaPeopleCount(areaId, peopleCount, isAlarmed, area);
            // An unchanged state skips the extra update and the alarm checks.
            if (area.IsStateEqualTo(isAlarmed))
                continue;
            
            area.SetState(isAlarmed);
            NotifyAreaPeopleCount(areaId, peopleCount, isAlarmed, area);
            if (isAlarmed)
                CheckIfAlarmShouldBeNotified(cgiResponse, peopleAlarmStatus, peopleCount, area);
        }
    }

    /// <summary>
    /// The index group captures one digit, so only regions 0 to 9 are recognised, and disabled
    /// regions are skipped. The area id is the index plus one, so region2 becomes id 3. Thresholds
    /// that cannot be found are logged and become 0.
    /// </summary>
    private static List<CrowdZoneState> ExtractAreasFromCgiResponse(string cgiResponse)
    {
        var matches = Regex.Matches(cgiResponse, "regional_people_region(?<index>\\d)_enable=(?<status>\\d)");
        var areas = new List<CrowdZoneState>();

        foreach (Match match in matches)
        {
            var enabled = match.Groups["status"].Value == "1";

            if (!enabled)
                continue;

            var indexString = match.Groups["index"].Value;
            var index = int.Parse(indexString);

            var isEnabledTooHighAlarm = ParseStatusFlag(cgiResponse, $"regional_people_region{index}_maxstay_enable");
            var areaPeopleTooHighThreshold = GetIntFromCgiResponse(cgiResponse, $"regional_people_region{index}_maxstay", "maximum people threshold");
            var isEnabledTooLowAlarm = ParseStatusFlag(cgiResponse, $"regional_people_region{index}_minstay_enable");
            var areaPeopleTooLowThreshold = GetIntFromCgiResponse(cgiResponse, $"regional_people_region{index}_minstay", "insufficient people threshold");
            var isEnabledPeopleRemainsAlarm = ParseStatusFlag(cgiResponse, $"regional_people_region{index}_maxstaytime_enable");
            var areaId = index + 1;
            var polygonPoints = GetAreaFromCgiResponse(cgiResponse, index);
            var area = new CrowdZoneState(areaId, isEnabledTooHighAlarm, areaPeopleTooHighThreshold, isEnabledTooLowAlarm, areaPeopleTooLowThreshold, isEnabledPeopleRemainsAlarm, polygonPoints);
            areas.Add(area);
        }

        return areas;
    }

    /// <summary>
    /// Keys carry a single digit after "num". If a key appears again, the later value overwrites
    /// the earlier one. For example, "num1=4" gives {1: 4}.
    /// </summary>
    private static Dictionary<int, int> GetAreaToPeopleCountFromCgiResponse(string cgiResponse)
    {
        var result = new Dictionary<int, int>();
        var matches = Regex.Matches(cgiResponse, "num(?<areaid>\\d)=(?<count>\\d+)");

        foreach (Match match in matches)
        {
            var areaIdString = match.Groups["areaid"].Value;
            var areaId = int.Parse(areaIdString);

            var countString = match.Groups["count"].Value;
            var count = int.Parse(countString);

            result[areaId] = count;
        }

        return result;
    }

    /// <summary>
    /// Uses only the first match. When the key is absent it logs the readable name and returns 0.
    /// int.Parse throws on a digit string too large for int.
    /// </summary>
    private static int GetIntFromCgiResponse(string cgiResponse, string parameterName, string logName)
    {
        string pattern = parameterName + "=(?<value>\\d+)";
        var match = Regex.Match(cgiResponse, pattern);
        if (!match.Success)
        {
            Logger.Log($"Can not parse parameter {logName}. Parameter not found or its value is incorrect.");
            return 0;
        }
        var valueString = match.Groups["value"].Value;
        var result = int.Parse(valueString);
        return result;
    }

    /// <summary>
    /// Divides each value by 1024 directly, so 512 becomes 0.5. The regex admits only digits, so no
    /// negative values reach this step.
    /// </summary>
    private static List<PointF> GetAreaFromCgiResponse(string rule, int index)
    {
        var xCoords = ExtractAreaAttributeFromCgiResponse(index, "x", rule);
        var yCoords = ExtractAreaAttributeFromCgiResponse(index, "y", rule);

        var result = new List<PointF>();

        for (var i = 0; i < xCoords.Length; i++)
        {
            float x = xCoords[i] / 1024f;
            float y = yCoords[i] / 1024f;
            var point = new PointF(x, y);
            result.Add(point);
        }

        return result;
    }

    private static int[] ExtractAreaAttributeFromCgiResponse(int areaIndex, string attribute, string rule)
    {
        // The doubled braces produce a literal {1,4} in the pattern. Each number must be followed
        // by a colon, so "10:20:30" captures only "10:20:" and gives [10, 20].
        string pattern = $"regional_people_region{areaIndex}_polygon_{attribute}=(?<coordinates>(\\d{{1,4}}:)+)";
        var match = Regex.Match(rule, pattern);
        var coordinateString = match.Groups["coordinates"].Value;
        var xCoordsStr = coordinateString.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
        var xCoords = xCoordsStr.Select(coordinate => Convert.ToInt32(coordinate)).ToArray();
        return xCoords;
    }

    /// <summary>
    /// Returns false when the area's counter is disabled. Otherwise it scans every stay_alarmN=
    /// bitmask and returns true as soon as one has this area's bit set.
    /// </summary>
    private static bool IsLongAlarmAreaStillActive(string cgiResponse, CrowdZoneState area)
    {
        if (!area.IsCounterEnabled)
            return false;
        var matches = Regex.Matches(cgiResponse, "stay_alarm\\d+=(?<alarmareasbitmask>\\d+)");
        foreach (Match match in matches)
        {
            var areasString = match.Groups["alarmareasbitmask"].Value;
            var areas = int.Parse(areasString);
            bool isAreaInLongAlarm = ByteArrayExtentions.IsBitSet(areas, area.CapacityLimit);
            if (isAreaInLongAlarm)
                return true;
        }
        return false;
    }

    /// <summary>
    /// When this area's stay_alarm bit is set, the three checks run independently, so one call can
    /// send several alarm events. Otherwise only the stay-time check runs.
    /// </summary>
    private void CheckIfAlarmShouldBeNotified(string cgiResponse, int peopleAlarmStatus, int peopleCount, CrowdZoneState area)
    {
        var areaId = area.Capacity;
        var isPeopleAlarm = ByteArrayExtentions.IsBitSet(peopleAlarmStatus, area.CapacityLimit);
        if (isPeopleAlarm)
        {
            bool isTooHigh= area.IsAboveLowerBound(peopleCount);
            if (isTooHigh)
                NotifyRegionalPeopleCountAlarm(areaId, AreaPeopleCountingAlarmType.PeopleCountExceeded);
            bool isTooLow = area.IsBelowUpperBound(peopleCount);
            if (isTooLow)
                NotifyRegionalPeopleCountAlarm(areaId, AreaPeopleCountingAlarmType.PeopleCountInsufficient);
            bool isLongStay = IsLongAlarmAreaStillActive(cgiResponse, area);
            if (isLongStay)
                NotifyRegionalPeopleCountAlarm(areaId, AreaPeopleCountingAlarmType.PeopleStayTimeExceeded);
        }
        else if (IsLongAlarmAreaStillActive(cgiResponse, area))
        {
            NotifyRegionalPeopleCountAlarm(areaId, AreaPeopleCountingAlarmType.PeopleStayTimeExceeded);
        }
    }

    private void NotifyRegionalPeopleCountAlarm(int areaId, AreaPeopleCountingAlarmType type)
    {
        var ev = new CameraBuiltInAreaPeopleCountingAlarmEvent(areaId, type);
        NotifyEventReceiver(ev);
    }

    /// <summary>
    /// Passes the stored tick and 1000 to TimeoutHelper.IsTimeout. The id always exists here,
    /// because HandleEvent takes it from the same areas that built the dictionary.
    /// </summary>
    private bool IsTimeToNotifyAreaPeopleCount(int areaId)
    {
        var tick = _areaToLastRevocationTick[areaId];
        bool result = TimeoutHelper.IsTimeout(tick, 1000d);
        return result;
    }

    private void NotifyAreaPeopleCount(int areaId, int peopleCount, bool inAlarm, CrowdZoneState data)
    {
        // The tick is stored before the event is raised, so an update sent because of a state
        // change also pushes back the next periodic update.
        _areaToLastRevocationTick[areaId] = Environment.TickCount;
        var ev = new CameraBuiltInAreaPeopleCounterUpdatedEvent(areaId, peopleCount, inAlarm, data.RegionPoints);
        NotifyEventReceiver(ev);
    }
}

class AreaPeopleCountingSubStream : FrameProviderBase2
{
    private readonly AreaPeopleCounter _facesAnalyst;
    private readonly CgiCommandExecutor _cgiCommandExecutor = CgiCommandExecutorFactory.Create();
    private readonly DelayTimer _waitInterval = new DelayTimer(200);

    public AreaPeopleCountingSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        _facesAnalyst = new AreaPeopleCounter();
    }

    /// <summary>
    /// The configuration is fetched only once. On failure it logs a throttled error and returns
    /// false without subscribing. The handler is attached before LoadAreas so it is in place before
    /// the first poll.
    /// </summary>
    protected override bool OpenStream(CancellationToken cancelationToken)
    {
        string getAllRulesDataCommand = "/cgi-bin/operator/operator.cgi?action=get.regional.people&format=inf";

        var cgiResponse = HttpRequestExecutor.ExecuteGetRequest(_cgiCommandExecutor, ConParams, getAllRulesDataCommand);
        if (cgiResponse == null)
        {
            authenticationLog.ThrottledError("Milesight regional people counting substream", "Substream is not started because analyst settings is not received", false);
            return false;
        }

        _facesAnalyst.AnalystEventReceived += SendCameraBuiltInAnalystEvent;
        _facesAnalyst.LoadAreas(cgiResponse);

        return true;
    }

    protected override void ClearSources()
    {
        _facesAnalyst.AnalystEventReceived -= SendCameraBuiltInAnalystEvent;
    }

    /// <summary>
    /// A failed detection request is logged and the loop keeps polling after the next wait.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        string getRegionalPeopleDetectData = "/cgi-bin/operator/operator.cgi?action=get.regional.people.detectdata&format=inf";
        while (!cancellationToken.IsCancellationRequested && !isRunning)
        {
            _waitInterval.WaitIfNeeded();
            var cgiResponse = HttpRequestExecutor.ExecuteGetRequest(_cgiCommandExecutor, ConParams, getRegionalPeopleDetectData);
            if (cgiResponse == null)
            {
                authenticationLog.ThrottledError("Milesight regional people counting substream", "Analyst detection data is not received.", false);
                continue;
            }
            _facesAnalyst.HandleEvent(cgiResponse);
        }
    }
}
