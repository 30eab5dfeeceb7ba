/*
 * Drives a camera's pan, tilt, zoom and focus by building CGI query URLs on the device base
 * address and sending each one with HttpCameraClient.SendCommand and the stored credentials.
 * Initialize must run first, because it fills the 20 preset names that SetPresetPosition indexes
 * and declares the supported features. Continuous pan-tilt, zoom and focus starts record the
 * action in _lastAction, and Stop reads it to send the matching zero-speed command. Manual focus
 * moves switch autofocus off once, tracked by _disableAutoFocus, until SetAutoFocus or Initialize
 * clears the flag.
 */
using System.Drawing;
using Gardalor.IpDevices.PTZ;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;

public class CgiPtzController : PtzControllerBase
{
    /// <summary>
    /// The last continuous motion started, which Stop reads to choose its zero-speed command. Step
    /// moves, MoveTo, presets and home leave it unchanged, and Stop never resets it, so a repeated
    /// Stop resends the same stop command.
    /// </summary>
    private PtzAction _lastAction;
    /// <summary>
    /// True once autofocus=off has been sent, so later focus moves skip that request.
    /// </summary>
    private bool _disableAutoFocus;

    public CgiPtzController(string uri, string login, string password)
        : base(uri, login, password)
    {
    }

    #region Methods

    public override void Initialize()
    {
        // Clearing the flag makes the first manual focus move send the autofocus=off request.
        _disableAutoFocus = false;

        // Names run from "1" to "20", with index i-1 holding name i, so preset index 0 maps to
        // camera preset "1".
        string[] presets = new string[20];
        for (int i = 1; i <= 20; i++)
        {
            presets[i - 1] = i.ToString();
        }
        PresetsNames = presets;

        PtzDevInfo.MoveToSupports = PtzDevInfo.ZoomSupports = PtzDevInfo.MaxMinZoomSupports = PtzDevInfo.ManualFocusSupports = PtzDevInfo.AutoFocusSupports = true;
        PtzDevInfo.HomePositionSupports = true;
        PtzDevInfo.ContiniousZoomSupports = true;
        PtzDevInfo.ContiniousFocusSupports = true;
        PtzDevInfo.SupportedStepMoveDirections = PanTiltDirection.Left | PanTiltDirection.Right |
                                                 PanTiltDirection.Up | PanTiltDirection.Down |
                                                 PanTiltDirection.UpLeft | PanTiltDirection.UpRight |
                                                 PanTiltDirection.DownLeft | PanTiltDirection.DownRight;
    }

    public override string[] GetPresetsNames()
    {
        return PresetsNames;
    }

    public override void SetPresetPosition(int number)
    {
        // number is a zero-based index into PresetsNames, valid from 0 to 19 after Initialize; for
        // example, 4 sends gotoserverpresetno=5. Outside that range the array access throws before
        // any request is sent.
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?gotoserverpresetno={PresetsNames[number]}");
    }

    public override void MoveToHome()
    {
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?move=home");
    }

    public override void Stop()
    {
        // Any other value of _lastAction, including its state before any tracked move, sends
        // nothing.
        switch (_lastAction)
        {
            case PtzAction.PanTiltTo:
                PanTiltStop();
                break;
            // Both zoom cases send the same stop, so the zoom halts whichever of them a zoom
            // method recorded.
            case PtzAction.ZoomTele:
            case PtzAction.ZoomWide:
                ZoomStop();
                break;
            case PtzAction.ContinuousFocusNear:
            case PtzAction.ContinuousFocusFar:
                FocusStop();
                break;
        }
    }

    private void PanTiltStop()
    {
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?continuouspantiltmove=0,0");
    }

    private void ZoomStop()
    {
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?continuouszoommove=0");
    }

    private void FocusStop()
    {
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?continuousfocusmove=0");
    }

    public override void StepMove(int panSpeed, int tiltSpeed)
    {
        // Only the first entry of the array is used. With both speeds 0 it is null, and no
        // command is sent.
        string[] cgis = PanTiltDirectionToHiWatchCGI(panSpeed, tiltSpeed);
        if (cgis[0] == null)
        {
            return;
        }
        HttpCameraClient.SendCommand(GetCredentials(), cgis[0]);
    }

    protected override void ContinuousMove(int pan, int tilt)
    {
        _lastAction = PtzAction.PanTiltTo;

        // Pan and tilt are sent as signed speeds in one comma-separated value, and 0,0 is the pair
        // that PanTiltStop sends.
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?continuouspantiltmove={pan},{tilt}");
    }

