/*
 * Drives a PTZ camera over HTTP by building query strings under a fixed CGI path and sending each
 * one with HttpDeviceHelper. Each continuous pan/tilt, zoom or focus request first stores a
 * matching stop request in currentCmd, and Stop sends that stored request, so Stop halts only the
 * most recent continuous action. MoveTo reads the current pan, tilt and zoom from the camera,
 * turns the target point of a zoom rectangle into angular offsets, and sends an absolute position
 * move. Reinitialization declares the supported features and then switches auto focus off on the
 * device.
 */
using System;
using System.Text.RegularExpressions;

using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

using Basic.Misc.Helpers;
using Basic.Device.Ptz.Enums;
using Basic.Device.Ptz.Models;
using Basic.Device.Alarm.DigitalInputs;

/// <summary>
/// Класс, отвечающий за управление PTZ-устройствами производства Primacom
/// </summary>
public class PtzController8 : PtzControllerBase
{
    const string SET_CMD_PREFIX = @"/cgi-bin/action.fcgi?";
    const int MAX_CONTINIOUS_MOVEMENT_SPEED = 18000;		// максимально возможное значение скорости поворота камеры вокруг одной оси (для параметров pan и tilt)
    const int MIN_CONTINIOUS_MOVEMENT_SPEED = 1500;			// минимально необходимое значение скорости поворота камеры
    const int MAX_LIMITED_MOVEMENT_SPEED = 3500;
    const int MAX_PTZ_SPEED = 3;
    const int MAX_FOCUS_SPEED = 7;						    // максимально возможная скорость фокусировки камеры
    const int MAX_X_ARG = 36000;							// максимальное значение аргумента метода pos_move
    const int MAX_Y_ARG = 9000;
    const int ARUS_MAX_SPEED = 1024;  

    /// <summary>
    /// Stop request for the last continuous move, zoom or focus; it is set by comp_cont_move,
    /// comp_cont_zoom and comp_cont_focus and is null until one of them has run.
    /// </summary>
    string currentCmd;

    public PtzController8(ConnectionParameters conParams) : base (conParams)
	{
	    base.SetZoomStep(10);             // минимальный шаг масштабирования
	}

    [Obsolete("Нужно использовать конструктор с ConnectionParameters conParams")]
    public PtzController8 (string ip, string user, string pwd, Guid chnId) : base(ip, user, pwd, chnId) { base.SetZoomStep(10); }

    public override void Reinitialization()
    {
        // Capabilities are reset here on every reinitialization, and the camera is then sent an
        // auto focus off request.
        Capabilities.ZoomSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ManualFocusSupports = true;
        Capabilities.ContiniousFocusSupports = true;
        Capabilities.AutoFocusSupports = true;
        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.Down | PanTiltDirection.DownRight | PanTiltDirection.DownLeft
                                                    | PanTiltDirection.Right | PanTiltDirection.Left | PanTiltDirection.Up
                                                    | PanTiltDirection.UpRight | PanTiltDirection.UpLeft;
        Capabilities.HomePositionSupports = true;

        SetManualFocusMode();
    }

