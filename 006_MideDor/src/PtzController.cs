/*
 * Drives pan, tilt, zoom, focus and preset moves through GET requests to the camera's CGI
 * endpoint. Reinitialization logs in through NexusSession, requests remote control, then declares
 * the PTZ capabilities; CleanUp logs out. Every command passes through ExecuteCommand, which adds
 * session values and throws on a non-zero return code. Continuous commands record which action
 * they started, so Stop can send the matching halt.
 */
using System;
using System.Net;
using Gardalor;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;
using Basic.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PtzAction = Basic.Device.Ptz.Enums.PtzAction;

internal class PtzController : PtzControllerBase
{
    #region "CONSTANTS"

    private const int MaxPanTiltZoomSpeed = 70;

    private const int minPanTiltZoomSpeed = 0;

    /// <summary>
    /// Takes the azimuth and elevation speeds; Stop reuses it with 0 and 0 to halt pan and tilt.
    /// </summary>
    private const string AbsolutePanTiltCmd = "/Nexus.cgi?action=PTSpeedModeSet&Azimuth_Speed={0}&Elevation_Speed={1}";

    #endregion

    #region FIELDS

    private readonly NexusSession _remoteServer;

    /// <summary>
    /// Starts at No, so a Stop issued before any continuous command sends nothing.
    /// </summary>
    private PtzAction _currentContinouosAction = PtzAction.No;

    #endregion

    #region Constructors of the PtzController Class

    public PtzController(ConnectionParameters conParams)
        : base(conParams)
    {
        _remoteServer = new NexusSession(conParams);
    }

    #endregion

    #region METHODS

    /// <summary>
    /// A failed login throws ConnectionException before the ownership request, which, like every
    /// command, carries session values from _remoteServer.
    /// </summary>
    public override void Reinitialization()
    {
        var loggedIn = _remoteServer.Login();
        if (!loggedIn)
        {
            throw new ConnectionException("Failed to log in to the chamber");
        }

        RequestOwnership();

        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.Up | PanTiltDirection.Down | PanTiltDirection.Left
                                            | PanTiltDirection.Right | PanTiltDirection.DownRight | PanTiltDirection.UpLeft
                                            | PanTiltDirection.DownLeft | PanTiltDirection.UpRight;

        Capabilities.ZoomSupports = Capabilities.ContiniousZoomSupports = true;
        Capabilities.HomePositionSupports = true;
        Capabilities.AutoFocusSupports = true;
        Capabilities.ManualFocusSupports = Capabilities.ContiniousFocusSupports = true;
    }

    /// <summary>
    /// Returns a query suffix holding the CGI session id and a nocache value of the current UTC
    /// time in Unix milliseconds, so repeated commands get distinct URLs.
    /// </summary>
    private string GetUtcTimestamp()
    {
        return string.Format("&session={0}&nocache={1}",
                             _remoteServer.CgiSessionId,
                             UnixTimeConverter.ToUnixMilliseconds(DateTime.UtcNow));
    }

    private void RequestOwnership()
    {
        string cmdUri = string.Format("/Nexus.cgi?action=SERVERRemoteControlRequestAsync&Forced=0");

        ExecuteCommand(cmdUri);
    }

    /// <summary>
    /// Appends the suffix, sends the PHP session id as a cookie, reads the GET response text and
    /// checks it, so a rejected command surfaces as an exception.
    /// </summary>
    private void ExecuteCommand(string cmdUri)
    {
        cmdUri = cmdUri + GetUtcTimestamp();

        RequestSettings webRequest = new RequestSettings(base.ConParams, cmdUri);

        webRequest.SetCookie(string.Format("PHPSESSID={0}", _remoteServer.SessionId));

        WebRequest request = WebRequestFactory.CreateGetRequest(webRequest);

        var response = CgiExecutor.ExecuteText(request, null, null, null);

        HandleResponse(response);
    }

    /// <summary>
    /// Reads the value of the reply's first property and requires a "Return Code" of 0. For
    /// example, a code of 3 throws with the device's "Return String" in the message.
    /// </summary>
    private static void HandleResponse(string responseStr)
    {
        JObject responseObj = JsonConvert.DeserializeObject<JObject>(responseStr);

        JToken cmdRespObj = responseObj.First.First;

        if (cmdRespObj.Value<int>("Return Code") != 0)
        {
            throw new CgiCommandExecutorException("Error executing a PTZ command. " + cmdRespObj.Value<string>("Return String"));
        }
    }

    public override void MoveToHome()
    {
        ExecuteCommand("/Nexus.cgi?action=PTSendHome");
    }

