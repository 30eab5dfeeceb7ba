/*
 * Drives a camera's pan, tilt, zoom, focus and presets by sending start and stop commands to the
 * device's ptz.cgi over HTTP GET. Each action maps a PtzAction to a device code through
 * PtzActionCodes. It then either scales speeds into the 1 to 8 range or converts pixel positions
 * into device offsets, and calls SendPtzCommand. Continuous moves, zooms and focus runs store the
 * code they started, so the matching Reset method can send a stop with the same code.
 * Reinitialization sets the advertised capabilities and twenty preset names.
 */
using Gardalor.IpDevices.PTZ;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using Gardalor.RealTimeFrameProviding;
using PtzAction = Basic.Device.Ptz.Enums.PtzAction;

public class DvrPtzController2 : PtzControllerBase
{
    /// <summary>
    /// Device speed range. Every speed goes through ScaleSpeed with these bounds before it is sent.
    /// </summary>
    private const int MinSpeed = 1;
    private const int MaxSpeed = 8;

    /// <summary>
    /// Maps each PtzAction used here to the code word sent in the code parameter. MoveTo and
    /// AreaZoom share Position and differ only in the zoom argument that ShowRect adds as arg3.
    /// </summary>
    readonly static Dictionary<PtzAction, string> PtzActionCodes = new Dictionary<PtzAction, string>()
    {
        { PtzAction.MoveLeft, "Left"},
        { PtzAction.MoveRight, "Right"},
        { PtzAction.MoveUp, "Up"},
        { PtzAction.MoveDown, "Down"},
        { PtzAction.MoveLeftUp, "LeftUp"},
        { PtzAction.MoveLeftDown, "LeftDown"},
        { PtzAction.MoveRightUp, "RightUp"},
        { PtzAction.MoveRightDown, "RightDown"},
        { PtzAction.ZoomIn, "ZoomTele" },
        { PtzAction.ZoomOut, "ZoomWide" },
        { PtzAction.FocusFar, "FocusFar" },
        { PtzAction.FocusNear, "FocusNear" },
        { PtzAction.MoveTo, "Position" },
        { PtzAction.AreaZoom, "Position" },
        { PtzAction.CallPreset, "GotoPreset" },
    };

    /// <summary>
    /// Запоминает какое последнее направление непрерывного движения было задано
    /// </summary>
    string _lastMoveAction;

    /// <summary>
    /// Запоминает какое последнее направление зуммирования было задано
    /// </summary>
    string _lastZoomAction;

    /// <summary>
    /// Запоминает какое последнее направление фокусировки было задано
    /// </summary>
    string _lastFocusAction;

    /// <summary>
    /// Static, so one client serves the PTZ requests of every controller instance.
    /// </summary>
    private static readonly CgiWebClient _requestSender = new CgiWebClient();

    public DvrPtzController2(ConnectionParameters conParams) : base(conParams)
    {
    }

    public override void Reinitialization()
    {
        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.Left |
            PanTiltDirection.DownLeft | PanTiltDirection.UpLeft | PanTiltDirection.Right |
            PanTiltDirection.DownRight |  PanTiltDirection.UpRight | PanTiltDirection.Up | 
            PanTiltDirection.Down;
        Capabilities.ZoomSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ContiniousFocusSupports = true;
        Capabilities.ManualFocusSupports = true;
        Capabilities.MoveToSupports = true;
        Capabilities.AreaZoomSupports = true;
        // These twenty names become PresetNames, which GetPresetsNames returns.
        InitPresetNames(20);
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }
    #region методы позиционирования поворотного механизма и управления пресетами

    public override void SetPresetPosition(int presetId)
    {
        var action = PtzActionCodes[PtzAction.CallPreset];
        // The device argument is presetId + 1, so preset 0 is sent as arg1=1.
        SendPtzCommand(action, true, presetId + 1);
    }

    #endregion