    private void SetManualFocusMode()
    {
        string url = GetFullUriPath("api=set_setup.ptz.setup&auto_focus=off");
        HttpDeviceHelper.GetTextWithOptions(Credentials, url, false, true, null, "\r\n", false, 15000);
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    public override void SetPresetPosition(int presetId)
    {
        // presetId indexes PresetNames, and the stored name is sent as the preset number, so the
        // device gets the name string rather than the index.
        string reqUri = GetFullUriPath(string.Format("api=set_setup.ptz.gotopre&goto_preset_mode=number&goto_preset_num={0}", PresetNames[presetId]));
        HttpDeviceHelper.GetTextWithOptions(Credentials, reqUri, false, true, null, "\r\n", false, 15000);
    }

    public override void MoveToHome()
    {
        string reqUri = GetFullUriPath("api=set_setup.ptz.keypush&move=home");
        HttpDeviceHelper.GetTextWithOptions(Credentials, reqUri, false, true, null, "\r\n", false, 15000);
    }

    public override void Stop ()
    {
        // Replays whatever stop request the last continuous action prepared; zoom and focus stops
        // reuse the speed that was given to the start command.
        HttpDeviceHelper.GetTextWithOptions(Credentials, this.currentCmd, false, true, null, "\r\n", false, 15000);
    }

    protected override void MoveContinuous(int panSpeed, int tiltSpeed)
    {
        string reqUri = comp_cont_move(panSpeed, tiltSpeed);
        HttpDeviceHelper.GetTextWithOptions(Credentials, reqUri, false, true, null, "\r\n", false, 15000);
    }

    protected override void ZoomInContinuous(int speed)
    {
        string reqUri = comp_cont_zoom(speed, ZoomAction.Tele);
        HttpDeviceHelper.GetTextWithOptions(Credentials, reqUri, false, true, null, "\r\n", false, 15000);
    }

    protected override void ZoomOutContinuous(int speed)
    {
        string reqUri = comp_cont_zoom(speed, ZoomAction.Wide);
        HttpDeviceHelper.GetTextWithOptions(Credentials, reqUri, false, true, null, "\r\n", false, 15000);
    }

    public override void MoveTo (System.Drawing.Point center, System.Drawing.Size sizeOfZoomRect)
    {
        string reqUri = comp_limited_move(center, sizeOfZoomRect);
        HttpDeviceHelper.GetTextWithOptions(Credentials, reqUri, false, true, null, "\r\n", false, 15000);
    }

    public override void SetAutoFocus()
    {
        string reqUri = GetFullUriPath("api=set_setup.ptz.setup&one_shot_focus=on");
        HttpDeviceHelper.GetTextWithOptions(Credentials, reqUri, false, true, null, "\r\n", false, 15000);
    }

    public override void FocusFar(int numOfClicks)
    {
        string reqUri = comp_cont_focus (numOfClicks, PtzAction.FocusFar);
        HttpDeviceHelper.GetTextWithOptions(Credentials, reqUri, false, true, null, "\r\n", false, 15000);
    }

    public override void FocusNear(int numOfClicks)
    {
        string reqUri = comp_cont_focus (numOfClicks, PtzAction.FocusNear);
        HttpDeviceHelper.GetTextWithOptions(Credentials, reqUri, false, true, null, "\r\n", false, 15000);
    }

    private string comp_cont_move (int panSpeed, int tiltSpeed)
    {
        // The stop command is built with zero speeds, so both axes encode to the
        // MAX_CONTINIOUS_MOVEMENT_SPEED midpoint, which Comp_cont_move_speed treats as no motion.
        this.currentCmd = comp_cont_move_cmd(0, 0);
        return comp_cont_move_cmd(panSpeed, tiltSpeed);
    }

    private string comp_cont_zoom(int speed, ZoomAction act)
    {
        this.currentCmd = comp_cont_zoom_cmd(speed, ZoomAction.Stop);
        return comp_cont_zoom_cmd(speed, act);
    }

    private string comp_cont_focus (int speed, PtzAction act)
    {
        this.currentCmd = comp_cont_focus_cmd(speed, PtzAction.StopFocus);
        return comp_cont_focus_cmd(speed, act);
    }

    private string comp_limited_move(System.Drawing.Point center, System.Drawing.Size sizeOfZoomRect)
    {
        string requestUri = GetFullUriPath("api=get_setup.ptz.query");
        string responceText = HttpDeviceHelper.GetTextWithOptions(Credentials, requestUri, false, true, null, "\r\n", false, 15000);

        // Lookbehind patterns take the digits after each field name; if a field is absent, Match
        // yields an empty string before conversion.
        string panText = Regex.Match(responceText, @"(?<=q_pan_pos=)\d+").ToString();
        string tiltText = Regex.Match(responceText, @"(?<=q_tilt_pos=)\d+").ToString();
        string zoomLevelText = Regex.Match(responceText, @"(?<=q_zoom_pos=)\d+").ToString();

        int panPosition = Basic.ConvertHelper.StringToInt(panText, 0);
        int tiltPosition = Basic.ConvertHelper.StringToInt(tiltText, 0);
        int zoomLevel = Basic.ConvertHelper.StringToInt(zoomLevelText, 0);

        // Inverts the raw zoom reading against ARUS_MAX_SPEED, so a more zoomed-in camera gives a
        // smaller value here.
        zoomLevel = (ARUS_MAX_SPEED - zoomLevel);
        zoomLevel = base.ConvertCamSpeed(zoomLevel, sizeOfZoomRect.Width, 0, ARUS_MAX_SPEED, 0, false);
        // Adds a third of the value, for example 300 becomes 400 with integer division.
        zoomLevel = zoomLevel + zoomLevel / 3;

        // Pan uses the rectangle width and the 36000 pan range, which makes it wrap around rather
        // than clamp.
        panPosition = GetMovementDestinationCoord(panPosition, center.X, zoomLevel, MAX_X_ARG, sizeOfZoomRect.Width);

        // The tilt distance is derived from the value already computed for pan, not from the raw
        // zoom reading.
        zoomLevel = base.ConvertCamSpeed(zoomLevel, sizeOfZoomRect.Height, 0, ARUS_MAX_SPEED, 0, false);
        zoomLevel = zoomLevel + zoomLevel / 3;

        tiltPosition = GetMovementDestinationCoord(tiltPosition, center.Y, zoomLevel, MAX_Y_ARG, sizeOfZoomRect.Height);

        // Both axes are sent in one posmove request at the fixed MAX_CONTINIOUS_MOVEMENT_SPEED
        // velocity, with the device choosing the shortest direction.
        string reqStr = string.Format("api=set_setup.ptz.posmove&pos_pan={0}&pos_tilt={1}&pos_velocity={2}&pos_direction={3}",
                                      panPosition,
                                      tiltPosition,
                                      MAX_CONTINIOUS_MOVEMENT_SPEED,
                                      "shortest");
        return GetFullUriPath(reqStr);
    }

    private int GetMovementDestinationCoord(int curCoord, int destCoord, int zoomLevel, int maximum, int zoomRectSize)
    {
        // The offset of the target from the middle of the rectangle is treated as the opposite
        // side of a right triangle, and zoomLevel is treated as the adjacent side.
        int factor = zoomRectSize / 2;
        int vec = destCoord - factor;

        double x = System.Convert.ToDouble(zoomLevel);
        double y = System.Convert.ToDouble(vec);

        // For example, width 200, target 150 and zoomLevel 50 give an offset of 50, so atan(1) is
        // 45 degrees, which becomes 4500 coordinate units. With zoomLevel 0, a nonzero offset
        // gives plus or minus 90 degrees, while a zero offset gives NaN, which Convert.ToInt32
        // rejects by throwing.
        double alpha = Math.Atan(y / x) * 180 / Math.PI;
        int resCoord = curCoord + System.Convert.ToInt32(alpha * 100);

        // При ручном моделировании поведения системы достаточно грамотно подобранные константы учитывают этот фактор

        if (maximum == MAX_X_ARG)
        {
            // Pan wraps at the full circle: -1000 becomes 35000, and 39500 becomes 3500.
            if (resCoord < 0)
            {
                resCoord = maximum + resCoord;
            }
            else if (resCoord > maximum)
            {
                resCoord = resCoord % maximum;
            }
        }
        else
        {
            // Tilt has no wrap and is clamped to the 0..MAX_Y_ARG range instead.
            if (resCoord <0)
            {
                resCoord = 0;
            }
            else if (resCoord > maximum)
            {
                resCoord = maximum;
            }
        }    

        return resCoord;
    }

    private string comp_cont_focus_cmd (int speed, PtzAction act)
    {
        // The 0..100 caller speed is scaled into the camera's focus speed range before the request
        // is built.
        int focusSpeed = base.ConvertCamSpeed(speed, MAX_FOCUS_SPEED, 3, 100, 1, false);
        string focMove = string.Empty;
        // An action other than the three handled here leaves focus_move empty in the request.
        switch (act)
        {
            case PtzAction.FocusFar:
                {
                    focMove = "far";
                    break;
                }
            case PtzAction.FocusNear:
                {
                    focMove = "near";
                    break;
                }
            case PtzAction.StopFocus:
                {
                    focMove = "stop";
                    break;
                }
        }

        return GetFullUriPath(string.Format("api=set_setup.ptz.focus&focus_mode=keypush&focus_speed={0}&focus_move={1}", focusSpeed, focMove));
    }

    private string comp_cont_zoom_cmd(int speed, ZoomAction act)
    {
        // Zoom speed uses the same scaling arguments as focus, with the literal 7 equal to
        // MAX_FOCUS_SPEED.
        int zoomSpeed = base.ConvertCamSpeed(speed, 7, 3, 100, 1, false);
        string zoomAct = string.Empty;
        switch (act)
        {
            case ZoomAction.Tele:
                {
                    zoomAct = "tele";
                    break;
                }
            case ZoomAction.Wide:
                {
                    zoomAct = "wide";
                    break;
                }
            case ZoomAction.Stop:
                {
                    zoomAct = "stop";
                    break;
                }
        }
        return GetFullUriPath(string.Format("api=set_setup.ptz.zoom&zoom_mode=keypush&zoom_speed={0}&zoom_action={1}", zoomSpeed, zoomAct));
    }

    private string comp_cont_move_cmd (int panSpeed, int tiltSpeed)
    {
        return GetFullUriPath(string.Format("api=set_setup.ptz.conmove&continue_pan_move={0}&continue_tilt_move={1}",
                                                            Comp_cont_move_speed(panSpeed),
                                                            Comp_cont_move_speed(-1 * tiltSpeed)));
    }

    private int Comp_cont_move_speed(int speed)
    {
        // The magnitude is scaled into the
        // MIN_CONTINIOUS_MOVEMENT_SPEED..MAX_LIMITED_MOVEMENT_SPEED band and then offset from the
        // 18000 midpoint: positive speeds land above it, negative ones below, and zero gives
        // exactly 18000.
        int unsignedSpeed = base.ConvertCamSpeed(speed, MAX_LIMITED_MOVEMENT_SPEED, MIN_CONTINIOUS_MOVEMENT_SPEED, 100, 1, false);
        if (speed > 0)
        {
            unsignedSpeed = MAX_CONTINIOUS_MOVEMENT_SPEED + unsignedSpeed;
        }
        else if (speed < 0)
        {
            unsignedSpeed = MAX_CONTINIOUS_MOVEMENT_SPEED - unsignedSpeed;
        }
        else
        {
            unsignedSpeed = MAX_CONTINIOUS_MOVEMENT_SPEED;
        }

        return unsignedSpeed;
    }

    private string GetFullUriPath(string requestUri)
    {
        // Every request becomes an absolute http URL of the form host, then SET_CMD_PREFIX, then
        // the api query, with no port or escaping added.
        return string.Format("http://{0}{1}{2}", Host, SET_CMD_PREFIX, requestUri);
    }
}