    public override void CleanUp()
    {
        _remoteServer.Logout();
    }


    #region PAN/TILT commands.

    /// <summary>
    /// The action is recorded before sending, so a later Stop targets pan and tilt even if this
    /// request throws. Both speeds pass through ScaleSpeed with bounds 0 and MaxPanTiltZoomSpeed.
    /// </summary>
    protected override void MoveContinuous(int panSpeed, int tiltSpeed)
    {
        this._currentContinouosAction = PtzAction.Move;

        var panTiltSpeed = ScaleSpeed(panSpeed, 0, MaxPanTiltZoomSpeed, true);
        var tiltSpeedAbs = ScaleSpeed(tiltSpeed, 0, MaxPanTiltZoomSpeed, true);

        string cmdUri = string.Format(AbsolutePanTiltCmd, panTiltSpeed, tiltSpeedAbs);

        ExecuteCommand(cmdUri);
    }

    #endregion

    #region ZOOM commands

    /// <summary>
    /// Zoom in and zoom out share one stop command, as do focus far and focus near. The field is
    /// not cleared, so a second Stop resends the same command.
    /// </summary>
    public override void Stop()
    {
        switch (_currentContinouosAction)
        {
            case PtzAction.Move:
                var cmdUri = string.Format(AbsolutePanTiltCmd, 0, 0);
                ExecuteCommand(cmdUri);
                break;

            case PtzAction.ZoomIn:
            case PtzAction.ZoomOut:

                ExecuteCommand("/Nexus.cgi?action=DLTVZoomStop");
                break;

            case PtzAction.FocusFar:
            case PtzAction.FocusNear:

                ExecuteCommand("/Nexus.cgi?action=DLTVFocusStop");
                break;

            default:
                break;

        }
    }

    /// <summary>
    /// Sends the zoom rate as a separate request before the increment, and either request can
    /// throw.
    /// </summary>
    protected override void ZoomInContinuous(int zoomSpeed)
    {

        this._currentContinouosAction = PtzAction.ZoomIn;

        SetZoomSpeed(zoomSpeed);

        var cmdUri = string.Format("/Nexus.cgi?action=DLTVZoomCountsIncrement");
        ExecuteCommand(cmdUri);
    }

    protected override void ZoomOutContinuous(int zoomSpeed)
    {
        this._currentContinouosAction = PtzAction.ZoomOut;

        SetZoomSpeed(zoomSpeed);

        var cmdUri = string.Format("/Nexus.cgi?action=DLTVZoomCountsDecrement");

        ExecuteCommand(cmdUri);

    }

    /// <summary>
    /// The speed is sent unscaled as a percentage for device 0.
    /// </summary>
    private void SetZoomSpeed(int zoomSpeedPerc)
    {
        string cmdUri = string.Format("/Nexus.cgi?action=DLTVZoomChangeRatePercentageSet&DeviceID=0&Zoom_Rate={0}", zoomSpeedPerc);

        ExecuteCommand(cmdUri);
    }
    #endregion

    #region FOCUS commands

    public override void SetAutoFocus()
    {
        var cmdUri = string.Format("/Nexus.cgi?action=DLTVAutoFocusSet&AutoFocus=1");

        ExecuteCommand(cmdUri);
    }

    protected override void FocusFarContinuous(int focusSpeed)
    {
        this._currentContinouosAction = PtzAction.FocusFar;

        var cmdUri = string.Format("/Nexus.cgi?action=DLTVFocusCountsIncrement");

        ExecuteCommand(cmdUri);
    }

    protected override void FocusNearContinuous(int focusSpeed)
    {
        this._currentContinouosAction = PtzAction.FocusNear;

        var cmdUri = string.Format("/Nexus.cgi?action=DLTVFocusCountsDecrement");

        ExecuteCommand(cmdUri);
    }
    #endregion

    #region PRESET commands

    /// <summary>
    /// Converts the zero-based preset into the device's one-based index: preset 0 is sent as
    /// Index=1.
    /// </summary>
    public override void SetPresetPosition(int presetPos)
    {
        var cmdUri = string.Format("/Nexus.cgi?action=PTScanListPointGoTo&Index={0}", presetPos + 1);
        ExecuteCommand(cmdUri);
    }

    /// <summary>
    /// Asks the base class to prepare names for 20 presets, then returns its PresetNames.
    /// </summary>
    public override string[] GetPresetsNames()
    {
        InitPresetNames(20);

        return PresetNames;
    }

    #endregion

    #endregion
}
