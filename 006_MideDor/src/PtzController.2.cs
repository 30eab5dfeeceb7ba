/*
 * Drives pan, tilt, zoom and focus by sending HTTP GET commands to the CGI scripts of the device.
 * Each override formats a query string on the HTTP address of the device and sends it through
 * CameraHttpClient with the same options and a 15000 timeout value. A continuous pan, tilt, zoom
 * or focus move starts with a non-zero value and keeps running until the matching stop method
 * sends the same command with zero. The one private flag decides whether the manual focus moves
 * switch autofocus off first. InitializeCapabilities declares which of these features the base
 * class may offer.
 */
using System;
using System.Drawing;
using Gardalor.RealTimeFrameProviding;


public class PtzController : PtzControllerBase
{
    private bool _autoFocusIsSetting;

    public PtzController(ConnectionParameters conParams) : base(conParams)
    {
        // Sets the focus step used by the base class.
        SetFocusStep(20);
    }

    public override void InitializeCapabilities()
    {
        // Cleared on every capability initialization. This class only ever sets it to false, so
        // FocusNear and FocusFar switch autofocus off before every move.
        _autoFocusIsSetting = false;

        PtzCapabilities.MoveToSupports = PtzCapabilities.ZoomSupports = PtzCapabilities.ManualFocusSupports = PtzCapabilities.AutoFocusSupports = true;
        PtzCapabilities.ContiniousZoomSupports = true;
        PtzCapabilities.ContiniousFocusSupports = true;
        PtzCapabilities.HomePositionSupports = true;
    }

    public override String[] GetPresetsNames()
    {
        return presetNames;
    }

    public override void SetPresetPosition(Int32 index)
    {
        // Device presets are numbered from 1, so index 0 requests preset 1.
        CameraHttpClient.RequestDataAsString(GetConParams(),
                         String.Format("{0}cgi-bin/com/ptz.cgi?gotoserverpresetno={1}", GetHttpAddress(),
                                       index + 1), false, true, null, "\r\n", false, 15000);

    }

    public override void MoveToHome()
    {
        // Home is preset index 0, that is preset 1 on the device.
        SetPresetPosition(0);
    }

    public override void MoveTo(Point pt, Size sz)
    {
        // Scales the point from the viewer's frame size to the 472 by 378 image that the request
        // declares. Multiplying before dividing keeps integer precision; for example, X 236 in a
        // 944-wide frame gives 118.
        Int32 Panoramax = 472 * pt.X / sz.Width;
        Int32 Tiltmax = 378 * pt.Y / sz.Height;
        CameraHttpClient.RequestDataAsString(GetConParams(),
                         String.Format("{0}cgi-bin/com/ptz.cgi?center={1},{2}&imageheight=378&imagewidth=472",
                                       GetHttpAddress(), Panoramax, Tiltmax), false, true, null, "\r\n", false, 15000);
    }

    protected override void StopPanTilt()
    {
        // Zero speed ends a move started by MoveContinuous; StopZoom and StopFocus do the same for
        // zoom and focus.
        CameraHttpClient.RequestDataAsString(GetConParams(),
                         String.Format("{0}cgi-bin/com/ptz.cgi?continuouspantiltmove=0,0", GetHttpAddress()), false, true, null, "\r\n", false, 15000);
    }

    protected override void StopZoom()
    {
        CameraHttpClient.RequestDataAsString(GetConParams(),
                         String.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=0", GetHttpAddress()), false, true, null, "\r\n", false, 15000);
    }

    protected override void StopFocus()
    {
        CameraHttpClient.RequestDataAsString(GetConParams(),
                         String.Format("{0}cgi-bin/com/ptz.cgi?continuousfocusmove=0", GetHttpAddress()), false, true, null, "\r\n", false, 15000);
    }

    protected override void MoveContinuous(Int32 up_down, Int32 left_right)
    {
        // The values are passed through unchanged, vertical first and horizontal second.
        CameraHttpClient.RequestDataAsString(GetConParams(),
                         String.Format("{0}cgi-bin/com/ptz.cgi?continuouspantiltmove={1},{2}", GetHttpAddress(), up_down,
                                       left_right), false, true, null, "\r\n", false, 15000);
    }

    protected override void ContinuousZoom(Int32 scale)
    {
        CameraHttpClient.RequestDataAsString(GetConParams(),
                         String.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove={1}", GetHttpAddress(),
                                       scale), false, true, null, "\r\n", false, 15000);
    }

    protected override void ZoomOut(Int32 scale)
    {
        // Zooming out reuses the continuous zoom command with a minus sign placed before scale.
        CameraHttpClient.RequestDataAsString(GetConParams(),
                         String.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=-{1}", GetHttpAddress(),
                                       scale), false, true, null, "\r\n", false, 15000);
    }

    public override void SetAutoFocus()
    {
        // Clears the flag and turns autofocus on, then sends the zoomaf and caliaf autofocus
        // commands, in that order, to two other CGI scripts.
        _autoFocusIsSetting = false;
        SetFocus("on");
        CameraHttpClient.RequestDataAsString(GetConParams(),
                                  String.Format("{0}cgi-bin/ptz_3x.cgi?autofocus=zoomaf", GetHttpAddress()), false,
                                  true, null, "\r\n", false, 15000);
        CameraHttpClient.RequestDataAsString(GetConParams(),
                                  String.Format("{0}cgi-bin/ptz_mot.cgi?autofocus=caliaf", GetHttpAddress()), false,
                                  true, null, "\r\n", false, 15000);
    }

    protected override void FocusNear(Int32 scale)
    {
        // Manual focus switches autofocus off first; FocusFar does the same before its positive
        // move.
        if (!_autoFocusIsSetting)
            SetFocus("off");

        CameraHttpClient.RequestDataAsString(GetConParams(),
                         String.Format("{0}cgi-bin/com/ptz.cgi?continuousfocusmove=-{1}", GetHttpAddress(),
                                       scale), false, true, null, "\r\n", false, 15000);
    }

    protected override void FocusFar(Int32 scale)
    {
        if (!_autoFocusIsSetting)
            SetFocus("off");

        CameraHttpClient.RequestDataAsString(GetConParams(),
                         String.Format("{0}cgi-bin/com/ptz.cgi?continuousfocusmove={1}", GetHttpAddress(),
                                       scale), false, true, null, "\r\n", false, 15000);
    }

    private void SetFocus(String par)
    {
        // Sends the autofocus on or off switch; SetAutoFocus and both manual focus moves use it.
        CameraHttpClient.RequestDataAsString(GetConParams(),
                         String.Format("{0}cgi-bin/com/ptz.cgi?autofocus={1}", GetHttpAddress(),
                                       par), false, true, null, "\r\n", false, 15000);
    }
}
