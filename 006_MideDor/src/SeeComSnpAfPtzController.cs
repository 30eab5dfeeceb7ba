/*
 * Drives focus and zoom of an SNP AF camera through /vb.htm CGI requests sent by a per-instance
 * CgiWebClient. It reports pan and tilt as unsupported and offers no presets. Each continuous
 * focus or zoom call first sends the scaled speed and then the action command, so every move costs
 * two requests, while Stop and SetAutoFocus send one command each.
 */
using System;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

class SeeComSnpAfPtzController : PtzControllerBase
{
    private readonly CgiWebClient HttpCommandSender = new CgiWebClient();

    public SeeComSnpAfPtzController(ConnectionParameters connParams) : base(connParams)
    {
    }

    protected virtual int MaxSpeed
    {
        get { return 4; }
    }

    protected virtual int MinSpeed
    {
        get { return 0; }
    }


    public override void Reinitialization()
    {
        Capabilities.ContiniousFocusSupports = true;
        Capabilities.ManualFocusSupports = true;

        Capabilities.ZoomSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ContiniousFocusSupports = true;
        Capabilities.AutoFocusSupports = true;

        // None for both direction sets means the host gets no pan or tilt controls.
        Capabilities.SupportedStepMoveDirections = PanTiltDirection.None;
        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;
    }

    public override void SetAutoFocus()
    {
        SendCommand("autofocus");
    }

    public override void Stop()
    {
        SendCommand("stop");
    }

    public override string[] GetPresetsNames()
    {
        // Always returns an empty array.
        return new string[] {};
    }

    protected override void FocusNearContinuous(int vector)
    {
        SetSpeed(vector);
        SendCommand("focusin");
    }

    protected override void FocusFarContinuous(int scope)
    {
        SetSpeed(scope);
        SendCommand("focusout");
    }


    protected override void ZoomInContinuous(int vector)
    {
        SetSpeed(vector);
        SendCommand("zoomin");
    }

    protected override void ZoomOutContinuous(int scope)
    {
        SetSpeed(scope);
        SendCommand("zoomout");
    }

    protected void SendCommand(string action)
    {
        var cgiText = String.Format("/vb.htm?language=ie&ipncptz={0}", action);

        HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams, cgiText);
    }

    protected void SetSpeed(int speed)
    {
        // Maps the caller's value into the 0..4 range through the base ConvertCamSpeed with
        // keepSign false, so the speed sent carries no sign. MinSpeed and MaxSpeed are virtual, so
        // a subclass can change the range.
        var rSpeed = base.ConvertCamSpeed(speed, MinSpeed, MaxSpeed, keepSign: false);

        var cgiText = String.Format("/vb.htm?language=ie&ptzspeed={0}", rSpeed);

        HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, ConParams, cgiText);
    }
}
