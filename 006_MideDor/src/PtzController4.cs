/*
 * Drives a PTZ camera by sending one HTTP GET per command to the camera's CGI endpoints. Every URL
 * is built from GetBaseUrl() and sent with GetCredentials(). Two fields carry state between calls.
 * lastAction is set by ContiniousMove and by the zoom and focus-move methods, and it tells Stop
 * which stop request to send. manualFocusEnabled lets the focus moves turn autofocus off once
 * before the first manual move. SetPresetPosition looks up names in the preset list that
 * InitializeCapabilities fills.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using Basic;
using Basic.Device;
using Basic.Device.CameraService;
using Basic.Device.Ptz;
using Basic.Utils.Network;
using Basic.Connection;
using Basic.Security;
using Basic.Polytask;
using Basic.Tools;
using Basic.Tools.Serialization;

public class PtzController4 : PtzDeviceBase {
    /// <summary>
    /// Holds the most recent recorded action. Stop reads it but never resets it, so a second Stop
    /// sends the same stop request again.
    /// </summary>
    private Basic.Device.Ptz.PtzAction lastAction;

    /// <summary>
    /// True once autofocus=off has been sent; SetAutoFocus and InitializeCapabilities set it back
    /// to false.
    /// </summary>
    private bool manualFocusEnabled;

    public PtzController4(string address, string login, string password) : base(address, login, password) { }

    /// <summary>
    /// Clearing the flag makes the first manual focus move send the autofocus-off request.
    /// </summary>
    public override void InitializeCapabilities() {
        manualFocusEnabled = false;
        List<string> li = new List<string>();
        // Presets are named "1" through "20", so presets are addressed on the device by number.
        for(int i = 1; i <= 20; i++) {
            li.Add(i.ToString());
        }

        presetNames = li.ToArray();
        capabilities.MoveToSupports = capabilities.ZoomSupports = capabilities.MaxMinZoomSupports = capabilities.ManualFocusSupports = capabilities.AutoFocusSupports = true;
        capabilities.HomePositionSupports = true;
        capabilities.ContiniousZoomSupports = true;
        capabilities.ContiniousFocusSupports = true;
        capabilities.SupportedStepMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.Up | Gardalor.IpDevices.PTZ.PanTiltDirection.Down | Gardalor.IpDevices.PTZ.PanTiltDirection.Right | Gardalor.IpDevices.PTZ.PanTiltDirection.Left | Gardalor.IpDevices.PTZ.PanTiltDirection.UpRight | Gardalor.IpDevices.PTZ.PanTiltDirection.UpLeft | Gardalor.IpDevices.PTZ.PanTiltDirection.DownRight | Gardalor.IpDevices.PTZ.PanTiltDirection.DownLeft;
    }

    public override string[] GetPresetsNames() {
        return presetNames;
    }

    public override void SetPresetPosition(int index) {
        // index is zero-based into presetNames: index 0 sends gotoserverpresetno=1, index 19 sends
        // 20, and any index outside 0..19 throws IndexOutOfRangeException.
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?gotoserverpresetno={1}", base.GetBaseUrl(), presetNames[index]));
    }

    public override void GoHome() {
        // Every format string appends "cgi-bin/..." directly to GetBaseUrl(), so that value must
        // end with a slash.
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?move=home", base.GetBaseUrl()));
    }

    public override void Stop() {
        // GoHome, MoveTo, SetPresetPosition and StepMove do not update lastAction. A Stop after
        // them sends the stop for whatever action was recorded earlier.
        switch(lastAction) {
            case Basic.Device.Ptz.PtzAction.Move:
                StopMove();
                break;

            case Basic.Device.Ptz.PtzAction.ZoomIn:
                StopZoom();
                break;

            case Basic.Device.Ptz.PtzAction.ZoomOut:
                StopZoom();
                break;

            case Basic.Device.Ptz.PtzAction.FocusFar:
                StopFocus();
                break;

            case Basic.Device.Ptz.PtzAction.FocusNear:
                StopFocus();
                break;
        }
    }

    private void StopMove() {
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?continuouspantiltmove=0,0", base.GetBaseUrl()));
    }

    private void StopZoom() {
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=0", base.GetBaseUrl()));
    }

    private void StopFocus() {
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?continuousfocusmove=0", base.GetBaseUrl()));
    }

    /// <summary>
    /// With pan and tilt both zero, no command is built and nothing is sent.
    /// </summary>
    public override void StepMove(int pan, int tilt) {
        string[] commands = BuildStepMoveCommands(pan, tilt);
        // Only the sign of each argument matters, because BuildStepMoveCommands picks one of eight
        // fixed move URLs.
        if (commands[0] == null) return;
        HttpHelper.Get(base.GetCredentials(), commands[0]);
    }

    public override void ContiniousMove(int pan, int tilt) {
        lastAction = Basic.Device.Ptz.PtzAction.Move;
        // Speeds go into the URL unchanged: pan 10 and tilt -5 give continuouspantiltmove=10,-5,
        // and StopMove later sends 0,0.
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?continuouspantiltmove={1},{2}", base.GetBaseUrl(), pan, tilt));
    }

    public override void StepZoomIn(int speed) {
        lastAction = Basic.Device.Ptz.PtzAction.ZoomIn;
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?rzoom={1}", base.GetBaseUrl(), speed));
    }

    public override void StepZoomOut(int speed) {
        // StepZoomOut, ContiniousZoomOut and ZoomWide also record ZoomIn. Stop handles ZoomIn with
        // StopZoom, so these zooms still end on Stop.
        lastAction = Basic.Device.Ptz.PtzAction.ZoomIn;
        // The minus sign is put in front of speed, so callers pass a positive speed: 5 gives
        // rzoom=-5.
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?rzoom=-{1}", base.GetBaseUrl(), speed));
    }

    public override void ContiniousZoomIn(int speed) {
        lastAction = Basic.Device.Ptz.PtzAction.ZoomIn;
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove={1}", base.GetBaseUrl(), speed));
    }

    public override void ContiniousZoomOut(int speed) {
        lastAction = Basic.Device.Ptz.PtzAction.ZoomIn;
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=-{1}", base.GetBaseUrl(), speed));
    }

    /// <summary>
    /// ZoomTele and ZoomWide record a zoom, so a later Stop ends this zoom.
    /// </summary>
    public override void ZoomTele() {
        lastAction = Basic.Device.Ptz.PtzAction.ZoomIn;
        // Fixed speeds of 100 and -100 drive a continuous zoom toward tele and toward wide.
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=100", base.GetBaseUrl()));
    }

    public override void ZoomWide() {
        lastAction = Basic.Device.Ptz.PtzAction.ZoomIn;
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=-100", base.GetBaseUrl()));
    }

    public override void MoveTo( Point point, Size imageSize) {
        // A point of (320,240) on a 640x480 image sends
        // center=320,240&imageheight=480&imagewidth=640.
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?center={1},{2}&imageheight={3}&imagewidth={4}&stream=jpeg ", base.GetBaseUrl(), point.X, point.Y, imageSize.Height, imageSize.Width));
    }

    public override void SetAutoFocus() {
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/ptz_HD.cgi?autofocus=on", base.GetBaseUrl()));
        // Autofocus is switched back on through ptz_HD.cgi, and the flag is reset so a later
        // manual move turns it off again.
        manualFocusEnabled = false;
    }

    public override void ContiniousFocusFar(int speed) {
        EnsureManualFocus();

        lastAction = Basic.Device.Ptz.PtzAction.FocusFar;
        // Focus far sends the negated speed and focus near sends the plain speed: speed 3 gives -3
        // here and 3 in ContiniousFocusNear.
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/ptz_HD.cgi?continuousfocusmove=-{1}", base.GetBaseUrl(), speed));
    }

    public override void ContiniousFocusNear(int speed) {
        EnsureManualFocus();

        lastAction = Basic.Device.Ptz.PtzAction.FocusNear;
        HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/ptz_HD.cgi?continuousfocusmove={1}", base.GetBaseUrl(), speed));
    }

    private void EnsureManualFocus() {
        if(!manualFocusEnabled) {
            // autofocus=off is sent to com/ptz.cgi, while the focus moves and SetAutoFocus use
            // ptz_HD.cgi.
            HttpHelper.Get(base.GetCredentials(), string.Format("{0}cgi-bin/com/ptz.cgi?autofocus=off", base.GetBaseUrl()));
            manualFocusEnabled = true;
        }
    }

    private string[] BuildStepMoveCommands(int pan, int tilt) {
        // The array has one element, and that slot stays null when pan and tilt are both zero.
        string[] commands = new string[1];
        // Diagonals are tested first, and the axis chain below only matches when exactly one
        // argument is zero, so the two chains never overwrite each other. Pan 3 with tilt -2 gives
        // downright; pan 0 with tilt 5 gives up.
        if(pan > 0 && tilt > 0) { commands[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=upright", base.GetBaseUrl()); }
        else if(pan > 0 && tilt < 0) { commands[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=downright", base.GetBaseUrl()); }
        else if(pan < 0 && tilt > 0) { commands[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=upleft", base.GetBaseUrl()); }
        else if(pan < 0 && tilt < 0) { commands[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=downleft", base.GetBaseUrl()); }
        if(pan > 0 && tilt == 0) { commands[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=right", base.GetBaseUrl()); }
        else if(pan < 0 && tilt == 0) { commands[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=left", base.GetBaseUrl()); }
        else if(pan == 0 && tilt > 0) { commands[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=up", base.GetBaseUrl()); }
        else if(pan == 0 && tilt < 0) { commands[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=down", base.GetBaseUrl()); }
        return commands;
    }
}
