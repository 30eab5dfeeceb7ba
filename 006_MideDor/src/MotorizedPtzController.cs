/*
 * Drives a camera's pan, tilt, zoom and focus by sending GET and POST requests to CGI paths under
 * cgiPath. UpdatePtzCapabilities probes one path: a "Not Implemented" reply makes step zoom use
 * XML POSTs and autofocus use the XML command, and any other reply advertises GET commands with
 * speeds. Move, zoom and focus methods record currentAction so that Stop sends the matching stop
 * request. Step moves and GET-based step zooms send a start command, block for one second, then
 * call Stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;

public class MotorizedPtzController : PtzControllerBase
{
    /// <summary>
    /// Mode 0 sets the zoom and Mode 1 the focus. {0} receives the value from GetRealZoomValue,
    /// which is negated for zoom out and focus near.
    /// </summary>
    private const string ZoomCmdTemplateEnc = "<StartMotorizedLensSetup><Mode>0</Mode><PTZ><ZoomReal>{0}</ZoomReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";
    private const string FocusCmdTemplateEnc = "<StartMotorizedLensSetup><Mode>1</Mode><PTZ><FocusReal>{0}</FocusReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";
    /// <summary>
    /// Set by UpdatePtzCapabilities; when true, StepZoomIn and StepZoomOut post XML instead of
    /// sending GET plus stop.
    /// </summary>
    private bool _isEncondedPtz;
    protected PtzAction currentAction;
    private readonly LowLevelHttpCommClient _commClient;
    /// <summary>
    /// Set by UpdatePtzCapabilities; chooses between the XML autofocus POST and the GET autofocus
    /// request.
    /// </summary>
    private bool _useAltFocus;
    /// <summary>
    /// Inserted after a leading slash, so the default gives paths such as "/cgi-bin/ptz.cgi".
    /// </summary>
    protected string cgiPath = "cgi-bin/";

    public MotorizedPtzController(ConnectionParameters conParams) : base(conParams)
    {
        _commClient = new LowLevelHttpCommClient(conParams);
        this.SetPtzCommandsResponceTimeout(20);
    }

    private string StwControlAddress
    {
        get { return "/" + cgiPath + "stw.cgi"; }
    }

    private string PtzControlAddress
    {
        get { return "/" + cgiPath + "ptz.cgi"; }
    }

    public override void UpdatePtzCapabilities()
    {
        // This probe path is absolute and does not use cgiPath.
        String response = _commClient.SendGetRequest("/stw-cgi/ptzcontrol.cgi");

        // A null response falls into the else branch and advertises the full GET command set.
        if (response != null && response.Contains("Not Implemented"))
        {
            PtzSettings.MaxMinZoomSupports = PtzSettings.ZoomSupports = true;
            _isEncondedPtz = true;
            // Zero clears every direction flag, so no pan or tilt moves are advertised.
            PtzSettings.SupportedStepMoveDirections = 0;  
            PtzSettings.SupportedContiniousMoveDirections = 0;
            PtzSettings.ManualFocusSupports = true;

            _useAltFocus = true;
        }
        else
        {
            PtzSettings.MaxMinZoomSupports = PtzSettings.ZoomSupports = PtzSettings.HomePositionSupports = true;
            PtzSettings.ContiniousZoomSupports = true;
            PtzSettings.ManualFocusSupports = true;
            PtzSettings.ContiniousFocusSupports = true;
            // 0xFF sets all bits of the direction flags.
            PtzSettings.SupportedStepMoveDirections = (PanTiltDirection)0xFF;
            _useAltFocus = false;
        }
        // Autofocus is advertised in both branches.
        PtzSettings.AutoFocusSupports = true;
    }

    public override string[] GetPresetsNames()
    {
        return presetNames;
    }

    public override void SetPresetPosition(int presetInd)
    {
        // The preset's name, not its index, is sent; an index outside presetNames throws.
        String parameters = PtzControlAddress + "?movepresetno=" + presetNames[presetInd];
        var req = _commClient.SendGetRequest(parameters);
    }

    public override void Stop()
    {
        // Actions without a case here, such as Reserve4 after a focus stop, send nothing.
        switch (currentAction)
        {
            case PtzAction.Step:
                DoStop();
                break;
            case PtzAction.Zoom_In:
                DoZoomStop();
                break;
            case PtzAction.Zoom_Out:
                DoZoomStop();
                break;
            case PtzAction.Focus_Ext:
            case PtzAction.Focus_Near:
                DoFocusStop();
                break;
        }
    }
    
    private void DoStop()
    {
        var parameters = PtzControlAddress + "?mode=ptz" + "&move=stop";
        _commClient.SendGetRequest(parameters);
    }

    private void DoZoomStop()
    {
        var par = PtzControlAddress + "?zoom=stop";
        _commClient.SendGetRequest(par);
    }

    public override void StepMove(int moveX, int moveY)
    {
        // Step and continuous moves both record Step, so Stop sends move=stop for either.
        currentAction = PtzAction.Step;

        var par = GetPtzParUsingSpeed(moveX, moveY);
        _commClient.SendGetRequest(par);
        // The step length is set by time: the move runs for one second on the calling thread
        // before it is stopped.
        Thread.Sleep(1000);
        Stop();
    }

    protected override void ContiniousMove(int moveX, int moveY)
    {
        currentAction = PtzAction.Step;

        var par = GetPtzParUsingSpeed(moveX, moveY);
        _commClient.SendGetRequest(par);
    }

    public override void StepZoomIn(int zoomVal)
    {
        currentAction = PtzAction.Zoom_In;

        if (_isEncondedPtz)
        {
            // The XML command takes only 1, 10 or 100, so the requested amount is bucketed first.
            var zoomVal2 = GetRealZoomValue(zoomVal);
            var par = string.Format(ZoomCmdTemplateEnc, zoomVal2);
            _commClient.SendPostRequest(StwControlAddress, par);
        }
        else
        {
            var add = GetZoomAdd(zoomVal, ZoomAction.In);
            _commClient.SendGetRequest(add);
            Thread.Sleep(1000);
            Stop();
        }
    }

    /// <summary>
    /// Buckets the value: 80 gives 100, 50 gives 10, and 30 (the boundary is strict), 0 or any
    /// negative value gives 1.
    /// </summary>
    private static int GetRealZoomValue(int zoom)
    {
        if (zoom > 70)
            return 100;
        if (zoom > 30)
            return 10;
        return 1;
    }

    public override void StepZoomOut(int zoomVal)
    {
        currentAction = PtzAction.Zoom_Out;

        if (_isEncondedPtz)
        {
            var zoomVal2 = GetRealZoomValue(zoomVal);
            // Negated for zoom out, so 50 is sent as -10.
            var par = string.Format(ZoomCmdTemplateEnc, -zoomVal2);
            _commClient.SendPostRequest(StwControlAddress, par);
        }
        else
        {
            var add = GetZoomAdd(zoomVal, ZoomAction.Out);
            _commClient.SendGetRequest(add);
            Thread.Sleep(1000);
            Stop();
        }
    }

    /// <summary>
    /// Always posts the XML focus command regardless of _useAltFocus, and leaves currentAction
    /// unchanged, so Stop does not act on it.
    /// </summary>
    public override void FocusFar(int f)
    {
        // Uses the same bucketing as zoom: 50 is sent as 10.
        var par = string.Format(FocusCmdTemplateEnc, GetRealZoomValue(f));
        _commClient.SendPostRequest(StwControlAddress, par);
    }

    public override void FocusNear(int f)
    {
        var par = string.Format(FocusCmdTemplateEnc, -GetRealZoomValue(f));
        _commClient.SendPostRequest(StwControlAddress, par);
    }

    protected override void ContiniousFocusFar(int f)
    {
        // A repeat call in the same direction sends nothing until DoFocusStop resets
        // currentAction.
        if (currentAction == PtzAction.Focus_Ext)
            return;

        currentAction = PtzAction.Focus_Ext;
        DoFocus("far");
    }

    protected override void ContiniousFocusNear(int f)
    {
        if (currentAction == PtzAction.Focus_Near)
            return;

        currentAction = PtzAction.Focus_Near;
        DoFocus("near");
    }

    protected override void ContiniousZoomIn(int zoomVal)
    {
        // Unlike continuous focus, continuous zoom resends the request on every call.
        currentAction = PtzAction.Zoom_In;
        var add = GetZoomAdd(zoomVal, ZoomAction.In);
        _commClient.SendGetRequest(add);
    }

    protected override void ContiniousZoomOut(int zoomVal)
    {
        currentAction = PtzAction.Zoom_Out;
        var add = GetZoomAdd(zoomVal, ZoomAction.Out);
        _commClient.SendGetRequest(add);
    }

    /// <summary>
    /// These requests carry no speed parameter.
    /// </summary>
    public override void ZoomTele()
    {
        var add1 = PtzControlAddress + "?zoom=in";
        _commClient.SendGetRequest(add1);
    }

    public override void ZoomWide()
    {
        var add1 = PtzControlAddress + "?zoom=out";
        _commClient.SendGetRequest(add1);
    }

    public override void MoveToHome()
    {
        // Home uses its own CGI script, not ptz.cgi.
        var add1 = "/" + cgiPath + "ptzhome.cgi?action=start";
        _commClient.SendGetRequest(add1);
    }

    public override void SetAutoFocus()
    {
        if (_useAltFocus)
            _commClient.SendPostRequest(StwControlAddress, "<StartMotorizedLensSetup><Mode>2</Mode><AF>1</AF><FocusArea><Enable>0</Enable></FocusArea></StartMotorizedLensSetup>");
        else
        {
            var par = "/" + cgiPath + "control.cgi?msubmenu=autofocus&action=on";
            _commClient.SendGetRequest(par);
        }
    }

    private string GetPtzParUsingSpeed(int moveX, int moveY)
    {
        // The sign combination of moveX and moveY selects one of the direction actions.
        var enumAction = PtzActionMapper.ConvertToPtzAction(moveX, moveY);

        int speedX, speedY;
        GetSpeedBaseOnVal(moveX, moveY, out speedX, out speedY);

        // The request carries one speed, so the larger of the two axis speeds is used.
        var v = Math.Max(speedX, speedY);
        // An action that is not among the dictionary's eight keys throws KeyNotFoundException.
        var a = _dirActionStrMap[enumAction];
        var add = string.Format("/{0}ptz.cgi?mode=ptz&move={1}&speed={2}", cgiPath, a, v);
        return add;
    }

    /// <summary>
    /// Integer division maps a magnitude of 1 to (194+4)/99 = 2 and 100 to 594/99 = 6, and an axis
    /// of 0 keeps speed 0. It is virtual so that subclasses can use another scale.
    /// </summary>
    protected virtual void GetSpeedBaseOnVal(int moveX, int moveY, out int speedX, out int speedY)
    {
        speedX = 0;
        speedY = 0;
        if (moveX != 0)
            speedX = (194 + 4 * Math.Abs(moveX)) / 99;
        if (moveY != 0)
            speedY = (194 + 4 * Math.Abs(moveY)) / 99;
    }

    private string GetZoomAdd(int zoomVal, ZoomAction zoomAction)
    {
        // A magnitude of 1 gives 99/99 = 1, 100 gives 594/99 = 6, and 0 gives 94/99 = 0.
        var speed = (94 + 5 * Math.Abs(zoomVal)) / 99;
        var act = zoomAction == ZoomAction.In ? "in" : "out";
        var add = string.Format("/{0}ptz.cgi?zoom={1}&speed={2}", cgiPath, act, speed);
        return add;
    }

    /// <summary>
    /// The Forward diagonals map to the right-hand strings and the Back diagonals to the left-hand
    /// ones.
    /// </summary>
    private static readonly Dictionary<PtzAction, string> _dirActionStrMap = new Dictionary<PtzAction, string>
                                                                                {
                                                                                    {PtzAction.StepLeft, "left"},
                                                                                    {PtzAction.StepRight, "right"},
                                                                                    {PtzAction.StepUp, "up"},
                                                                                    {PtzAction.StepDown, "down"},
                                                                                    {PtzAction.StepForwardUp, "rightup"},
                                                                                    {PtzAction.StepForwardDown, "rightdown"},
                                                                                    {PtzAction.StepBackUp, "leftup"},
                                                                                    {PtzAction.StepBackDown, "leftdown"}
                                                                                };

    private void DoFocusStop()
    {
        DoFocus("stop");
        // Reserve4 marks that no action is running, so the next Stop sends nothing and a
        // continuous focus in either direction is sent again.
        currentAction = PtzAction.Reserve4;
    }

    private void DoFocus(string cmd)
    {
        var add = PtzControlAddress + "?focus=" + (cmd);
        _commClient.SendGetRequest(add);
    }
}
