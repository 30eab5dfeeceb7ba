/*
 * Drives a camera's pan, tilt, zoom, focus and presets by posting "action=..." form bodies to the
 * camera's PTZ PHP page with a session cookie. Reinitialization logs in to get that session ID and
 * declares capabilities and twenty preset names, so it must run before commands are sent. Each
 * command maps a PtzAction to a fixed argument string through one table and goes out through
 * CommandSend. Continuous zoom and focus calls remember the last action and drop repeats until a
 * stop clears it.
 */
using System.Collections.Generic;
using System.Net;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;
// The Omny web interface's login (PHPSESSID) is the built SessionAuthenticator; this file's PTZ base hooks are the
// built PtzControllerBase's (ConfigureCapabilities = Reinitialization, MoveProcess = MoveContinuous, ...).
using OmnyUriOptionsClient = SessionAuthenticator;

internal class PtzDriverIp : PtzControllerBase
{
    /// <summary>
    /// Argument strings with fixed axis values, so the scale passed to a move only chooses the
    /// direction, not the speed. The CallPreset entry ends in "preset=" and gets its number
    /// appended.
    /// </summary>
    private static readonly Dictionary<PtzAction, string> PtzActions = new Dictionary<PtzAction, string>
        {
            { PtzAction.MoveLeft,          "ptzmove&xaxis=-12000&yaxis=0" },
            { PtzAction.MoveRight,         "ptzmove&xaxis=12000&yaxis=0" },
            { PtzAction.MoveUp,          "ptzmove&xaxis=0&yaxis=3600" },
            { PtzAction.MoveDown,        "ptzmove&xaxis=0&yaxis=-3600" },
            { PtzAction.CallPreset,      "gopreset&preset=" },
            { PtzAction.ZoomIn,          "lenszoom&zoom=2" },
            { PtzAction.ZoomOut,         "lenszoom&zoom=1" },
            { PtzAction.FocusNear,       "lensfocus&focus=1" },
            { PtzAction.FocusFar,        "lensfocus&focus=2" },
            { PtzAction.StopAllCommands,         "ptzstop" },
            { PtzAction.StopZoom,   "lensstop" },
        };

    /// <summary>
    /// Set by Reinitialization and sent as PHPSESSID with every command.
    /// </summary>
    private string cookie;
    /// <summary>
    /// Starts as StopZoom, so the first zoom or focus command is always sent.
    /// </summary>
    private PtzAction _lastAction = PtzAction.StopZoom;

    public PtzDriverIp(ConnectionParameters conParams) : base(conParams)
    {
    }

    public override void Reinitialization()
    {
        var optionsClient = new OmnyUriOptionsClient(this.ConParams);
        // Logs in again on every reinitialization, replacing the session ID that later commands
        // send.
        optionsClient.TryLogin(out this.cookie);

        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.Down | PanTiltDirection.Up | PanTiltDirection.Left |
                                                      PanTiltDirection.Right;
        Capabilities.ZoomSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ContiniousFocusSupports = true;
        Capabilities.ManualFocusSupports = true;
        this.InitPresetNames(20);
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    public override void SetPresetPosition(int presetNumber)
    {
        string action = PtzActions[PtzAction.CallPreset];
        // The camera's presets are counted from one, so a presetNumber of 4 sends
        // "action=gopreset&preset=5".
        int presetNum = presetNumber + 1;
        string url = action + presetNum;

        this.CommandSend(url);
    }

    protected override void MoveContinuous(int hScale, int vScale)
    {
        // The helper turns the two scales into one direction action, whose string comes from the
        // table.
        PtzAction action = PtzCommandHelper.GetPtzAction(hScale, vScale);
        string url = PtzActions[action];
        this.CommandSend(url);
    }

    protected override void ZoomInContinuous(int scale)
    {
        // A repeated zoom-in is dropped while it is still the last action, so only the first of a
        // run of calls reaches the camera. The same rule applies to zoom-out and both focus
        // directions.
        if (this._lastAction == PtzAction.ZoomIn)
        {
            return;
        }

        this._lastAction = PtzAction.ZoomIn;
        string url = PtzActions[PtzAction.ZoomIn];
        this.CommandSend(url);
    }

    protected override void ZoomOutContinuous(int scale)
    {
        if (this._lastAction == PtzAction.ZoomOut)
        {
            return;
        }

        this._lastAction = PtzAction.ZoomOut;
        string url = PtzActions[PtzAction.ZoomOut];
        this.CommandSend(url);
    }

    protected override void FocusNearContinuous(int scale)
    {
        if (this._lastAction == PtzAction.FocusNear)
        {
            return;
        }

        this._lastAction = PtzAction.FocusNear;
        string url = PtzActions[PtzAction.FocusNear];
        this.CommandSend(url);
    }

    protected override void FocusFarContinuous(int scale)
    {
        if (this._lastAction == PtzAction.FocusFar)
        {
            return;
        }

        this._lastAction = PtzAction.FocusFar;
        string url = PtzActions[PtzAction.FocusFar];
        this.CommandSend(url);
    }

    protected override void ResetPanTilt()
    {
        // Stops pan and tilt without touching _lastAction, so a pending zoom or focus repeat is
        // still suppressed.
        string url = PtzActions[PtzAction.StopAllCommands];
        this.CommandSend(url);
    }

    protected override void ResetZoom()
    {
        this.StopZoomAndFocus();
    }

    protected override void ResetFocus()
    {
        this.StopZoomAndFocus();
    }

    private void StopZoomAndFocus()
    {
        // Resetting _lastAction lets the next zoom or focus command go out even if it repeats the
        // previous one.
        this._lastAction = PtzAction.StopZoom;
        string url = PtzActions[PtzAction.StopZoom];
        this.CommandSend(url);
    }

    private void CommandSend(string argsUri)
    {
        // For example, zooming in posts the body "action=lenszoom&zoom=2".
        var requestContent = string.Format(@"action={0}", argsUri);
        var requestData = new WebRequestData(requestContent);
        var requestUri = new CgiRequest2(this.ConParams, "/content/ptz/inc.ptz.php");
        // Each command builds a new request and attaches the session cookie from the last login.
        requestUri.SetCookie(string.Format(@"PHPSESSID={0}", this.cookie));
        WebRequest request = WebRequestFactory.CreatePostRequest(requestUri);
        CgiExecutor.ExecuteText(request, requestData, null, null);
    }
}
