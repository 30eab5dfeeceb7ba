/*
 * Reports line crossing alarms for the lines enabled in the camera's configuration. Reset fetches
 * that configuration over CGI, collects the enabled line indexes, reads each line's start and stop
 * points and the stream resolution, and rebuilds the line table. Reset must run before
 * HandleEvent, which dereferences that table. HandleEvent scans status text for per-line alarm
 * flags. For each known line whose flag changed, it raises an event carrying the line geometry,
 * the new state and the resolution, on both on and off transitions.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.LineCrossing;
using CameraLineCrossingDetectionEvent = Basic.Device.Analysts.LineCrossing.CameraLineCrossingDetectionEvent;

internal class LineCrossingAnalyst :
        AnalystEventSource
{
    private readonly ConnectionParameters _connectionParameters;
    private readonly CgiCommandExecutor _cgiCommandExecutor;

    /// <summary>
    /// Keyed by the one-based line id used in the alarm status text; this is null until Reset runs.
    /// </summary>
    private Dictionary<int, MilesightCamFrameProvidingParamsProvider> _lines;
    private int _width;
    private int _height;

    public LineCrossingAnalyst(
            ConnectionParameters connectionParameters,
            CgiCommandExecutor cgiCommandExecutor)
    {
        _connectionParameters = connectionParameters;
        _cgiCommandExecutor = cgiCommandExecutor;
    }

    public override void HandleEvent(string notificationData)
    {
        // There are no enabled lines, or the configuration fetch failed, so nothing can match.
        if (!_lines.Any())
        {
            return;
        }

        var matches = Regex.Matches(
                notificationData,
                @"linecrossing(?<lineid>\d+)_alarm_status=(?<status>\d)");

        // Each line's flag is tracked separately, and unlike the other analysts both on and off
        // changes are reported.
        foreach (Match match in matches)
        {
            string lineIdString = match.Groups["lineid"].Value;
            int lineId = int.Parse(lineIdString);

            // Ids absent from the table, such as those of disabled lines, are ignored.
            if (_lines.TryGetValue(lineId, out var analystParams))
            {
                bool isAlarmOn = match.Groups["status"].Value == "1";
                bool isSameState = analystParams.IsStateEqualTo(isAlarmOn);

                if (!isSameState)
                {
                    analystParams.SetState(isAlarmOn);

                    var eventArgs =
                            new CameraLineCrossingDetectionEvent(
                                    analystParams.StartPoint.X,
                                    analystParams.StartPoint.Y,
                                    analystParams.StopPoint.X,
                                    analystParams.StopPoint.Y,
                                    analystParams.Id,
                                    isAlarmOn,
                                    _width,
                                    _height);

                    NotifyEventReceiver(eventArgs);
                }
            }
        }
    }

    /// <summary>
    /// Builds the table from the zero-based enabled indexes. Keys come from the params' Id, so
    /// index 0 is stored under 1, and a repeated index would make Dictionary.Add throw.
    /// </summary>
    private static Dictionary<int, MilesightCamFrameProvidingParamsProvider> InitializeLinesExceptWithId(
            string cameraCfgData,
            IEnumerable<int> enabledLinesIdToList)
    {
        var result = new Dictionary<int, MilesightCamFrameProvidingParamsProvider>();

        foreach (int i in enabledLinesIdToList)
        {
            var paramsProvider = GetLineParamsProvider(cameraCfgData, i);
            result.Add(paramsProvider.Id, paramsProvider);
        }

        return result;
    }

    /// <summary>
    /// Collects the indexes whose lineenable flag is 1, so 'lineenable_0=1 lineenable_1=0' gives
    /// [0].
    /// </summary>
    private static IEnumerable<int> GetEnabledLinesIdToList(string cameraCfgData)
    {
        var result = new List<int>();
        var matches = Regex.Matches(
                cameraCfgData,
                @"lineenable_(?<index>\d+)=(?<status>\d)");

        foreach (Match match in matches)
        {
            bool isEnabled = match.Groups["status"].Value == "1";

            if (!isEnabled)
            {
                continue;
            }

            string number = match.Groups["index"].Value;
            int id = int.Parse(number);

            result.Add(id);
        }

        return result;
    }

    /// <summary>
    /// Reads the four coordinates keyed by the zero-based index; any missing key gives 0 for that
    /// coordinate.
    /// </summary>
    private static MilesightCamFrameProvidingParamsProvider GetLineParamsProvider(
            string cameraCfgData,
            int index)
    {
        string startXPattern = $"startX_{index}=(?<startx>\\d+)";

        int startX = GetValue(
                cameraCfgData,
                startXPattern,
                "startx");

        string startYPattern = $"startY_{index}=(?<starty>\\d+)";

        int startY = GetValue(
                cameraCfgData,
                startYPattern,
                "starty");

        string stopXPattern = $"stopX_{index}=(?<stopx>\\d+)";

        int stopX = GetValue(
                cameraCfgData,
                stopXPattern,
                "stopx");

        string stopYPattern = $"stopY_{index}=(?<stopy>\\d+)";

        int stopY = GetValue(
                cameraCfgData,
                stopYPattern,
                "stopy");

        // during initialization counter is zero-based
        int lineId = index + 1;

        var start = new Point(startX, startY);
        var stop = new Point(stopX, stopY);

        return new MilesightCamFrameProvidingParamsProvider(lineId, start, stop);
    }

    /// <summary>
    /// Returns the named group of the first match as an int, or 0 when the pattern does not match.
    /// Digits too large for int make int.Parse throw.
    /// </summary>
    private static int GetValue(
            string dataToSearchIn,
            string pattern,
            string groupName)
    {
        var valueMatch = Regex.Match(dataToSearchIn, pattern);

        if (!valueMatch.Success)
        {
            return 0;
        }

        return int.Parse(valueMatch.Groups[groupName].Value);
    }

    public override void Reset()
    {
        string cameraCfgData = HttpRequestExecutor.ExecuteGetRequest(
                _cgiCommandExecutor,
                _connectionParameters,
                "/cgi-bin/operator/operator.cgi?action=get.vca.alllinecrossing&format=inf");

        // On a failed request the table is set to empty rather than left null, so HandleEvent
        // returns early. Width and height keep their previous values.
        if (cameraCfgData == null)
        {
            Logger.Warn("Can not initialize camera line crossing analyst. Settings are not received.");
            _lines = new Dictionary<int, MilesightCamFrameProvidingParamsProvider>();
            return;
        }

        var enabledLinesIdToList = GetEnabledLinesIdToList(cameraCfgData);

        _lines = InitializeLinesExceptWithId(cameraCfgData, enabledLinesIdToList);

        // The resolution comes from the same reply and is attached to every line event; a missing
        // key gives 0.
        _width = GetValue(
                cameraCfgData,
                "media_profile_resolution_width=(?<width>\\d+)",
                "width");

        _height = GetValue(
                cameraCfgData,
                "media_profile_resolution_height=(?<height>\\d+)",
                "height");
    }
}