    #region методы непрерывного движения поворотного механизма и камеры

    protected override void MoveContinuous(int horizontalSpeed, int verticalSpeed)
    {
        int normalHorizontalSpeed = ScaleSpeed(
                                    horizontalSpeed, MinSpeed, MaxSpeed, true);
        int normalVerticalSpeed = ScaleSpeed(
                                    verticalSpeed, MinSpeed, MaxSpeed, true);
        // The signs of the scaled speeds choose the direction code, which is kept for
        // ResetPanTilt. Only the magnitudes are sent, horizontal as arg1 and vertical as arg2.
        _lastMoveAction = GetMoveAction(normalHorizontalSpeed, normalVerticalSpeed);

        var absHorizontalSpeed = Math.Abs(normalHorizontalSpeed);
        var absVerticalSpeed = Math.Abs(normalVerticalSpeed);

        SendPtzCommand(_lastMoveAction, true, absHorizontalSpeed, absVerticalSpeed);  // Запуск движения
    }

    protected override void ZoomInContinuous(int speed)
    {
        int nSpeed = ScaleSpeed(speed, MinSpeed, MaxSpeed, false);
        var action = PtzActionCodes[PtzAction.ZoomIn];

        SendPtzCommand(action, true, nSpeed);
        // Stored only after the request returns, so a start that throws leaves the earlier code in
        // place for ResetZoom.
        _lastZoomAction = action;
    }

    protected override void ZoomOutContinuous(int speed)
    {
        int nSpeed = ScaleSpeed(speed, MinSpeed, MaxSpeed, false);
        var action = PtzActionCodes[PtzAction.ZoomOut];

        SendPtzCommand(action, true, nSpeed);
        _lastZoomAction = action;
    }

    protected override void FocusFarContinuous(int speed)
    {
        int nSpeed = ScaleSpeed(speed, MinSpeed, MaxSpeed, false);
        var action = PtzActionCodes[PtzAction.FocusFar];

        SendPtzCommand(action, true, nSpeed);
        _lastFocusAction = action;
    }

    protected override void FocusNearContinuous(int speed)
    {
        int nSpeed = ScaleSpeed(speed, MinSpeed, MaxSpeed, false);
        var action = PtzActionCodes[PtzAction.FocusNear];

        SendPtzCommand(action, true, nSpeed);
        _lastFocusAction = action;
    }

    public override void MoveTo(Point point,
                                Size targetProjection)
    {
        var action = PtzActionCodes[PtzAction.MoveTo];
        var norm = NormalizeCoordinates(point.X, point.Y,
                                                             targetProjection);
        // Pan and tilt offsets go as arg1 and arg2, and arg3 stays 0.
        SendPtzCommand(action, true, norm.X, norm.Y);
    }

    public override void ShowRect(Rectangle rect,
           Size targetProjection)
    {
        var action = PtzActionCodes[PtzAction.AreaZoom];

        // The rectangle's centre is the target point. For rect (800,400,320,180) in a 1920x1080
        // view, the centre is (960,490), which normalizes to (0,-740).
        int midX = rect.X + rect.Width / 2;
        int midY = rect.Y + rect.Height / 2;
        Point normCoord = NormalizeCoordinates(midX, midY, targetProjection);

        // For the same rectangle, 1920/320 and 1080/180 are both 6, so zoom is 36.
        int zoom = CalculateZoom(rect, targetProjection);

        SendPtzCommand(action, true, normCoord.X, normCoord.Y, zoom);
    }

    protected override void ResetPanTilt()
    {
        // Stops with the code that the last MoveContinuous started, with all three arguments left
        // at 0.
        SendPtzCommand(_lastMoveAction, false);
    }

    protected override void ResetZoom()
    {
        SendPtzCommand(_lastZoomAction, false);
    }

    protected override void ResetFocus()
    {
        SendPtzCommand(_lastFocusAction, false);
    }

    #endregion

