/*
 * Drives zoom and focus on cameras without pan or tilt. Every command becomes one HTTP GET to the
 * device's video-input CGI. Speeds from 0 to 100 are scaled to fractions, and the axis a command
 * does not drive is sent as -1.
 */
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using System;

class FocusZoomCameraService : PtzControllerBase
{
    private const string CgiBinVideoIn = @"/cgi-bin/devVideoInput.cgi?action";
    private const string Action_Focus = "adjustFocusContinuously";

    public FocusZoomCameraService(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override void Reinitialization()
    {
        Capabilities.ZoomSupports = true;
        Capabilities.AutoFocusSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ManualFocusSupports = true;
        Capabilities.ContiniousFocusSupports = true;
        // None means the host is offered no continuous pan or tilt moves.
        Capabilities.SupportedContiniousMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.None;
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    public override void SetAutoFocus()
    {
        HttpRequestHelper.ExecuteGetRequest(CgiExecutor, ConParams, CgiBinVideoIn + "=autoFocus");
    }

    protected override void ZoomInContinuous(int speed)
    {
        double devzVal = ToDevzoomValue(speed);
        var devFocusValue = -1;
        this.AdjustFocusContinuously(Action_Focus, devzVal, devFocusValue);
    }

    protected override void ZoomOutContinuous(int speed)
    {
        double devzVal = ToDevzoomValue(speed);
        var devFocusValue = -1;
        this.AdjustFocusContinuously(Action_Focus, -devzVal, devFocusValue);
    }

    protected override void FocusNearContinuous(int speed)
    {
        double devFocusValue = ToDevzoomValue(speed);
        var devzValue = -1;
        this.AdjustFocusContinuously(Action_Focus, devzValue, devFocusValue);
    }

    protected override void FocusFarContinuous(int speed)
    {
        double devFocusValue = ToDevzoomValue(speed);
        var devzValue = -1;
        this.AdjustFocusContinuously(Action_Focus, devzValue, -devFocusValue);
    }

    /// <summary>
    /// Sends zoom 0 and focus -1. ResetFocus mirrors this with zoom -1 and focus 0.
    /// </summary>
    protected override void ResetZoom()
    {
        var devzVal = 0d;
        var devFocusVal = -1;
        this.AdjustFocusContinuously(Action_Focus, devzVal, devFocusVal);
    }

    protected override void ResetFocus()
    {
        var devzVal = -1d;
        var devFocusVal = 0;
        this.AdjustFocusContinuously(Action_Focus, devzVal, devFocusVal);
    }

    /// <summary>
    /// Speed 50 gives 0.5. Speed 100 is capped at 0.99 instead of 1.0.
    /// </summary>
    private static double ToDevzoomValue(int speed)
    {
        if (speed == 100)
        {
            return 0.99;
        }
        return speed / 100d;
    }

    private void AdjustFocusContinuously(string action, double zoom, double focus)
    {
        // N2 uses the current culture, so a value of 0.5 can come out as "0,50". Replacing the
        // comma yields "0.50" for the query string.
        string fzp = zoom.ToString("N2").Replace(',', '.');
        string fzn = focus.ToString("N2").Replace(',', '.');
        // ZoomInContinuous(50) builds
        // "/cgi-bin/devVideoInput.cgi?action=adjustFocusContinuously&focus=-1.00&zoom=0.50".
        string resource = CgiBinVideoIn + "=" + action + "&focus=" + fzn + "&zoom=" + fzp;
        HttpRequestHelper.ExecuteGetRequest(CgiExecutor, ConParams, resource);
    }
}
