/*
 * Drives a camera's pan, tilt, zoom and focus by sending URLs to its httpapi/SendPTZ endpoint on
 * PTZ channel 1. Each URL starts with the base class's GetCgi prefix and goes to the address from
 * GetDeviceIpAddressWithForce. Presets, home, auto focus and step moves are sent as single
 * requests. Continuous moves, zooms and focus changes start one repeated action through
 * HttpHelper.RegisterRepeatedAction with a MoveCommandHandler; while that thread exists, later
 * calls only replace the handler's command under its SyncLock. Stop and CleanUp end the thread and
 * clear the field, and Stop then sends a stop request.
 */
using System;
using System.Threading;
using Gardalor.IpDevices.NetworkPorts;
using Basic.Device.CameraService;
using Basic.Device.Ptz;
using Basic.Utils.Network;
using Newtonsoft.Json;
using Gardalor.IpDevices.PTZ;

public class HttpPtzController : PtzDeviceBase
{
    /// <summary>
    /// This is non-null only while a continuous action is running. Every continuous method tests it
    /// to decide whether to start a new repeated action or retarget the existing one.
    /// </summary>
    private Thread _ptzThread = null;
    /// <summary>
    /// The repeated-action thread shares this handler, so its Cmd is only replaced inside its
    /// SyncLock.
    /// </summary>
    private MoveCommandHandler _moveCommandHandler;

    public HttpPtzController(string address, string login, string password)
        : base(address, login, password)
    {
        this.SetCommandTimeout(20);
    }

    public override void ConfigureCapabilities()
    {
        this.PtzCapabilities.ZoomSupports = this.PtzCapabilities.AutoFocusSupports = this.PtzCapabilities.ManualFocusSupports = true;
        this.PtzCapabilities.ContiniousZoomSupports = true;
        this.PtzCapabilities.HomePositionSupports = true;
        this.PtzCapabilities.ContiniousFocusSupports = true;

        this.PtzCapabilities.SupportedStepMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.All;

    }

    public override void CleanUp()
    {
        if (_ptzThread != null)
        {
            ThreadHelper.StopThread(_ptzThread);
            _ptzThread = null;
        }
    }

    public override string[] GetPresetsNames()
    {
        return presetNames;
    }

