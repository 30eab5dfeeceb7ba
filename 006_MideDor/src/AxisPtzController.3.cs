/*
 * Drives a network camera's pan, tilt, zoom and focus through GET requests to its ptz.cgi
 * endpoint. Initialize must run first: it fetches the camera id that every command carries and
 * reads the info reply to fill PtzCapabilities and the preset flag. Every command goes through
 * SendCommand. SendCommand either waits for the reply text or sends the request without waiting,
 * and errors from unwaited requests are logged in OnCommandCompleted. GetPresetsNames loads and
 * caches the names that SetPresetPosition later picks by index.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;

class AxisPtzController : PtzControllerBase
{
    private AxisCameraDevice _cameraDevice;
    private string _cameraId;
    /// <summary>
    /// Set by Initialize. When it is false, LoadPresetNames skips the query and returns an empty
    /// array.
    /// </summary>
    private bool _presetsSupported;
    /// <summary>
    /// Shared by every request, so cookies set by one reply are sent with the next command.
    /// </summary>
    private readonly CookieContainer _cookies = new CookieContainer();
    private readonly AsyncWebRequestHandler _asyncHandler = new AsyncWebRequestHandler();

    public AxisPtzController(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override void Initialize()
    {
        _cameraDevice = new AxisCameraDevice(ConParams);
        _cameraId = _cameraDevice.GetCameraId();
        var response = SendCommand("/axis-cgi/com/ptz.cgi?info=1&camera=" + _cameraId, true);
        // The info query is retried once when the first reply is empty.
        if (string.IsNullOrEmpty(response))
            response = SendCommand("/axis-cgi/com/ptz.cgi?info=1&camera=" + _cameraId, true);
        // With no info reply at all, presets and every capability are switched on rather than off.
        if (string.IsNullOrEmpty(response))
        {
            _presetsSupported = true;
            PtzCapabilities.ContiniousZoomSupports = PtzCapabilities.ZoomSupports = PtzCapabilities.ContiniousFocusSupports = PtzCapabilities.ManualFocusSupports = PtzCapabilities.AreaZoomSupports = PtzCapabilities.MoveToSupports = PtzCapabilities.HomePositionSupports = PtzCapabilities.AutoFocusSupports = true;
            PtzCapabilities.SupportedContiniousMoveDirections = (PanTiltDirection)0xFF;
            PtzCapabilities.SupportedStepMoveDirections = (PanTiltDirection)255;
        }
        else
        {
            // The other capabilities come from case-sensitive substring tests on the info text.
            // For example, zoom counts only when both 'rzoom' and 'continuouszoommove' appear.
            _presetsSupported = response.IndexOf("query", System.StringComparison.Ordinal) != -1;
            PtzCapabilities.ContiniousZoomSupports = PtzCapabilities.ZoomSupports = response.IndexOf("rzoom", System.StringComparison.Ordinal) != -1 && response.IndexOf("continuouszoommove", System.StringComparison.Ordinal) != -1;
            PtzCapabilities.ContiniousFocusSupports = PtzCapabilities.ManualFocusSupports = response.IndexOf("rfocus", System.StringComparison.Ordinal) != -1 && response.IndexOf("continuousfocusmove", System.StringComparison.Ordinal) != -1;
            PtzCapabilities.AreaZoomSupports = response.IndexOf("areazoom", System.StringComparison.Ordinal) != -1;
            PtzCapabilities.MoveToSupports = response.IndexOf("center", System.StringComparison.Ordinal) != -1;
            if (!string.IsNullOrEmpty(response))
            {
                // Needs a 'move=' entry followed later on the same line by 'home', because '.'
                // does not cross a newline. Without a match, the flag keeps its earlier value.
                var reHome = Regex.Match(response, @"move=.*home\s*");
                if (reHome.Success)
                {
                    PtzCapabilities.HomePositionSupports = true;
                }
            }
            PtzCapabilities.SupportedContiniousMoveDirections = response.IndexOf("continuouspantiltmove", System.StringComparison.Ordinal) != -1 ? (PanTiltDirection)0xFF : 0;
            // Either 'rpan' or 'rtilt' is enough, and the step directions then get the same 0xFF
            // value that continuous moves use.
            if (response.IndexOf("rpan", System.StringComparison.Ordinal) != -1 || response.IndexOf("rtilt", System.StringComparison.Ordinal) != -1)
            {
                PtzCapabilities.SupportedStepMoveDirections = (PanTiltDirection)255;
            }
            else
            {
                PtzCapabilities.SupportedStepMoveDirections = 0;
            }
            if (response.IndexOf("speed", System.StringComparison.Ordinal) != -1)
            {
                // When the camera lists a speed parameter, speed 100 is set once here without
                // waiting for the reply.
                SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&speed=100", false);
            }
            if (response.IndexOf("autofocus", System.StringComparison.Ordinal) != -1)
            {
                // Autofocus is turned on at start-up when offered. The focus-move methods turn it
                // off again before moving.
                PtzCapabilities.AutoFocusSupports = true;
                SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&autofocus=on", false);
            }
        }
    }

    private string[] LoadPresetNames()
    {
        List<string> names = new List<string>();
        if (!_presetsSupported)
        {
            Logger.Warn("Данная камера не поддерживает пресеты", "{17C7FBE0-18DA-4B96-B155-3379BA8A74F1}");
            return names.ToArray();
        }
        // Multi-channel servers and panoramic mode query presetposcam; every other setup queries
        // presetposall.
        var isMultiChanel = ConParams.IsMultiChannelServer || ConParams.PanoramicMode != null;
        var response = SendCommand("/axis-cgi/com/ptz.cgi?&camera=" + _cameraId + string.Format("&query={0}", isMultiChanel ? "presetposcam" : "presetposall"), true);
        if (string.IsNullOrEmpty(response))
        {
            Logger.Warn("Ошибка при получении пресетов PTZ-камеры", "{1F9C1541-B7A6-452A-A771-6666F6B6BFD2}");
            return names.ToArray();
        }
        else
        {
            names = ParsePresetList(response);
        }
        return names.ToArray();
    }

    internal static List<string> ParsePresetList(string response)
    {
        var names = new List<string>();
        // Each match needs digits, '=', and then a name ending at a carriage return. For
        // '1=Gate\r\n2=Door\r\n' the names are 'Gate' and 'Door'. A final line without '\r' is not
        // matched. The numbers are dropped, so list order stands in for the preset index.
        var pattern = @"(?<num>\d+)\s*=\s*(?<name>.*)\r";
        var rePos = Regex.Matches(response, pattern);
        foreach (Match positionMatch in rePos)
        {
            if (positionMatch.Success)
            {
                names.Add(positionMatch.Groups["name"].Value);
            }
        }
        return names;
    }

    public override string[] GetPresetsNames()
    {
        // Refreshes the cached PresetNames that SetPresetPosition reads, so it must run before a
        // preset is chosen by number.
        PresetNames = LoadPresetNames();
        return PresetNames;
    }

    public override void SetPresetPosition(int presetNumber)
    {
        // presetNumber is a zero-based index into the cached names, and the chosen name is
        // URL-escaped, so 'Main gate' is sent as 'Main%20gate'.
        SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&gotoserverpresetname=" + System.Uri.EscapeDataString(PresetNames[presetNumber]), false);
    }

    public override void MoveToHome()
    {
        SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&move=home", false);
    }

    protected override void StopPanTilt()
    {
        SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&continuouspantiltmove=0,0", false);
    }

    protected override void StopZoom()
    {
        SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&continuouszoommove=0", false);
    }

    protected override void StopFocus()
    {
        SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&continuousfocusmove=0", false);
    }

    protected override void ContinuousPanTilt(int X, int Y)
    {
        // X and Y are sent unchanged as one pair, and this call waits for the reply.
        this.SendCommand(@"/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&continuouspantiltmove=" + X + "," + Y, true);
    }

    public override void StepMove(int directionX, int directionY)
    {
        var actualspeedX = ScaleSpeed(directionX, 15, 1, 100, 1, true);
        var actualspeedY = ScaleSpeed(directionY, 15, 1, 100, 1, true);
        // An axis with direction 0 sends no request, so a pure pan issues only rpan.
        if (directionX != 0)
            SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&rpan=" + actualspeedX, true);
        if (directionY != 0)
            SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&rtilt=" + actualspeedY, true);
    }

    protected override void ContinuousZoomIn(int speed)
    {
        SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&continuouszoommove=" + speed, true);
    }

    protected override void ContinuousZoomOut(int speed)
    {
        // Zoom out reuses the zoom command with the sign flipped: speed 50 sends
        // continuouszoommove=-50.
        SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&continuouszoommove=" + (-speed), true);
    }

    public override void SetAutoFocus()
    {
        SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&autofocus=on", false);
    }

    protected override void ContinuousFocusPositive(int speed)
    {
        // Autofocus is switched off first without waiting, and then the focus move is sent and
        // awaited.
        SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&autofocus=off", false);
        SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&continuousfocusmove=" + speed, true);
    }

    protected override void ContinuousFocusNegative(int speed)
    {
        SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&autofocus=off", false);
        SendCommand("/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&continuousfocusmove=" + (-speed), true);
    }

    public override void MoveTo(Point point, Size currentViewSize)
    {
        // The point coordinates go out as given, together with the current view width and height;
        // nothing is scaled here.
        SendCommand(@"/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&center=" + point.X + "," + point.Y + "&imagewidth=" + currentViewSize.Width + "&imageheight=" + currentViewSize.Height, false);
    }

    public override void ShowRect(Rectangle rect, Size currentViewSize)
    {
        // Finds the centre of the rectangle with integer division, so a rectangle at 10,20 sized
        // 101x50 gives 60,45.
        var x = rect.X + rect.Width / 2;
        var y = rect.Y + rect.Height / 2;
        var rectDiagonalSquared = (double)rect.Width * rect.Width + (double)rect.Height * rect.Height;
        // An empty rectangle would divide by zero below, so nothing is sent for it.
        if (rectDiagonalSquared == 0)
            return;
        // Zoom is 100 times the ratio of the view diagonal to the rectangle diagonal. A 640x480
        // view (diagonal 800) and a 64x48 rectangle (diagonal 80) give 1000.
        var zoom = (int)(100 * System.Math.Sqrt(((double)currentViewSize.Width * currentViewSize.Width + (double)currentViewSize.Height * currentViewSize.Height) / rectDiagonalSquared));
        SendCommand(@"/axis-cgi/com/ptz.cgi?camera=" + _cameraId + "&areazoom=" + x + "," + y + "," + zoom + "&imagewidth=" + currentViewSize.Width + "&imageheight=" + currentViewSize.Height, false);
    }

    private string SendCommand(string getAddr, bool sync = true)
    {
        var con = new RequestSettings(ConParams, getAddr);
        con.SetKeepAlive(false);
        var req = (HttpWebRequest)WebRequestFactory.CreateGetRequest(con);
        // Attaching the shared container carries session cookies across commands.
        req.CookieContainer = _cookies;
        Logger.Debug("PTZAxisCamera Send PTZ command " + req.RequestUri);
        // Sync mode returns the reply text, and async mode returns null at once. Callers that need
        // the reply, such as Initialize and LoadPresetNames, pass true.
        if (sync)
        {
            var r = HttpHelper.GetResponseString(req, null, null, null);
            return r;
        }
        // The request is passed as state so that the completion callback can log its URL.
        _asyncHandler.BeginRequest(req, null, OnCommandCompleted, req);
        return null;
    }

    private void OnCommandCompleted(System.IAsyncResult ar)
    {
        try
        {
            // Errors from EndRequest are logged and swallowed, so a failed async command never
            // reaches the caller.
            _asyncHandler.EndRequest(ar);
        }
        catch (System.Exception exception)
        {
            string message = "PTZ Axis cameras, Error in async command callback";
            var wr = ar.AsyncState as WebRequest;
            if (wr != null)
            {
                message += " Url=" + wr.RequestUri;
            }
            Logger.Error(exception, message);
        }
    }
}
