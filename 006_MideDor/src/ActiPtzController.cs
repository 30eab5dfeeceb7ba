/*
 * Controls pan, tilt, zoom, focus and presets by sending text commands as HTTP GET requests to the
 * camera's encoder CGI path. Each command is sent with the URL-escaped login and password.
 * GetPresetsNames must run before SetPresetPosition, because it fills both PresetNames and the
 * name-to-number map that SetPresetPosition reads. _isMoving is set by a continuous pan/tilt and
 * cleared by a continuous zoom, and it decides what Stop sends. UI speeds are scaled down into the
 * camera's ranges by BuildMoveCommand and BuildZoomCommand.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.PTZ;
using Basic.Device.Ptz.Enums;
using Gardalor.RealTimeFrameProviding;

public class ActiPtzController : PtzControllerBase
{
    /// <summary>
    /// True after MoveContinuous and false after a continuous zoom; Stop uses it to choose
    /// MOVE=STOP or ZOOM=STOP.
    /// </summary>
    private bool _isMoving;

    /// <summary>
    /// Maps each preset name to the camera's preset number; Dictionary.Add throws if the camera
    /// reports the same name twice.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, int> _presetNumbers = new System.Collections.Generic.Dictionary<string, int>();

    private readonly CgiWebClient _requestSender = new CgiWebClient(false);

    public ActiPtzController(ConnectionParameters conParams) : base(conParams)
    {
    }

    /// <summary>
    /// Declares absolute positioning, area zoom and min/max zoom unsupported, and zoom, home, focus
    /// and every step direction supported.
    /// </summary>
    public override void Reinitialization()
    {
        Capabilities.MoveToSupports
            = Capabilities.AreaZoomSupports
            = Capabilities.MaxMinZoomSupports = false;

        Capabilities.ContiniousZoomSupports
            = Capabilities.ZoomSupports
            = Capabilities.HomePositionSupports = true;

        Capabilities.SupportedStepMoveDirections = PanTiltDirection.All;

        Capabilities.AutoFocusSupports = Capabilities.ManualFocusSupports = true;
    }

    public override string[] GetPresetsNames()
    {
        const string command = "PTZ_PRESET_GET";
        var resultData = SendCommand(command);
        // Matches a number, one or more word-and-comma groups, then a final word taken as the
        // name; for "3,a,b,Gate" the number is 3 and the name is Gate.
        var match = Regex.Matches(resultData, @"(?<presetNumber>\d+),(\w+,)+(?<presetName>\w+)");
        this.PresetNames = new string[match.Count];
        int localIndex = 0;
        // The map is rebuilt on every call, so numbers from an earlier preset list are dropped.
        _presetNumbers.Clear();
        foreach (Match presetMatch in match)
        {
            this.PresetNames[localIndex] = presetMatch.Groups["presetName"].Value;
            int tmpPresetNumber = int.Parse(presetMatch.Groups["presetNumber"].Value);
            _presetNumbers.Add(presetMatch.Groups["presetName"].Value, tmpPresetNumber);
            localIndex++;
        }
        return this.PresetNames;
    }

    public override void SetPresetPosition(int presetIndex)
    {
        // presetIndex selects a name from the last fetched list, and that name is turned into the
        // camera's own preset number.
        string command = string.Format(@"PTZ_PRESET_GO={0}", _presetNumbers[PresetNames[presetIndex]]);
        SendCommand(command);
    }

    public override void FocusFar(int speed)
    {
        // Manual focus mode is set before each stepped focus command, and the same order is used
        // in FocusNear.
        string command = @"FOCUS=MANUAL";
        SendCommand(command);
        command = String.Format(@"STEPPED_FOCUS=FAR,{0}", speed);
        SendCommand(command);
    }

    public override void FocusNear(int speed)
    {
        string command = @"FOCUS=MANUAL";
        SendCommand(command);
        command = String.Format(@"STEPPED_FOCUS=NEAR,{0}", speed);
        SendCommand(command);
    }

    public override void SetAutoFocus()
    {
        // Switches to zoom-triggered autofocus, then asks for an immediate refocus.
        string command = @"FOCUS=ZOOM_AF";
        SendCommand(command);
        command = @"FOCUS=REFOCUS";
        SendCommand(command);
    }

    public override void MoveToHome()
    {
        string command = @"MOVE=HOME";
        SendCommand(command);
    }

    public override void Stop()
    {
        if (_isMoving)
            StopMove();
        else
            StopZoom();
    }

    void StopMove()
    {
        string command = @"MOVE=STOP";
        SendCommand(command);
    }

    void StopZoom()
    {
        // Delays the stop command by 400 ms, so Stop does not return sooner than that.
        System.Threading.Thread.Sleep(400);
        string command = @"ZOOM=STOP";
        SendCommand(command);
    }

    public override void StepMove(int speedX, int speedY)
    {
        string command = BuildMoveCommand(speedX, speedY);
        SendCommand(command);
        // A step is a continuous move that lasts about 100 ms and then stops. _isMoving is left
        // unchanged.
        System.Threading.Thread.Sleep(100);
        StopMove();
    }

    protected override void MoveContinuous(int x, int y)
    {
        _isMoving = true;
        string command = BuildMoveCommand(x, y);
        SendCommand(command);
    }

    public override void StepZoomIn(int speed)
    {
        string command = String.Format(@"STEPPED_ZOOM=TELE,{0}", speed);
        SendCommand(command);
    }

    public override void StepZoomOut(int speed)
    {
        string command = String.Format(@"STEPPED_ZOOM=WIDE,{0}", speed);
        SendCommand(command);
    }

    protected override void ZoomInContinuous(int speed)
    {
        _isMoving = false;
        // Speed 1 is turned into a single step zoom at speed 100 instead of a continuous zoom.
        if (speed == 1) StepZoomIn(100);
        else
        {
            string command = BuildZoomCommand(speed, ZoomAction.Tele);
            SendCommand(command);
        }
    }

    protected override void ZoomOutContinuous(int speed)
    {
        _isMoving = false;
        if (speed == 1) StepZoomOut(100);
        else
        {
            string command = BuildZoomCommand(speed, ZoomAction.Wide);
            SendCommand(command);
        }
    }

    private string BuildZoomCommand(int speed, ZoomAction action)
    {
        // Maps speed 1..100 to 2..7: speed 1 gives 198/99 = 2 and speed 100 gives 693/99 = 7. The
        // decimal result follows the literal "0x".
        int tmpSpeed = (5 * speed + 193) / 99;
        string cmd = string.Empty;
        switch (action)
        {
            case ZoomAction.Tele:
                cmd = string.Format(@"ZOOM=TELE,0x{0}", tmpSpeed);
                break;

            case ZoomAction.Wide:
                cmd = string.Format(@"ZOOM=WIDE,0x{0}", tmpSpeed);
                break;
        }

        return cmd;
    }

    private string BuildMoveCommand(int x, int y)
    {
        int tmpX = 0;
        int tmpY = 0;
        if (x != 0)
        {
            // Maps magnitude 1..100 to 1..5: 1 gives 99/99 = 1 and 100 gives 495/99 = 5. An axis
            // at zero stays 0.
            tmpX = (95 + 4 * System.Math.Abs(x)) / 99;
        }
        if (y != 0)
        {
            tmpY = (95 + 4 * System.Math.Abs(y)) / 99;
        }

        string moveCommand = string.Empty;
        // Diagonals are handled here and single-axis moves below; the two chains never both match.
        // Positive y means up. When both inputs are zero, the result is an empty string.
        if (x > 0 && y > 0)
        {
            moveCommand = string.Format(@"MOVE=UPRIGHT,{0},{1}", tmpX, tmpY);
        }
        else if (x > 0 && y < 0)
        {
            moveCommand = String.Format(@"MOVE=DOWNRIGHT,{0},{1}", tmpX, tmpY);
        }
        else if (x < 0 && y > 0)
        {
            moveCommand = String.Format(@"MOVE=UPLEFT,{0},{1}", tmpX, tmpY);
        }
        else if (x < 0 && y < 0)
        {
            moveCommand = String.Format(@"MOVE=DOWNLEFT,{0},{1}", tmpX, tmpY);
        }

        if (x > 0 && y == 0)
        {
            moveCommand = String.Format(@"MOVE=RIGHT,{0}", tmpX);
        }
        else if (x < 0 && y == 0)
        {
            moveCommand = String.Format(@"MOVE=LEFT,{0}", tmpX);
        }
        else if (x == 0 && y > 0)
        {
            moveCommand = String.Format(@"MOVE=UP,{0}", tmpY);
        }
        else if (x == 0 && y < 0)
        {
            moveCommand = String.Format(@"MOVE=DOWN,{0}", tmpY);
        }
        return moveCommand;
    }

    private string SendCommand(string command)
    {
        // Only the credentials are escaped; the command text is appended as given.
        string url = string.Format(@"/cgi-bin/encoder?USER={0}&PWD={1}&{2}",
            Uri.EscapeDataString(ConParams.Login ?? string.Empty),
            Uri.EscapeDataString(ConParams.Password ?? string.Empty),
            command);
        string response = HttpRequestExecutor.ExecuteGetRequest(_requestSender, ConParams, url);
        return response;
    }
}
