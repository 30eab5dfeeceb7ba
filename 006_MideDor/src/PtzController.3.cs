/*
 * Drives a camera's pan, tilt, zoom, focus, iris, infrared light and wiper by appending query
 * parameters to a per-channel CGI command prefix and sending each result through
 * ExecuteGetRequest. The constructor builds the prefix once from the escaped credentials and a
 * zero-based channel number, and every command reuses it. Continuous moves send a signed speed:
 * the opposite direction negates it, and stopping sends zero. The light and wiper switches send
 * the literal values on or off.
 */
#region Using Directives

using System.Linq;

using Gardalor;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic;

#endregion

internal class PtzController : PtzControllerBase
{
    #region Fields

    private const string OnValue = "on";
    private const string OffValue = "off";

    private readonly string _commandPrefix;

    #endregion

    #region Instances

    public PtzController(ConnectionParameters conParams)
        : base(conParams)
    {
        var channel = AnalystSettings.GetChannelNumberThatStartsFromZero(conParams);
        // Login and password are URI-escaped, with null treated as empty, so characters such as &
        // or = cannot break the query string.
        _commandPrefix = string.Format("/cgi-bin/ptz_cgi?user={0}&pwd={1}&channel={2}", System.Uri.EscapeDataString(conParams.Login ?? string.Empty), System.Uri.EscapeDataString(conParams.Password ?? string.Empty), channel);
    }

    #endregion

    #region Public members

    public override void RefreshCapabilities()
    {
        Reinitialization();
        // Capabilities are requested with info=1. If parsing fails, a default capabilities object
        // is stored so later calls still have one, and the error is logged.
        string respStr = CameraHttpClient2.ExecuteGetRequest(CameraHttpClient4, ConParams, _commandPrefix + "&info=1");
        if (!PtzCapabilitiesParser.TryParse(respStr, out ptzCapabilities))
        {
            ptzCapabilities = new PtzCapabilities();
            Logger.ReportError("Couldn't get ptz capabilities from device. {725E6B93-BD3F-42D6-BF09-5B7D50465B92}");
        }
        // Presets are initialized after the capabilities step whether or not parsing succeeded.
        InitializePresets(20);
    }

    public override string[] GetPresetsNames()
    {
        return presetNames;
    }

    public override void SetPresetPosition(int presetIndex)
    {
        // Callers index presets from zero while the command numbers them from one, so index 0
        // sends gotopresetno=1.
        var gotoPresetIndex = presetIndex + 1;
        var cmdGet = string.Format("{0}&gotopresetno={1}", _commandPrefix, gotoPresetIndex);
        CameraHttpClient2.ExecuteGetRequest(CameraHttpClient4, ConParams, cmdGet);
    }

    public override void SetAutoFocus()
    {
        CameraHttpClient2.ExecuteGetRequest(CameraHttpClient4, ConParams, _commandPrefix + "&autofocus=on");
    }

    public override void ContiniousIrisOpen(int speed)
    {
        SendIris(speed);
    }

    public override void ContiniousIrisClose(int speed)
    {
        // Closing reuses the iris command with a negated speed, so a speed of 5 becomes
        // continuousiris=-5.
        speed = -speed;
        SendIris(speed);
    }

    public override void TurnOnInfraredLight()
    {
        SetInfraredLight(true);
    }

    public override void TurnOffInfraredLight()
    {
        SetInfraredLight(false);
    }

    public override void TurnOnWiper()
    {
        SetWiper(true);
    }

    public override void TurnOffWiper()
    {
        SetWiper(false);
    }

    #endregion

    #region PtzControllerBase members

    protected override void ContinuousPanTilt(int panSpeed, int tiltSpeed)
    {
        SendPanTilt(panSpeed, tiltSpeed);
    }

    protected override void ContinuousZoomIn(int speed)
    {
        SendZoom(speed);
    }

    protected override void ContinuousZoomOut(int speed)
    {
        // Zoom out is a negated zoom in, on the same parameter.
        speed = -speed;
        SendZoom(speed);
    }

    protected override void ContinuousFocusFar(int speed)
    {
        SendFocus(speed);
    }

    protected override void ContinuousFocusNear(int speed)
    {
        speed = -speed;
        SendFocus(speed);
    }

    protected override void StopContinuousPanTilt()
    {
        // Stopping sends zero on both axes rather than a separate stop command.
        SendPanTilt(0, 0);
    }

    protected override void StopContinuousZoom()
    {
        SendZoom(0);
    }

    protected override void StopContinuousFocus()
    {
        SendFocus(0);
    }

    #endregion

    #region Private members

    /// <summary>
    /// Pan and tilt go out together as one comma-separated pair, so 3 and -2 give
    /// continuouspantilt=3,-2.
    /// </summary>
    private void SendPanTilt(int panValue, int tiltValue)
    {
        var cmdGet = string.Format("{0}&continuouspantilt={1},{2}", _commandPrefix, panValue, tiltValue);
        CameraHttpClient2.ExecuteGetRequest(CameraHttpClient4, ConParams, cmdGet);
    }

    private void SendZoom(int val)
    {
        var cmdGet = string.Format("{0}&continuouszoom={1}", _commandPrefix, val);
        CameraHttpClient2.ExecuteGetRequest(CameraHttpClient4, ConParams, cmdGet);
    }

    private void SendFocus(int val)
    {
        var cmdGet = string.Format("{0}&continuousfocus={1}", _commandPrefix, val);
        CameraHttpClient2.ExecuteGetRequest(CameraHttpClient4, ConParams, cmdGet);
    }

    private void SendIris(int speed)
    {
        var cmdGet = string.Format("{0}&continuousiris={1}", _commandPrefix, speed);
        CameraHttpClient2.ExecuteGetRequest(CameraHttpClient4, ConParams, cmdGet);
    }

    /// <summary>
    /// Both the infrared light and the wiper map true to on and false to off.
    /// </summary>
    private void SetInfraredLight(bool value)
    {
        var onOff = value ? OnValue : OffValue;
        var cmdGet = _commandPrefix + "&light=" + onOff;
        CameraHttpClient2.ExecuteGetRequest(CameraHttpClient4, ConParams, cmdGet);
    }

    private void SetWiper(bool value)
    {
        var onOff = value ? OnValue : OffValue;
        var cmdGet = _commandPrefix + "&wiper=" + onOff;
        CameraHttpClient2.ExecuteGetRequest(CameraHttpClient4, ConParams, cmdGet);
    }

    #endregion
}
