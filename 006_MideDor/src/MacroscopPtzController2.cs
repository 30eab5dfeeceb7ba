/*
 * Drives the camera's pan, tilt, zoom and focus through Nexus.cgi GET commands.
 * ConfigureCapabilities has to run first, because it logs in a CameraSession, requests remote
 * control and declares the supported features. Every command goes through ExecuteCommand, which
 * appends the session's user id and a timestamp, sends the PHPSESSID cookie and throws when the
 * JSON reply reports a nonzero return code. Move, zoom and focus starts record the current action
 * so that Stop can send the matching stop command. CleanUp logs the session out.
 */
using System;
using System.Net;
using Gardalor;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz;
using Basic.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal class MacroscopPtzController2 : PtzDeviceBase
{
    private readonly CameraSession session;

    /// <summary>
    /// Used as the upper bound when ScaleSpeed converts pan and tilt values into the camera's speed
    /// range.
    /// </summary>
    private const int MaxSpeed = 70;

    private const int StopSpeed = 0;

    private const string SpeedModeSetFormat = "/Nexus.cgi?action=PTSpeedModeSet&Azimuth_Speed={0}&Elevation_Speed={1}";

    /// <summary>
    /// Set when a move, zoom or focus starts and read by Stop. Stop never clears it, so a second
    /// Stop sends the same stop command again.
    /// </summary>
    private PtzAction currentAction;

    public MacroscopPtzController2(ConnectionParameters conParams)
        : base(conParams)
    {
        session = new CameraSession(conParams);
    }

    public override void ConfigureCapabilities()
    {
        if (!session.Login())
        {
            // A false result from Login becomes a ConnectionException, so capability setup ends
            // before any PTZ command is sent.
            throw new ConnectionException("Не удалось авторизоваться на камеру");
        }

        // This must follow Login, because its command needs the session's UserId and SessionId.
        RequestRemoteControl();
        PtzCapabilities.SupportedContiniousMoveDirections = PanTiltDirection.PositiveDirection |
                                                                         PanTiltDirection.PositiveLeft |
                                                                         PanTiltDirection.PositiveRight |
                                                                         PanTiltDirection.NegativeDirection |
                                                                         PanTiltDirection.NegativeLeft |
                                                                         PanTiltDirection.NegativeRight;
        PtzCapabilities.ZoomSupports = PtzCapabilities.ContiniousZoomSupports = true;
        PtzCapabilities.HomePositionSupports = true;
        PtzCapabilities.AutoFocusSupports = true;
        PtzCapabilities.ManualFocusSupports = PtzCapabilities.ContiniousFocusSupports = true;
    }

    private string GetSessionSuffix()
    {
        // Every command path already contains '?', so this suffix starts with '&'. For example,
        // "/Nexus.cgi?action=PTSendHome" becomes
        // "/Nexus.cgi?action=PTSendHome&session=7&nocache=<timestamp>".
        return $"&session={session.UserId}&nocache={TimeFormatter.ToTimestamp(DateTime.UtcNow)}";
    }

    private void RequestRemoteControl()
    {
        string text = "/Nexus.cgi?action=SERVERRemoteControlRequestAsync&Forced=0";
        ExecuteCommand(text);
    }

    private void ExecuteCommand(string b)
    {
        b += GetSessionSuffix();
        PsiaRequest c = new PsiaRequest(ConParams, b);
        c.SetCookie($"PHPSESSID={session.SessionId}");
        PsiaRequest c2 = c;
        WebRequest e = WebRequestFactory.CreateGetRequest(c2);
        string f = HttpTransport.ExecuteRequest(e);
        CheckResponse(f);
    }

    private static void CheckResponse(string b)
    {
        JObject jObject = JsonConvert.DeserializeObject<JObject>(b);
        // Reads the value of the first property of the top-level object; a reply like
        // {"R":{"Return Code":0}} passes.
        JToken jToken = jObject.First.First;
        // A nonzero code throws, and the exception message ends with the camera's "Return String".
        if (jToken.Value<int>("Return Code") != 0)
        {
            throw new CgiCommandExecutorException("Ошибка при выполнении PTZ-команды. " +
                                                  jToken.Value<string>("Return String"));
        }
    }

    public override void GoHome()
    {
        ExecuteCommand("/Nexus.cgi?action=PTSendHome");
    }

    public override void CleanUp()
    {
        session.Logout();
    }

    public override void ContiniousMove(int pan, int tilt)
    {
        currentAction = PtzAction.PositionChange;
        // Pan and tilt are scaled with the same bounds and then sent as the azimuth and elevation
        // speeds.
        int panAbs = ScaleSpeed(pan, 0, MaxSpeed, true);
        int num = ScaleSpeed(tilt, 0, MaxSpeed, true);
        string b = string.Format("/Nexus.cgi?action=PTSpeedModeSet&Azimuth_Speed={0}&Elevation_Speed={1}", panAbs, num);
        ExecuteCommand(b);
    }

    public override void Stop()
    {
        // Values not listed here send no command.
        switch (currentAction)
        {
            case PtzAction.PositionChange:
                // Movement stops by setting both axis speeds to zero.
                ExecuteCommand(string.Format(SpeedModeSetFormat, StopSpeed, StopSpeed));
                break;
            case PtzAction.ZoomInAction:
            case PtzAction.ZoomOutAction:
                ExecuteCommand("/Nexus.cgi?action=DLTVZoomStop");
                break;
            case PtzAction.FocusInAction:
            case PtzAction.FocusOutAction:
                ExecuteCommand("/Nexus.cgi?action=DLTVFocusStop");
                break;
        }
    }

    public override void ContiniousZoomIn(int speed)
    {
        currentAction = PtzAction.ZoomInAction;
        // The rate is set before the zoom starts, and the speed is passed unchanged as a
        // percentage.
        SetZoomRate(speed);
        ExecuteCommand("/Nexus.cgi?action=DLTVZoomCountsIncrement");
    }

    public override void ContiniousZoomOut(int speed)
    {
        currentAction = PtzAction.ZoomOutAction;
        SetZoomRate(speed);
        ExecuteCommand("/Nexus.cgi?action=DLTVZoomCountsDecrement");
    }

    private void SetZoomRate(int speed)
    {
        string b = $"/Nexus.cgi?action=DLTVZoomChangeRatePercentageSet&DeviceID=0&Zoom_Rate={speed}";
        ExecuteCommand(b);
    }

    public override void SetAutoFocus()
    {
        ExecuteCommand("/Nexus.cgi?action=DLTVAutoFocusSet&AutoFocus=1");
    }

    public override void ContiniousFocusFar(int speed)
    {
        currentAction = PtzAction.FocusOutAction;
        ExecuteCommand("/Nexus.cgi?action=DLTVFocusCountsIncrement");
    }

    public override void ContiniousFocusNear(int speed)
    {
        currentAction = PtzAction.FocusInAction;
        ExecuteCommand("/Nexus.cgi?action=DLTVFocusCountsDecrement");
    }

    public override void SetPresetPosition(int number)
    {
        // Callers number presets from zero and the camera from one, so preset 0 is sent as
        // Index=1.
        ExecuteCommand($"/Nexus.cgi?action=PTScanListPointGoTo&Index={number + 1}");
    }

    public override string[] GetPresetsNames()
    {
        // The base class prepares a fixed list of 20 preset names.
        base.InitPresetNames(20);
        return presetNames;
    }
}
