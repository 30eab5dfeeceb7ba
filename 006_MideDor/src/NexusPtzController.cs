/*
 * Drives a camera's pan, tilt, zoom, focus, home and preset moves by sending Nexus.cgi GET
 * requests through a NexusSession that must be logged in first. _7F8Fc9SaBBuNjGMdjrR6HIj23os
 * performs that login, requests remote control and then sets the capability flags. Every command
 * passes through ExecutePtzCommand, which appends the CGI session number and a clock-based nocache
 * value, sends the PHP session cookie, and throws if the reply's "Return Code" is nonzero. The
 * last started action is kept in _ptzAction so Stop can send the matching stop request, and
 * CleanUp logs the session out.
 */
using System;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Device.Ptz.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal class NexusPtzController : PtzControllerBase
{
    private readonly NexusSession _cgiProcessor;

    /// <summary>
    /// These bounds are passed for both pan and tilt speed, not only for the vertical axis.
    /// </summary>
    private const int VerticalMaxSpeed = 70;
    private const int VerticalMinSpeed = 0;

    private const string PtzCommand = "/Nexus.cgi?action=PTSpeedModeSet&Azimuth_Speed={0}&Elevation_Speed={1}";

    /// <summary>
    /// Set by each pan/tilt, zoom or focus start so that Stop knows which stop request to send.
    /// </summary>
    private PtzAction _ptzAction;

    public NexusPtzController(ConnectionParameters conParams)
        : base(conParams)
    {
        _cgiProcessor = new NexusSession(conParams);
    }

    public override void _7F8Fc9SaBBuNjGMdjrR6HIj23os()
    {
        // Login must come first because every later command needs both the PHP cookie id and the
        // CGI session number that it obtains.
        if (!_cgiProcessor.Login())
            throw new ConnectionException("Не удалось авторизоваться на камеру");

        // Remote control is requested before any move, and ExecutePtzCommand throws if the camera
        // refuses it.
        EnableRemoteControl();

        PtzCapabilities2.SupportedContiniousMoveDirections = PanTiltDirection.AllDirections;
        PtzCapabilities2.ZoomSupports = PtzCapabilities2.ContiniousZoomSupports = true;
        PtzCapabilities2.HomePositionSupports = true;
        PtzCapabilities2.AutoFocusSupports = true;
        PtzCapabilities2.ManualFocusSupports = PtzCapabilities2.ContiniousFocusSupports = true;
    }

    private string SessionIdParamUrl
    {
        // The nocache value comes from the current UTC time, so repeated identical commands still
        // produce different URLs.
        get { return String.Format("&session={0}&nocache={1}", _cgiProcessor.CgiSessionId, TimeConverter._nIKTyGyMEFH47j1Bj0AQ9yeV6VD(DateTime.UtcNow)); }
    }

    private void EnableRemoteControl()
    {
        const string url = "/Nexus.cgi?action=SERVERRemoteControlRequestAsync&Forced=0";
        ExecutePtzCommand(url);
    }

    private void ExecutePtzCommand(string url)
    {
        // Every caller's URL already carries a "?action=..." query, so the extra parameters are
        // appended with '&'.
        url += SessionIdParamUrl;
        var request = new CgiRequest2(ConParams, url);
        request._2oY3ZXq7k6egvEWLRDkcZWM7szO(String.Format("PHPSESSID={0}", _cgiProcessor.SessionId));
        var webRequest = WebRequestFactory.CreateWebRequest(request);

        var strResp = HttpCommandSender.SendRequest(webRequest, null, null, null);

        ExecutePtzCommandPostProc(strResp);
    }

    private static void ExecutePtzCommandPostProc(string strResp)
    {
        var jresp = JsonConvert.DeserializeObject<JObject>(strResp);
        // First.First is the value of the reply's first top-level property. For example,
        // {"X":{"Return Code":0}} yields the inner object, and a reply with no leading property
        // fails here.
        var resultProperty = jresp.First.First;
        if (resultProperty.Value<int>("Return Code") != 0)
        {
            throw new CgiCommandExecutorException("Ошибка при выполнении PTZ-команды. " + resultProperty.Value<string>("Return String"));
        }
    }

    public override void MoveToHome()
    {
        const string url = "/Nexus.cgi?action=PTSendHome";
        ExecutePtzCommand(url);
    }

    public override void CleanUp()
    {
        _cgiProcessor.Logout();
    }

    protected override void _piLRarbasfLmH7DD3ghragKc46D(int pan, int tilt)
    {
        // Pan/tilt moves record None, so a later Stop sends the zero-speed pan/tilt command.
        _ptzAction = PtzAction.None;

        var validPan = _ozvlvBH19jKFqV9B2DEjWEtz32E(pan, VerticalMinSpeed, VerticalMaxSpeed, true);
        var validTilt = _ozvlvBH19jKFqV9B2DEjWEtz32E(tilt, VerticalMinSpeed, VerticalMaxSpeed, true);
        var url = String.Format(PtzCommand, validPan, validTilt);
        ExecutePtzCommand(url);
    }

    public override void Stop()
    {
        // Only the stop for the last started action is sent. For example, after a pan followed by
        // a zoom-in, Stop sends only DLTVZoomStop.
        switch (_ptzAction)
        {
            case PtzAction.None:
                ExecutePtzCommand(String.Format(PtzCommand, 0, 0));
                break;
            case PtzAction.ZoomIn:
            case PtzAction.ZoomOut:
                ExecutePtzCommand("/Nexus.cgi?action=DLTVZoomStop");
                break;
            case PtzAction.FocusIn:
            case PtzAction.FocusOut:
                ExecutePtzCommand("/Nexus.cgi?action=DLTVFocusStop");
                break;
        }
    }

    protected override void _w38U1M8dKe9beQxF3X98TAycrKB(int speed)
    {
        _ptzAction = PtzAction.ZoomIn;

        // The zoom rate is set in its own request before the increment begins, with speed sent
        // unchanged as the percentage.
        ZoomCountSpeedSet(speed);

        ExecutePtzCommand(String.Format("/Nexus.cgi?action=DLTVZoomCountsIncrement"));
    }

    protected override void _NF1egybDEwYk4fRNpiqA3lpTrGq(int speed)
    {
        _ptzAction = PtzAction.ZoomOut;

        ZoomCountSpeedSet(speed);

        ExecutePtzCommand(String.Format("/Nexus.cgi?action=DLTVZoomCountsDecrement"));
    }

    private void ZoomCountSpeedSet(int speed)
    {
        var url = String.Format("/Nexus.cgi?action=DLTVZoomChangeRatePercentageSet&DeviceID=0&Zoom_Rate={0}", speed);
        ExecutePtzCommand(url);
    }

    public override void SetAutoFocus()
    {
        ExecutePtzCommand(String.Format("/Nexus.cgi?action=DLTVAutoFocusSet&AutoFocus=1"));
    }

    protected override void _TELKTPA6K0cAh4vG5BmNg2HQOuT(int speed)
    {
        _ptzAction = PtzAction.FocusIn;

        ExecutePtzCommand("/Nexus.cgi?action=DLTVFocusCountsIncrement");
    }

    protected override void _09sp9MsbuPSQjGU9tYIrl0XqeTH(int speed)
    {
        _ptzAction = PtzAction.FocusOut;

        ExecutePtzCommand("/Nexus.cgi?action=DLTVFocusCountsDecrement");
    }

    public override void SetPresetPosition(int presetToken)
    {
        // Preset tokens are zero-based but the camera index is one-based, so token 0 is sent as
        // Index=1.
        ExecutePtzCommand(String.Format("/Nexus.cgi?action=PTScanListPointGoTo&Index={0}", presetToken + 1));
    }

    public override string[] GetPresetsNames()
    {
        _l69QhD7RvNkDLbkP6JG1VNsQKjm(20);

        return Presets;
    }
}
