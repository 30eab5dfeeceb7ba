/*
 * Controls PTZ by posting small XML command fragments to the camera. Each action builds one ptzcmd
 * body and hands it to SendPtzCommand, which wraps it, posts it and logs the reply.
 * Reinitialization advertises only zoom, focus and home, with no directional movement.
 */
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Utils.Cgi;

internal class PtzCommandControl : PtzControllerBase
{
    private readonly RateLimitedLogger responseLogger = new RateLimitedLogger(60000, false);

    public PtzCommandControl(ConnectionParameters conParams)
        : base(conParams)
    {}

    public override void Reinitialization()
    {
        Capabilities.MoveToSupports = Capabilities.AreaZoomSupports = Capabilities.MaxMinZoomSupports = false;

        Capabilities.ContiniousZoomSupports = Capabilities.ZoomSupports = true;
        Capabilities.HomePositionSupports = true;

        Capabilities.SupportedStepMoveDirections =
        Capabilities.SupportedContiniousMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.None;

        Capabilities.ContiniousFocusSupports = Capabilities.ManualFocusSupports = true;
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    public override void MoveToHome()
    {
        SendPtzCommand("<protocol>0</protocol><cmd>20000001</cmd><addr>1</addr>");
    }

    public override void Stop()
    {
        SendPtzCommand("<protocol>0</protocol><cmd>0</cmd><addr>1</addr>");
    }

    /// <summary>
    /// Continuous focus and zoom each pair a start command (value 1) with a reset that sends 0 for
    /// the same cmd.
    /// </summary>
    protected override void FocusNearContinuous(int b)
    {
        SendPtzCommand("<cmd>4</cmd><addr>1</addr><focus>1</focus>");
    }

    protected override void ResetFocus()
    {
        SendPtzCommand("<cmd>4</cmd><addr>1</addr><focus>0</focus>");
    }

    protected override void ZoomInContinuous(int b)
    {
        SendPtzCommand("<cmd>8</cmd><addr>1</addr><zoom>1</zoom>");
    }

    protected override void ResetZoom()
    {
        SendPtzCommand("<cmd>8</cmd><addr>1</addr><zoom>0</zoom>");
    }

    /// <summary>
    /// Wraps the fragment in an XML declaration and request/ptzcmd elements, then posts it to
    /// /action/ptz?subject=ctrl with digest authentication.
    /// </summary>
    private void SendPtzCommand(string b)
    {
        string p = String.Format("{0}<request><ptzcmd>{1}</ptzcmd></request>", "<?xml version=\"1.0\" encoding=\"utf-8\"?>", b);

        RequestSettings c = new RequestSettings(ConParams, "/action/ptz?subject=ctrl");
        c.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
        c.SetAuthenticationType(WebRequestAuthenticationType.Digest);

        WebRequest q = WebRequestFactory.CreatePostRequest(c);
        WebRequestData e = new WebRequestData(p);

        string r = CgiCommandExecutorFactory.Create().DownloadString(q, e, null, null);
        // The camera's reply is logged through one throttled logger shared by every command of
        // this instance.
        responseLogger.ThrottledInfo("PTZ Command Response", r, false);
    }
}