    public override void SetPresetPosition(int prstNum)
    {
        // The request carries the preset name found in presetNames at index prstNum, not the
        // number itself, so prstNum must be a valid index into that array.
        HttpHelper.Send(this.GetDeviceIpAddressWithForce(), string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_PRESETGOTO={1}", base.GetCgi(), presetNames[prstNum]));
    }

    public override void GoHome()
    {
        HttpHelper.Send(this.GetDeviceIpAddressWithForce(), string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=home", base.GetCgi()));
    }


    public override void Stop()
    {
        // The thread is stopped first so the repeated action is no longer sending move commands
        // when the stop request goes out.
        if (_ptzThread != null)
        {
            ThreadHelper.StopThread(_ptzThread);
            _ptzThread = null;
        }
        HttpHelper.Send(this.GetDeviceIpAddressWithForce(), string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=stop", base.GetCgi()));
    }

    public override void StepMove(int panDeg, int tiltDeg)
    {
        // The degree arguments go through the same speed mapping as a continuous move. The first
        // command is sent once, with no thread involved.
        string[] cmd = GetMoveCommand(panDeg, tiltDeg);
        HttpHelper.Send(this.GetDeviceIpAddressWithForce(), cmd[0]);
    }

    public override void ContiniousMove(int panSpeed, int tiltSpeed)
    {
        string[] cmd = GetMoveCommand(panSpeed, tiltSpeed);
        // On the first call with nothing running, this creates the handler and the thread, and the
        // return skips the retarget below.
        if (_ptzThread == null)
        {
            _moveCommandHandler = new MoveCommandHandler(this.GetDeviceIpAddressWithForce(), cmd);
            this._ptzThread = HttpHelper.RegisterRepeatedAction(_moveCommandHandler);
            return;
        }

        // When a thread is already running, the new direction or speed is handed to it by swapping
        // the command, so no second thread is started.
        lock (_moveCommandHandler.SyncLock)
        {
            _moveCommandHandler.Cmd = cmd;
        }
    }

    public override void ContiniousZoomIn(int speed)
    {
        string[] cmd = GetZoomCommand(speed, Basic.Device.Ptz.ZoomAction.ZoomIn);
        // This uses the same start-or-retarget pattern as ContiniousMove, so a zoom begun during a
        // move replaces the move command on the same thread.
        if (_ptzThread == null)
        {
            this._moveCommandHandler = new MoveCommandHandler(this.GetDeviceIpAddressWithForce(), cmd);
            this._ptzThread = HttpHelper.RegisterRepeatedAction(_moveCommandHandler);
            return;
        }

        lock (_moveCommandHandler.SyncLock)
        {
            _moveCommandHandler.Cmd = cmd;
        }
    }

    public override void ContiniousZoomOut(int speed)
    {
        string[] cmd = GetZoomCommand(speed, Basic.Device.Ptz.ZoomAction.ZoomOut);
        if (_ptzThread == null)
        {
            this._moveCommandHandler = new MoveCommandHandler(this.GetDeviceIpAddressWithForce(), cmd);
            this._ptzThread = HttpHelper.RegisterRepeatedAction(_moveCommandHandler);
            return;
        }

        lock (_moveCommandHandler.SyncLock)
        {
            _moveCommandHandler.Cmd = cmd;
        }
    }

    public override void SetAutoFocus()
    {
        HttpHelper.Send(this.GetDeviceIpAddressWithForce(), string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_FOCUSAUTO=1", base.GetCgi()));
    }

    public override void ContiniousFocusFar(int speed)
    {
        string[] cmd = GetFocusCommand(speed, Basic.Device.Ptz.PtzAction.FocusFar);
        // Focus changes share the one handler with moves and zooms, so the continuous call made
        // last decides what the thread repeats.
        if (_ptzThread == null)
        {
            _moveCommandHandler = new MoveCommandHandler(this.GetDeviceIpAddressWithForce(), cmd);
            this._ptzThread = HttpHelper.RegisterRepeatedAction(_moveCommandHandler);
            return;
        }

        lock (_moveCommandHandler.SyncLock)
        {
            _moveCommandHandler.Cmd = cmd;
        }
    }

    public override void ContiniousFocusNear(int speed)
    {
        string[] cmd = GetFocusCommand(speed, Basic.Device.Ptz.PtzAction.FocusNear);
        if (_ptzThread == null)
        {
            _moveCommandHandler = new MoveCommandHandler(this.GetDeviceIpAddressWithForce(), cmd);
            this._ptzThread = HttpHelper.RegisterRepeatedAction(_moveCommandHandler);
            return;
        }

        lock (_moveCommandHandler.SyncLock)
        {
            _moveCommandHandler.Cmd = cmd;
        }
    }

    /// <summary>
    /// Maps signed pan and tilt speeds to one of eight direction commands. The sign picks the
    /// direction, and (10 + |speed|) / 11 in integer division gives the value sent: speed 1 gives
    /// 1, 50 gives 60 / 11 = 5, and 100 gives 10. An axis at zero keeps the value 0. When both
    /// speeds are zero, no branch matches and the array's only element stays null.
    /// </summary>
    private string[] GetMoveCommand(int panSpeed, int tiltSpeed)
    {
        int panTimeout = 0;
        int tiltTimeout = 0;
        if (panSpeed != 0)
        {
            panTimeout = (10 + Math.Abs(panSpeed)) / (7 + 4);
        }
        if (tiltSpeed != 0)
        {
            tiltTimeout = (10 + Math.Abs(tiltSpeed)) / (7 + 4);
        }
        string[] cmd = new string[1];
        if (panSpeed > 0 && tiltSpeed > 0)
        {
            // Diagonal commands carry the pan value first and the tilt value second, and each
            // command here sends PTZ_TIMEOUT=100.
            cmd[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightup,{1},{2}&PTZ_TIMEOUT=100", base.GetCgi(), panTimeout, tiltTimeout);
        }
        else if (panSpeed > 0 && tiltSpeed < 0)
        {
            cmd[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightdown,{1},{2}&PTZ_TIMEOUT=100", base.GetCgi(), panTimeout, tiltTimeout);
        }
        else if (panSpeed < 0 && tiltSpeed > 0)
        {
            cmd[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftup,{1},{2}&PTZ_TIMEOUT=100", base.GetCgi(), panTimeout, tiltTimeout);
        }
        else if (panSpeed < 0 && tiltSpeed < 0)
        {
            cmd[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftdown,{1},{2}&PTZ_TIMEOUT=100", base.GetCgi(), panTimeout, tiltTimeout);
        }
        else if (panSpeed > 0 && tiltSpeed == 0)
        {
            // Single-axis commands carry only the value of the axis that moves.
            cmd[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=right,{1}&PTZ_TIMEOUT=100", base.GetCgi(), panTimeout);
        }
        else if (panSpeed < 0 && tiltSpeed == 0)
        {
            cmd[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=left,{1}&PTZ_TIMEOUT=100", base.GetCgi(), panTimeout);
        }
        else if (panSpeed == 0 && tiltSpeed > 0)
        {
            cmd[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=up,{1}&PTZ_TIMEOUT=100", base.GetCgi(), tiltTimeout);
        }
        else if (panSpeed == 0 && tiltSpeed < 0)
        {
            cmd[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=down,{1}&PTZ_TIMEOUT=100", base.GetCgi(), tiltTimeout);
        }

        return cmd;
    }

    private string[] GetZoomCommand(int speed, Basic.Device.Ptz.ZoomAction action)
    {
        // This is the same mapping as for moves, so speed 0 gives 10 / 11 = 0 and speed 1 gives 1.
        int timeout = (10 + Math.Abs(speed)) / (7 + 4);
        string[] cmd = new string[1];
        // Any action other than ZoomIn is sent as zoomout.
        if (action == Basic.Device.Ptz.ZoomAction.ZoomIn)
        {
            cmd[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomin,{1}&PTZ_TIMEOUT=100", base.GetCgi(), timeout);
        }
        else
        {
            cmd[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomout,{1}&PTZ_TIMEOUT=100", base.GetCgi(), timeout);
        }
        return cmd;
    }

    private string[] GetFocusCommand(int speed, Basic.Device.Ptz.PtzAction action)
    {
        int timeout = (10 + Math.Abs(speed)) / (7 + 4);
        string[] cmd = new string[1];
        // Any action other than FocusNear is sent as focusfar.
        if (action == Basic.Device.Ptz.PtzAction.FocusNear)
        {
            cmd[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusnear,{1}&PTZ_TIMEOUT=100", base.GetCgi(), timeout);
        }
        else
        {
            cmd[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusfar,{1}&PTZ_TIMEOUT=100", base.GetCgi(), timeout);
        }
        return cmd;
    }
}