    private static int CalculateZoom(Rectangle rect,
            Size targetProjection)
    {
        // Takes the smaller of the two view-to-rectangle ratios so the whole rectangle fits in
        // view, then squares it and rounds to the nearest integer. A 480x360 rect in 1920x1080
        // gives ratios 4 and 3, so zoom is 9.
        var horizontalScale = (double)targetProjection.Width / rect.Width;
        var verticalScale = (double)targetProjection.Height / rect.Height;
        var pow = Math.Min(
                        horizontalScale,
                        verticalScale);
        var zoom = (int)Math.Round(Math.Pow(pow, 2));
        return zoom;
    }

    /// <summary>
    /// Converts a pixel offset from the view centre into device units of 16000 divided by the view
    /// size per pixel. For width 1920 the step is about 8.33, so x=1060 gives (1060-960)*8.33=833.
    /// </summary>
    private static Point NormalizeCoordinates(int x, int y, Size targetProjection)
    {
        // вычисляет нормализованные координаты, в которые 
        // перемещена сцена на величину смещения пиксельных координат
        double normX = x - targetProjection.Width / 2.0;
        double normY = y - targetProjection.Height / 2.0;
        // The step is kept fractional so the offset is not truncated before scaling.
        double xStep = 16000.0 / targetProjection.Width;
        double yStep = 16000.0 / targetProjection.Height;
        // The cast truncates toward zero, so -740.7 becomes -740.
        int panValue = (int)(normX * xStep);
        int tiltValue = (int)(normY * yStep);
        return new Point(panValue, tiltValue);
    }

    /// <summary>
    /// Positive horizontal speed means right and positive vertical speed means up. Any other case,
    /// including both speeds zero, falls through to MoveDown.
    /// </summary>
    private static string GetMoveAction(int speedH, int speedV)
    {
        PtzAction ptzAction;
        if (speedH > 0 && speedV > 0)
        {
            ptzAction = PtzAction.MoveRightUp;
        }
        else if (speedH > 0 && speedV < 0)
        {
            ptzAction = PtzAction.MoveRightDown;
        }
        else if (speedH < 0 && speedV > 0)
        {
            ptzAction = PtzAction.MoveLeftUp;
        }
        else if (speedH < 0 && speedV < 0)
        {
            ptzAction = PtzAction.MoveLeftDown;
        }
        else if (speedH > 0 && speedV == 0)
        {
            ptzAction = PtzAction.MoveRight;
        }
        else if (speedH < 0 && speedV == 0)
        {
            ptzAction = PtzAction.MoveLeft;
        }
        else if (speedH == 0 && speedV > 0)
        {
            ptzAction = PtzAction.MoveUp;
        }
        else
        {
            ptzAction = PtzAction.MoveDown;
        }
        string action = PtzActionCodes[ptzAction];
        return action;
    }

    /// <summary>
    /// Отправляет запрос в тело которого вставляет реквест.
    /// </summary>
    private void SendPtzCommand(string actionName, bool isStart, int arg1 = 0,
                                                      int arg2 = 0, int arg3 = 0)
    {
        string actionStr = isStart ? "start" : "stop";
        // Channel is sent as ChannelNum - 1, so channel 1 becomes 0. Moving left at speed 3 on
        // channel 1 yields /cgi-bin/ptz.cgi?action=start&channel=0&code=Left&arg1=3&arg2=0&arg3=0.
        String req =
              $"/cgi-bin/ptz.cgi?action={actionStr}" +
              string.Format("&channel={0}", ConParams.ChannelNum - 1) +
              string.Format("&code={0}", actionName) +
              string.Format("&arg1={0}", arg1) +
              string.Format("&arg2={0}", arg2) +
              string.Format("&arg3={0}", arg3);

        // Sent through the static shared client, and the reply is not examined.
        HttpRequestExecutor.ExecuteGetRequest(_requestSender, ConParams, req);
    }
}
