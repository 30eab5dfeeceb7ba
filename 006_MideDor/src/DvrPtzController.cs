/*
 * Drives a DVR channel's pan, tilt, zoom and focus with text requests sent through the CGI
 * executor, and every request path carries the channel number fixed at construction.
 * Reinitialization must run before the other calls, because it loads the preset list and the speed
 * range that they read. Preset names and ids are parsed from the preset response with a regex, and
 * going to a preset sends the id found at the caller's index. A continuous move maps the two axis
 * values to a PTZ action and a named command, or stops when the table has no command for that
 * action. Each control command drops the sign of its speed and scales it through ScaleSpeed into
 * the device's range before sending.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PanTiltDirection = Gardalor.IpDevices.PTZ.PanTiltDirection;

internal class DvrPtzController : PtzControllerBase
{
    /// <summary>
    /// Fallback speed range, used when the capability response is empty or lacks a speed field.
    /// </summary>
    private const int _defaultPtzSpeedMin = 1;
    private const int _defaultPtzSpeedMax = 8;

    private readonly int _channelNumber;
    /// <summary>
    /// Null until Reinitialization runs, so preset calls made before it would throw.
    /// </summary>
    private PresetList _intellectPresets;
    private int _ptzControlSpeedMin;
    private int _ptzControlSpeedMax;

    public DvrPtzController(ConnectionParameters conParams)
        : base(conParams)
    {
        _channelNumber = ConnectionHelper.GetChannelNumberOneIfItIsZero(conParams);
    }


    public override void Reinitialization()
    {
        // Presets are loaded first; an empty preset response leaves an empty list, not null.
        RequestPtzGetPresets();

        string commandPath = $"/PtzGetCaps/{_channelNumber}";

        string response = MakeIntellectRequest(commandPath);

        ProcessCapabilitiesResponse(response);

        // These flags are set to true whatever the capability response says; that response is read
        // only for the speed limits.
        Capabilities.ZoomSupports = 
            Capabilities.ManualFocusSupports = 
            Capabilities.ContiniousFocusSupports =
            Capabilities.ContiniousZoomSupports = true;

        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.Right | PanTiltDirection.Left |
                                                               PanTiltDirection.Up | PanTiltDirection.Down |
                                                               PanTiltDirection.UpLeft | PanTiltDirection.DownLeft |
                                                               PanTiltDirection.UpRight | PanTiltDirection.DownRight;
    }


    public override string[] GetPresetsNames()
    {
        return _intellectPresets.GetNames();
    }


    public override void SetPresetPosition(int presetIndex)
    {
        // The preset is addressed by the id parsed from the response, not by its position in the
        // list.
        int presetId = _intellectPresets.GetIdByIndex(presetIndex);

        string requestContent = $"<presetInfo><id>{presetId}</id></presetInfo>";
        WebRequestData body = new WebRequestData(requestContent);

        string commandPath = "/PtzGotoPreset/" + $"{_channelNumber}";
        MakeIntellectRequest(commandPath, body);
    }


    protected override void MoveContinuous(int p_x, int pan_image_proc)
    {
        // Any action that has no entry in commandNamesByPtzAction stops the camera instead of
        // moving it.
        PtzAction lAction = PtzCommandMapper.CalcPtzActionMath(p_x, pan_image_proc);

        string commandName;
        if (commandNamesByPtzAction.TryGetValue(lAction, out commandName))
        {
            int panSpeed = DetectPanSpeed(p_x, pan_image_proc, lAction);
            SendPtzControlCommand(commandName, speed: panSpeed);
        }
        else
        {
            Stop();
        }
    }

    protected override void ZoomOutContinuous(int p_x)
    {
        SendPtzControlCommand("ZoomOut", p_x);
    }

    protected override void ZoomInContinuous(int p_x)
    {
        SendPtzControlCommand("ZoomIn", p_x);
    }

    protected override void FocusNearContinuous(int p_y)
    {
        SendPtzControlCommand("Near", p_y);
    }

    protected override void FocusFarContinuous(int p_y)
    {
        SendPtzControlCommand("Far", p_y);
    }

    public override void Stop()
    {
        SendPtzControlCommand("Stop", 0);
    }


    private static PtzPreset BuildIntellectPreset(Match match)
    {
        var strPresetId = match.Groups["presetId"].Value;
        var id = Convert.ToInt32(strPresetId);
        var name = match.Groups["presetName"].Value;
        var preset = new PtzPreset(id, name);
        return preset;
    }

    private static int ExtractCapability(IEnumerable<Match> capabilityMatches, string fieldName)
    {
        try
        {
            // A missing field leaves item and valueStr null, so -1 is returned. A digit string too
            // large for int makes Convert throw, which is logged and also gives -1.
            Match item = capabilityMatches.FirstOrDefault(i => i.Groups["capabilitiesName"].Value == fieldName);
            string valueStr = item?.Groups["capabilitiesValue"]?.Value;
            if (!String.IsNullOrEmpty(valueStr))
            {
                return Convert.ToInt32(valueStr);
            }
        }
        catch
        {
            Logger.LogError($"Cannot find field/value for {fieldName}");
        }

        return -1;
    }


    private void ProcessCapabilitiesResponse(string response)
    {
        if (String.IsNullOrWhiteSpace(response))
        {
            _ptzControlSpeedMin = _defaultPtzSpeedMin;
            _ptzControlSpeedMax = _defaultPtzSpeedMax;

            Logger.LogError("Get an empty response on DVR PTZ capabilities");
            return;
        }

        var capabilityMatches = _capabilitiesRegex.Matches(response).Cast<Match>().ToList();

        int minSpeed = ExtractCapability(capabilityMatches, "controlMinSpeed");
        int maxSpeed = ExtractCapability(capabilityMatches, "controlMaxSpeed");

        // -1 marks a missing field, so each limit falls back on its own. A device that reports
        // only a maximum keeps the default minimum of 1.
        _ptzControlSpeedMin = minSpeed == -1 ? _defaultPtzSpeedMin : minSpeed;
        _ptzControlSpeedMax = maxSpeed == -1 ? _defaultPtzSpeedMax : maxSpeed;
    }
    
    private void RequestPtzGetPresets()
    {
        string commandPath = $"/PtzGetPresets/{_channelNumber}";

        string response =  MakeIntellectRequest(commandPath);
        if (String.IsNullOrWhiteSpace(response))
        {
            _intellectPresets = new PresetList(new PtzPreset[0]);
            return;
        }

        // Each item with a numeric id attribute and a CDATA name becomes one preset, in response
        // order. Items in any other shape are skipped silently.
        var matches = _presetsRegex.Matches(response).Cast<Match>();
        var presets = matches.Select(BuildIntellectPreset).ToArray();
        _intellectPresets = new PresetList(presets);
    }

    /// <summary>
    /// Send control command to camera.
    /// </summary>
    /// <param name="command">Command</param>
    /// <param name="speed">Speed</param>
    private void SendPtzControlCommand(string command, int speed)
    {
        // The command name carries the direction, so a negative axis value still gives a positive
        // speed. Stop sends 0.
        speed = Math.Abs(speed);

        int actualSpeed = ScaleSpeed(speed, _ptzControlSpeedMin, _ptzControlSpeedMax, false);

        string requestContent = $"<actionInfo><speed>{actualSpeed}</speed></actionInfo>";
        WebRequestData body = new WebRequestData(requestContent);

        string commandPath = $"PtzControl/{_channelNumber}/{command}";
        MakeIntellectRequest(commandPath, body);
    }


    private string MakeIntellectRequest(string commandPath, WebRequestData body = null)
    {
        // Every request is built by CreateGetRequest from the connection parameters, and the
        // optional body goes to the executor. Control callers ignore the returned text.
        var uri = new RequestSettings(ConParams, commandPath);
        var request = WebRequestFactory.CreateGetRequest(uri);
        var result = CgiExecutor.ExecuteText(request, body, null, null);
        return result;
    }

    /// <summary>
    /// Horizontal moves take their speed from x and vertical moves from panImageProc. Diagonals
    /// take the larger magnitude, so x = -3 and panImageProc = 5 give 5.
    /// </summary>
    private static int DetectPanSpeed(int x, int panImageProc, PtzAction action)
    {
        switch (action)
        {
            case PtzAction.MoveLeft:
            case PtzAction.MoveRight:
                return Math.Abs(x);

            case PtzAction.MoveUp:
            case PtzAction.MoveDown:
                return Math.Abs(panImageProc);
                
            default:
                return Math.Max(Math.Abs(x), Math.Abs(panImageProc));
        }
    }

    /// <summary>
    /// Parses preset items of the device response.
    /// </summary>
    private static readonly Regex _presetsRegex = new Regex(
        @"<item\s+id=""(?<presetId>\d+)"">\s*<!\[CDATA\[(?<presetName>.+?)\]\]>");

    /// <summary>
    /// Captures uint32-typed elements as name/value pairs. For example, &lt;controlMaxSpeed
    /// type="uint32"&gt;8&lt;/ yields the name controlMaxSpeed and the value 8.
    /// </summary>
    private static readonly Regex _capabilitiesRegex =
        new Regex(@"<(?<capabilitiesName>\w+)\s*type=""uint32"">\s*(?<capabilitiesValue>\d+)\s*<\/");

    /// <summary>
    /// Maps specific PTZ-actions with commands.
    /// </summary>
    private static readonly Dictionary<PtzAction, string> commandNamesByPtzAction =
        new Dictionary<PtzAction, string>()
        {
            { PtzAction.MoveUp, "Up"},
            { PtzAction.MoveDown, "Down"},
            { PtzAction.MoveLeft, "Left"},
            { PtzAction.MoveRight, "Right"},
            { PtzAction.MoveLeftUp, "LeftUp"},
            { PtzAction.MoveRightUp, "RightUp"},
            { PtzAction.MoveLeftDown, "LeftDown"},
            { PtzAction.MoveRightDown, "RightDown"}
        };
}