    public override void StepZoomIn(int zoomSpeed)
    {
        _lastAction = PtzAction.ZoomTele;
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?rzoom={zoomSpeed}");
    }

    public override void StepZoomOut(int zoomSpeed)
    {
        _lastAction = PtzAction.ZoomTele;

        // The minus sign is added as text, so zoomSpeed is given as a magnitude; for example, 3
        // sends rzoom=-3 for a relative zoom out.
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?rzoom=-{zoomSpeed}");
    }

    protected override void ContinuousZoomInMove(int zoomSpeed)
    {
        _lastAction = PtzAction.ZoomTele;
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?continuouszoommove={zoomSpeed}");
    }

    protected override void ContinuousZoomOutMove(int zoomSpeed)
    {
        _lastAction = PtzAction.ZoomTele;
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?continuouszoommove=-{zoomSpeed}");
    }

    public override void ZoomTele()
    {
        // ZoomTele and ZoomWide set _lastAction, so a later Stop ends this zoom.
        _lastAction = PtzAction.ZoomTele;
        // The speed is fixed at 100, ZoomWide sends -100, and the 0 sent by ZoomStop ends either
        // one.
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?continuouszoommove=100");
    }

    public override void ZoomWide()
    {
        _lastAction = PtzAction.ZoomWide;
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?continuouszoommove=-100");
    }
    
    public override void MoveTo(Point point, Size size)
    {
        // The camera is asked to center on point, with size giving the image dimensions that point
        // was measured against.
        HttpCameraClient.SendCommand(GetCredentials(),
            $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?center={point.X},{point.Y}&imageheight={size.Height}&imagewidth={size.Width}&stream=jpeg ");
    }

    public override void SetAutoFocus()
    {
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/ptz_HD.cgi?autofocus=on");
        // Clearing the flag means the next manual focus move turns autofocus off again.
        _disableAutoFocus = false;
    }

    protected override void ContinuousFocusNear(int focusSpeed)
    {
        // This runs before the move request, so autofocus=off, when it is needed, reaches the
        // camera first.
        SwapAutofocusMode();
        _lastAction = PtzAction.ContinuousFocusNear;
        // Near sends a negative speed and Far sends a positive one, and the 0 sent by FocusStop
        // ends both.
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/ptz_HD.cgi?continuousfocusmove=-{focusSpeed}");
    }

    protected override void ContinuousFocusFar(int focusSpeed)
    {
        SwapAutofocusMode();
        _lastAction = PtzAction.ContinuousFocusFar;
        HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/ptz_HD.cgi?continuousfocusmove={focusSpeed}");
    }

    private void SwapAutofocusMode()
    {
        if (_disableAutoFocus == false)
        {
            HttpCameraClient.SendCommand(GetCredentials(), $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?autofocus=off");
            _disableAutoFocus = true;
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Only the signs of the speeds matter, and their magnitudes are never sent. The diagonal block
    /// and the axis block cover separate cases, so at most one assignment runs. For example, pan 5
    /// with tilt -2 gives move=downright, pan 0 with tilt 7 gives move=up, and 0,0 leaves the
    /// single entry null.
    /// </summary>
    private string[] PanTiltDirectionToHiWatchCGI(int panSpeed, int tiltSpeed)
    {
        string[] result = new string[1];

        if (panSpeed > 0 && tiltSpeed > 0)
        {
            result[0] = $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?move=upright";
        }
        else if (panSpeed > 0 && tiltSpeed < 0)
        {
            result[0] = $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?move=downright";
        }
        else if (panSpeed < 0 && tiltSpeed > 0)
        {
            result[0] = $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?move=upleft";
        }
        else if (panSpeed < 0 && tiltSpeed < 0)
        {
            result[0] = $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?move=downleft";
        }

        if (panSpeed > 0 && tiltSpeed == 0)
        {
            result[0] = $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?move=right";
        }
        else if (panSpeed < 0 && tiltSpeed == 0)
        {
            result[0] = $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?move=left";
        }
        else if (panSpeed == 0 && tiltSpeed > 0)
        {
            result[0] = $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?move=up";
        }
        else if (panSpeed == 0 && tiltSpeed < 0)
        {
            result[0] = $"{GetBaseUriWithoutParams()}cgi-bin/com/ptz.cgi?move=down";
        }

        return result;
    }

    #endregion
}
