/*
 * Drives a camera's pan, tilt, zoom and focus by sending HTTP GET queries to ptz.cgi on channel 1,
 * and reads its capabilities and preset list. LoadDeviceInfo fetches both responses and hands them
 * to PtzResponseParser; until it succeeds, the preset list is empty. Each Start method stores the
 * action it sent, so the matching Stop sends "stop" with the same code. Screen points become
 * offsets from the screen center scaled toward a 16000-unit range, and area zoom uses the square
 * of how much the rectangle must grow to fill the screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.PTZ;
using Basic.Device.Ptz.Enums;

class PtzController3 : PtzControllerBase
{
    const int MinSpeed = 1;
    const int MaxSpeed = 8;
    const string StartAction = "start";
    const string StopAction = "stop";
    const string CapsQuery = "/cgi-bin/ptz.cgi?action=getCurrentProtocolCaps&channel=1";
    const string PresetsQuery = "/cgi-bin/ptz.cgi?action=getPresets&channel=1";
    /// <summary>
    /// MoveTo and ZoomArea both map to "Position"; they differ only in arg3, which carries the zoom
    /// for ZoomArea and 0 for MoveTo. Looking up an action missing from this table throws
    /// KeyNotFoundException.
    /// </summary>
    static readonly Dictionary<PtzAction, string> PtzActionCodes = new Dictionary<PtzAction, string>
        {
            { PtzAction.XLeft, "Left" },
            { PtzAction.XRight, "Right" },
            { PtzAction.YUp, "Up" },
            { PtzAction.YDown, "Down" },
            { PtzAction.XUpYLeft, "LeftUp" },
            { PtzAction.XDownYLeft, "LeftDown" },
            { PtzAction.XUpYRight, "RightUp" },
            { PtzAction.XDownYRight, "RightDown" },
            { PtzAction.ZoomIn, "ZoomTele" },
            { PtzAction.ZoomOut, "ZoomWide" },
            { PtzAction.FocusFar, "FocusFar" },
            { PtzAction.FocusNear, "FocusNear" },
            { PtzAction.ZoomArea, "Position" },
            { PtzAction.MoveTo, "Position" },
            { PtzAction.GotoPreset, "GotoPreset" },
        };
    /// <summary>
    /// These hold the last started action of each kind, so that StopMove, StopZoom and StopFocus
    /// can name it in their stop query.
    /// </summary>
    PtzAction _moveAction;
    PtzAction _zoomAction;
    PtzAction _focusAction;

    /// <summary>
    /// Entries are sorted by the device's numeric preset key; list position, not device index, is
    /// what GetPresetsNames and SetPresetPosition use.
    /// </summary>
    List<PresetEntry> _presets = new List<PresetEntry>();

    public PtzController3(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams)
    { }

    public override void LoadDeviceInfo()
    {
        string caps = HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams, CapsQuery);

        // An empty caps response still parses: IsSupported treats a missing parameter as
        // supported, so zoom, focus, pan and tilt all come out enabled.
        PtzCapabilities2 = PtzResponseParser.ParseCapabilities(caps);

        string presetsResponse = HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams, PresetsQuery);

        // A blank presets response leaves the current list unchanged.
        if (string.IsNullOrWhiteSpace(presetsResponse))
        {
            return;
        }

        // A preset group lacking a Name or Index line, or an Index that is not an integer, throws
        // inside the parser; that is logged here and the previous list is kept.
        try
        {
            _presets = PtzResponseParser.ParsePresets(presetsResponse);
        }
        catch
        {
            Logger.LogError(string.Format(
                "Get an error while parsing presets response from {0}:\n{1}",
                ConParams.Address,
                presetsResponse));
        }
    }

    public override string[] GetPresetsNames()
    {
        return _presets.Select(info => info.GetName()).ToArray();
    }

    public override void SetPresetPosition(int position)
    {
        // A position inside the list is turned into that preset's device index; any other value is
        // sent as it is.
        if (position >= 0 && position < _presets.Count)
        {
            position = _presets[position].GetIndex();
        }

        SendPtzCommand(StartAction, PtzAction.GotoPreset,
            arg2: position);
    }

    public override void MoveTo(Point center, Size screenSize)
    {
        // On a 1920x1080 screen, a click at (1440, 540) gives shift (480, 0) and factors (8, 14),
        // so the camera receives (3840, 0).
        Point pt = ToPtzCoordinates(center.X, center.Y, screenSize);
        SendPtzCommand(StartAction, PtzAction.MoveTo,
            arg1: pt.X, arg2: pt.Y);
    }

    public override void ShowRect(Rectangle rect, Size screenSize)
    {
        // Integer division, so a 5-pixel-wide rectangle at X 10 has center X 12.
        int rectCenterX = rect.X + rect.Width / 2;
        int rectCenterY = rect.Y + rect.Height / 2;
        Point center = ToPtzCoordinates(rectCenterX, rectCenterY, screenSize);

        int zoom = CalculateZoom(rect, screenSize);

        SendPtzCommand(StartAction, PtzAction.ZoomArea,
            arg1: center.X, arg2: center.Y, arg3: zoom);
    }

    protected override void StartMove(int x, int y)
    {
        _moveAction = PtzDirectionResolver2.Resolve(x, y);
        // ScaleSpeed maps the signed input speed into the range 1 to 8.
        int xArg = ScaleSpeed(x, 1, 8);
        int yArg = ScaleSpeed(y, 1, 8);

        // Single-axis moves send the speed in arg2 with arg1 zero; diagonal moves send the
        // vertical speed in arg1 and the horizontal speed in arg2.
        if (_moveAction == PtzAction.XLeft || _moveAction == PtzAction.XRight)
        {
            SendPtzCommand(StartAction, _moveAction,
                arg1: 0, arg2: xArg);
        }
        else if (_moveAction == PtzAction.YUp || _moveAction == PtzAction.YDown)
        {
            SendPtzCommand(StartAction, _moveAction,
                arg1: 0, arg2: yArg);
        }
        else
        {
            SendPtzCommand(StartAction, _moveAction,
                arg1: yArg, arg2: xArg);
        }
    }

    /// <summary>
    /// The speed argument is not used; zoom and focus queries carry all arguments as zero.
    /// </summary>
    protected override void StartZoomTele(int xySpeed)
    {
        _zoomAction = PtzAction.ZoomIn;
        SendPtzCommand(StartAction, _zoomAction);
    }

    protected override void StartZoomWide(int xySpeed)
    {
        _zoomAction = PtzAction.ZoomOut;
        SendPtzCommand(StartAction, _zoomAction);
    }

    protected override void StartFocusFar(int xySpeed)
    {
        _focusAction = PtzAction.FocusFar;
        SendPtzCommand(StartAction, _focusAction);
    }

    protected override void StartFocusNear(int xySpeed)
    {
        _focusAction = PtzAction.FocusNear;
        SendPtzCommand(StartAction, _focusAction);
    }

    protected override void StopMove()
    {
        SendPtzCommand(StopAction, _moveAction);
    }

    protected override void StopZoom()
    {
        SendPtzCommand(StopAction, _zoomAction);
    }

    protected override void StopFocus()
    {
        SendPtzCommand(StopAction, _focusAction);
    }

    static int CalculateZoom(Rectangle r, Size screenSize)
    {
        // A 480x270 rectangle on a 1920x1080 screen gives k1 = 4 and k2 = 4, so zoom = 16; the
        // smaller ratio is used, so the whole rectangle stays in view.
        double k1 = (double)screenSize.Width / r.Width;
        double k2 = (double)screenSize.Height / r.Height;
        double k = Math.Min(k1, k2);
        double zoom = Math.Pow(k, 2);

        return (int)Math.Round(zoom);
    }

    static Point ToPtzCoordinates(int x, int y, Size screenSize)
    {
        double shiftX = x - screenSize.Width / 2d;
        double shiftY = y - screenSize.Height / 2d;

        int resolution = 16000;
        // Integer division: 16000 / 1920 = 8, not 8.33, so the full scaled range is a bit under
        // 16000. A zero width or height throws DivideByZeroException.
        int k1 = resolution / screenSize.Width;
        int k2 = resolution / screenSize.Height;

        int ptzX = (int)(shiftX * k1);
        int ptzY = (int)(shiftY * k2);

        return new Point(x: ptzX, y: ptzY);
    }

    void SendPtzCommand(string action, PtzAction ptzAction, int arg1 = 0, int arg2 = 0, int arg3 = 0)
    {
        string code = PtzActionCodes[ptzAction];
        // All three arguments are always present in the query, zero when the caller gives none.
        string query =
            string.Format("/cgi-bin/ptz.cgi?action={0}", action) +
            "&channel=1" +
            string.Format("&code={0}", code) +
            string.Format("&arg1={0}", arg1) +
            string.Format("&arg2={0}", arg2) +
            string.Format("&arg3={0}", arg3);

        HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams, query);
    }
}

static class PtzResponseParser
{
    /// <summary>
    /// Matches lines of the form presets[N].Field=value, where value runs to the end of the line.
    /// </summary>
    static readonly Regex PresetRegex =
        new Regex(@"presets\[(?<index>\d+)\]\.(?<valueName>\w+)=(?<value>([^\n\r]+))");

    public static List<PresetEntry> ParsePresets(string presetsResponse)
    {
        MatchCollection matches = PresetRegex.Matches(presetsResponse);
        if (matches.Count == 0)
        {
            return new List<PresetEntry>();
        }

        // Groups all fields of one preset by their bracket key, then orders the groups numerically
        // so that presets[10] comes after presets[2].
        List<IGrouping<string, Match>> matchesGroupedByIndex = matches
            .Cast<Match>()
            .GroupBy(match => match.Groups["index"].Value)
            .OrderBy(groupMatches => int.Parse(groupMatches.Key.ToString()))
            .ToList();

        List<PresetEntry> presetsInfo = matchesGroupedByIndex
            .Select(CreatePresetEntry)
            .ToList();

        return presetsInfo;
    }

    public static PtzCapabilities ParseCapabilities(string capsResponse)
    {
        bool zoom = IsSupported(capsResponse, "Zoom");
        bool focus = IsSupported(capsResponse, "Focus");
        bool pan = IsSupported(capsResponse, "Pan");
        bool tilt = IsSupported(capsResponse, "Tile");

        var directions = default(PanTiltDirection);
        if (pan)
        {
            directions |= PanTiltDirection.XLeft | PanTiltDirection.XRight;
        }
        if (tilt)
        {
            directions |= PanTiltDirection.YUp | PanTiltDirection.YDown;
        }
        // Diagonal directions are added only when both pan and tilt are supported.
        if (pan && tilt)
        {
            directions |= PanTiltDirection.XUpYLeft | PanTiltDirection.XDownYLeft |
                          PanTiltDirection.XUpYRight | PanTiltDirection.XDownYRight;
        }

        // MoveTo and area zoom are reported as supported whatever the response says.
        var caps = new PtzCapabilities
        {
            SupportedContiniousMoveDirections = directions,

            ZoomSupports = zoom,
            ContiniousZoomSupports = zoom,

            ManualFocusSupports = focus,
            ContiniousFocusSupports = focus,
            MoveToSupports = true,
            AreaZoomSupports = true
        };

        return caps;
    }

    static PresetEntry CreatePresetEntry(IGrouping<string, Match> groupMatches)
    {
        // First throws InvalidOperationException when the group has no Name line; LoadDeviceInfo
        // catches it.
        Match nameValueMatch = groupMatches.First(match => match.Groups["valueName"].Value == "Name");
        string presetName = nameValueMatch.Groups["value"].Value;

        Match indexValueMatch = groupMatches.First(match => match.Groups["valueName"].Value == "Index");
        int presetIndex = int.Parse(indexValueMatch.Groups["value"].Value);

        var presetInfo = new PresetEntry(presetIndex, presetName);

        return presetInfo;
    }

    static bool IsSupported(string capsResponse, string paramName)
    {
        string value = GetParamValue(capsResponse, paramName);
        // A missing or blank parameter counts as supported.
        if (string.IsNullOrWhiteSpace(value))
        {
            return true;
        }

        bool isTrue;
        // Only a value that bool.TryParse reads as true counts; "false", "1" or "yes" all give
        // false.
        bool isBool = bool.TryParse(value, out isTrue);

        return isBool && isTrue;
    }

    static string GetParamValue(string paramsStr, string paramName)
    {
        string[] lines = paramsStr.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        // Splitting on every '=' keeps only the text between the first and second '=' as the
        // value.
        IEnumerable<string[]> namesValues = lines.Select(line => line.Split('='));
        foreach (string[] nameValue in namesValues)
        {
            // Matches by suffix, so "caps.Zoom=true" matches "Zoom". The first matching line wins,
            // and a line with no '=' gives an empty value, which IsSupported reads as supported.
            if (nameValue[0].EndsWith("."+paramName))
            {
                if (nameValue.Length == 1)
                {
                    return string.Empty;
                }

                string value = nameValue[1];
                return value;
            }
        }

        return string.Empty;
    }
}
