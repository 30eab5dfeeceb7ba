/*
 * Controls a network camera's pan, tilt, zoom and focus through two kinds of HTTP request. Plain
 * GET requests to cgi-bin/ptz.cgi and cgi-bin/ptzhome.cgi are sent through GetTransport() under
 * RootUrl, and XML bodies are POSTed to /cgi-bin/stw.cgi through HttpRequestExecutor for lens
 * setup. DetectCapabilities must run first, because it sets _isJediMideDor, and that flag makes
 * the step zoom methods use the XML lens path instead of ptz.cgi. Each move or zoom records its
 * kind in _currentMove so that Stop can send the matching stop request.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using Basic.Device.Ptz;
using Gardalor.IpDevices.PTZ;

public class CgiPtzDevice : PtzDeviceBase
{
    /// <summary>
    /// XML template for a relative zoom step: {0} is the signed value from GetZoomValue, Mode 0
    /// selects zoom, and AF stays 0.
    /// </summary>
    private const string zoomReal = "<StartMotorizedLensSetup><Mode>0</Mode><PTZ><ZoomReal>{0}</ZoomReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";
    /// <summary>
    /// Same layout as zoomReal, but Mode 1 and a FocusReal element, so the signed value moves focus
    /// instead of zoom.
    /// </summary>
    private const string focusReal = "<StartMotorizedLensSetup><Mode>1</Mode><PTZ><FocusReal>{0}</FocusReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";

    /// <summary>
    /// Last move kind started, read by Stop; any other value makes Stop send nothing.
    /// </summary>
    private PtzAction _currentMove;
    /// <summary>
    /// Set only when DetectCapabilities sees "Not Implemented"; it switches StepZoomIn and
    /// StepZoomOut to the stw.cgi XML path.
    /// </summary>
    private bool _isJediMideDor;

    public CgiPtzDevice(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams):
        base(conParams)
    {
        base.SetCommandInterval(20);
    }
    public override void DetectCapabilities()
    {
        // A reply containing "Not Implemented" is taken as a lens-only device: zoom and focus are
        // supported, and no pan/tilt directions are.
        string response=HttpRequestExecutor.ExecuteGetRequest(Logger, ConParams, "/stw-cgi/ptzcontrol.cgi");
        if(response.Contains("Not Implemented"))
        {
            Capabilities.MaxMinZoomSupports = Capabilities.ZoomSupports = true;
            _isJediMideDor = true;
            
            Capabilities.SupportedStepMoveDirections = PanTiltDirection.None;
            Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;
            Capabilities.AutoFocusSupports = true;
            Capabilities.ManualFocusSupports = true;
            return;
        }
        // Otherwise the device gets full pan/tilt step moves, continuous zoom and a home position,
        // but no focus flags.
        Capabilities.MaxMinZoomSupports = Capabilities.ZoomSupports = Capabilities.HomePositionSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.SupportedStepMoveDirections = PanTiltDirection.AllAxisMove;
    }

   

    public override string[] GetPresetsNames()
    {
        return presetNames;
    }
    public override void SetPresetPosition(int specIndex)
    {
        // The preset is chosen by its name at specIndex, not by the index itself.
        HttpHelper.GetData(
            GetTransport(), 
            RootUrl+
            "cgi-bin/ptz.cgi?movepresetno="+presetNames[specIndex]);
    }
    public override void Stop()
    {
        // PlusZoom and MinusZoom both end in the same zoom=stop request; Move ends with move=stop.
        switch (_currentMove)
        {
            case PtzAction.Move:
                StopMove();
                break;
            case PtzAction.PlusZoom:
                StopZoom();
                break;
            case PtzAction.MinusZoom:
                StopZoom();
                break;
        }
    }

    private void StopMove()
    {
        HttpHelper.GetData(
            GetTransport(),
            RootUrl + "cgi-bin/ptz.cgi?mode=ptz&move=stop");
    }
    private void StopZoom()
    {
        HttpHelper.GetData(
            GetTransport(),
            RootUrl + "cgi-bin/ptz.cgi?zoom=stop");
    }

    public override void StepMove(int horSpeed, int verSpeed)
    {
        // Recorded before the request so the Stop call below sends move=stop.
        _currentMove = PtzAction.Move;
        string command=CreateMoveCommand(horSpeed,verSpeed);
        HttpHelper.GetData(GetTransport(), command);
        // Blocks the calling thread for one second, so one step is one second of motion at the
        // mapped speed.
        Thread.Sleep(1000);
        Stop();
        
    }
    public override void ContiniousMove(int horSpeed, int verSpeed)
    {
        _currentMove = PtzAction.Move;
        string command = CreateMoveCommand(horSpeed, verSpeed);
        HttpHelper.GetData(GetTransport(), command);
        
    }
    public override void StepZoomIn(int speed)
    {
        _currentMove = PtzAction.PlusZoom;
        // On the lens-only device a step is a single relative ZoomReal post with no timed stop.
        // Otherwise it is a one-second continuous zoom followed by Stop.
        if (_isJediMideDor)
        {
            string s = string.Format(zoomReal, (GetZoomValue(speed)));
            var data = new StringHttpStreamData(s);
            HttpRequestExecutor.ExecutePostRequest(Logger, ConParams, "/cgi-bin/stw.cgi", data);
            return;
        }
        string c = this.CreateZoomCommand(speed, ZoomAction.ZoomIn);
        HttpHelper.GetData(GetTransport(), c);
        Thread.Sleep(1000);
        Stop();
    }

    /// <summary>
    /// Maps a speed to a relative lens step in three bands: above 70 gives 100, 31 to 70 gives 10,
    /// and anything else gives 1, including zero and negatives. For example, 50 gives 10. Callers
    /// negate the result for zoom out and focus near.
    /// </summary>
    static int GetZoomValue(int speed)
    {
        if ((speed>70))
        {
            return 100;
        }
        if (speed>30)
        {
            return 10;
        }
        return 1;
    }
    public override void StepZoomOut(int speed)
    {
        _currentMove = PtzAction.MinusZoom;
        if (_isJediMideDor)
        {
            string s = string.Format(zoomReal, -(GetZoomValue(speed)));
            var data = new StringHttpStreamData(s);
            HttpRequestExecutor.ExecutePostRequest(Logger, ConParams, "/cgi-bin/stw.cgi", data);
            return;
        }
        string c = this.CreateZoomCommand(speed, ZoomAction.ZoomOut);
        HttpHelper.GetData(GetTransport(), c);
        Thread.Sleep(1000);
        Stop();
    }
    public override void FocusFar(int speed)
    {
        // Focus is sent only through the XML path, whatever _isJediMideDor is.
        string s = string.Format(focusReal, (GetZoomValue(speed)));
        var data = new StringHttpStreamData(s);
        HttpRequestExecutor.ExecutePostRequest(Logger, ConParams, "/cgi-bin/stw.cgi", data);
    }

    public override void FocusNear(int speed)
    {
        string s = string.Format(focusReal, -(GetZoomValue(speed)));
        var data = new StringHttpStreamData(s);
        HttpRequestExecutor.ExecutePostRequest(Logger, ConParams, "/cgi-bin/stw.cgi", data);

    }
    /// <summary>
    /// Unlike StepZoomIn, this always uses ptz.cgi and leaves zoom running until Stop is called.
    /// </summary>
    public override void ContiniousZoomIn(int speed)
    {
        _currentMove = PtzAction.PlusZoom;
        string s = this.CreateZoomCommand(speed, ZoomAction.ZoomIn);
        HttpHelper.GetData(this.GetTransport(), s);
    }

    public override void ContiniousZoomOut(int speed)
    {
        _currentMove = PtzAction.MinusZoom;
        string s = this.CreateZoomCommand(speed, ZoomAction.ZoomOut);
        HttpHelper.GetData(this.GetTransport(), s);
    }
    /// <summary>
    /// ZoomTele and ZoomWide start zooming without setting _currentMove, so Stop sends zoom=stop
    /// only if a zoom method set it before.
    /// </summary>
    public override void ZoomTele()
    {
        string c = this.RootUrl + "cgi-bin/ptz.cgi?zoom=in";
        HttpHelper.GetData(GetTransport(), c);
    }

    public override void ZoomWide()
    {
        string c = RootUrl + "cgi-bin/ptz.cgi?zoom=out";
        HttpHelper.GetData(GetTransport(), c);
    }

    public override void GoHome()
    {
        string c = this.RootUrl + "cgi-bin/ptzhome.cgi?action=start";
        HttpHelper.GetData(this.GetTransport(), c);
    }

    public override void SetAutoFocus()
    {
        // Mode 2 with AF 1 turns on autofocus, and FocusArea Enable 0 turns off the focus area.
        const string msg =
            "<StartMotorizedLensSetup><Mode>2</Mode><AF>1</AF><FocusArea><Enable>0</Enable></FocusArea></StartMotorizedLensSetup>";
        var data = new StringHttpStreamData(msg);
        HttpRequestExecutor.ExecutePostRequest(Logger, ConParams, "/cgi-bin/stw.cgi", data);
    }

    /// <summary>
    /// Returns the stop command when both speeds are zero.
    /// </summary>
    private string CreateMoveCommand(int horSpeed, int verSpeed)
    {

        // Each nonzero speed is mapped by (194 + 4*|speed|)/99 with integer division. Speed 1
        // gives 2, 50 gives 3 (394/99) and 100 gives 6 (594/99).
        int h = 0;
        int v = 0;
        if (horSpeed!=0)
        {
           h = (194 + 4 * Math.Abs(horSpeed)) / 99;
        }
        if (verSpeed != 0)
        {
          v = (194 + 4 * Math.Abs(verSpeed)) / 99;
        }
        
        string result = RootUrl + "cgi-bin/ptz.cgi?mode=ptz&move=stop";
        // Diagonal moves use the larger of the two mapped speeds. For example, horSpeed 100 and
        // verSpeed -1 give rightdown at speed 6.
        if (horSpeed > 0 && verSpeed > 0)
        {
            result = String.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", RootUrl, "rightup", Math.Max(h,v));
        }
        else if (horSpeed > 0 && verSpeed < 0)
        {
            result = String.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", RootUrl, "rightdown", Math.Max(h,v));
        }
        else if (horSpeed < 0 && verSpeed > 0)
        {
            result = String.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", RootUrl, "leftup", Math.Max(h,v));
        }
        else if (horSpeed < 0 && verSpeed < 0)
        {
            result = String.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", RootUrl, "leftdown", Math.Max(h,v));
        }
        else if (horSpeed > 0 && verSpeed == 0)
        {
            result = String.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", RootUrl, "right",h);
        }
        else if (horSpeed < 0 && verSpeed == 0)
        {
            result = String.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", RootUrl, "left",h);
        }
        else if (horSpeed == 0 && verSpeed > 0)
        {
            result = String.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", RootUrl, "up",v);
        }
        else if (horSpeed == 0 && verSpeed < 0)
        {
            result = String.Format("{0}cgi-bin/ptz.cgi?mode=ptz&move={1}&speed={2}", RootUrl, "down",v);
        }

        return result;

    }

    private string CreateZoomCommand(int val, ZoomAction action)
    {
        // Maps the zoom speed by (94 + 5*|val|)/99 with integer division: 0 gives 0, 1 gives 1
        // (99/99), 50 gives 3 and 100 gives 6.
        int v = (94 + 5 * Math.Abs(val)) / 99;
        string result = String.Format("{0}cgi-bin/ptz.cgi?zoom={1}&speed={2}", 
            RootUrl,
            action==ZoomAction.ZoomIn?"in":"out",
            v);

        return result;
    }
}
