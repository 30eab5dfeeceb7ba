/*
 * Drives a PTZ camera over HTTP, with each operation becoming a GET to a cgi-bin/opecmd.cgi URL on
 * BaseUrl, sent through HttpDeviceHelper with the stored Credentials. Continuous pan/tilt and zoom
 * use one-entry command arrays from GetMoveCommand and GetZoomCommand. They record the action in
 * lastAction so that Stop can send the matching stop code later. Step moves and step zooms send
 * the same start command, wait, then send the stop command themselves. MoveTo works differently:
 * it turns a click position in a window into pan and tilt directions plus percentages.
 */
using System;
using System.Drawing;

public class CgiPtzController8 : PtzControllerBase
{
    /// <summary>
    /// Set only by the continuous move and zoom methods and read only by Stop. It is never cleared,
    /// so a second Stop repeats the previous stop command.
    /// </summary>
    Basic.Device.Ptz.Enums.PtzAction lastAction;

    public CgiPtzController8(string id, string name, string address)
        : base(id, name, address)
    {

        Capabilities.ZoomSupports = Capabilities.MoveToSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        // These eight directions match the eight directional cmd codes that GetMoveCommand can
        // build.
        Capabilities.SupportedStepMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.Down | Gardalor.IpDevices.PTZ.PanTiltDirection.Left
            | Gardalor.IpDevices.PTZ.PanTiltDirection.DownLeft | Gardalor.IpDevices.PTZ.PanTiltDirection.UpLeft
            | Gardalor.IpDevices.PTZ.PanTiltDirection.Right | Gardalor.IpDevices.PTZ.PanTiltDirection.DownRight | Gardalor.IpDevices.PTZ.PanTiltDirection.UpRight
            | Gardalor.IpDevices.PTZ.PanTiltDirection.Up;
       
        InitPresetNames(20);
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    public override void SetPresetPosition(int presetNumber)
    {
        // The preset's name from PresetNames, not its number, goes into the execution parameter.
        HttpDeviceHelper.SendRequest(
             Credentials
            , String.Format("{0}cgi-bin/opecmd.cgi?ope=11&execution={1}", BaseUrl, PresetNames[presetNumber]));
    }

    public override void Stop()
    {
        // Only Move, ZoomIn and ZoomOut lead to a request; any other lastAction value makes Stop
        // send nothing.
        switch (lastAction)
        {
            case (Basic.Device.Ptz.Enums.PtzAction.Move):
                StopMove();
                break;
            case (Basic.Device.Ptz.Enums.PtzAction.ZoomIn):
                StopZoom();
                break;
            case (Basic.Device.Ptz.Enums.PtzAction.ZoomOut):
                StopZoom();
                break;
        }
        
    }

    private void StopZoom()
    {
        // A zero rate selects the stop-zoom code in GetZoomCommand.
        string[] commands = GetZoomCommand(0);

        HttpDeviceHelper.SendRequest(
             Credentials
            , commands[0]);
    }

    private void StopMove()
    {
        // Both rates at zero fall through every directional branch to the stop-move code.
        string[] commands = GetMoveCommand(0, 0);

        HttpDeviceHelper.SendRequest(
             Credentials
            , commands[0]);
    }

    public override void StepMove(int horizontalRate, int verticalRate)
    {
        // Only the signs of the rates pick the direction; a step does not set lastAction, so a
        // later Stop still acts on the last continuous action.
        string[] commands = GetMoveCommand(horizontalRate, verticalRate);

        HttpDeviceHelper.SendRequest(Credentials, commands[0]);
        // The step's length comes from this pause before StopMove, not from the rates. The calling
        // thread is blocked meanwhile.
        ThreadHelper.Wait(1000);

        StopMove();
    }

    protected override void MoveContinuous(int horizontalRate, int verticalRate)
    {
        // Recorded before the request is sent, so Stop knows which stop code to use even if this
        // request fails.
        lastAction = Basic.Device.Ptz.Enums.PtzAction.Move;

        string[] commands = GetMoveCommand(horizontalRate, verticalRate);
        HttpDeviceHelper.SendRequest(Credentials, commands[0]);
    }

    public override void StepZoomIn(int zoomRate)
    {
        string[] commands = GetZoomCommand(zoomRate);

        HttpDeviceHelper.SendRequest(Credentials, commands[0]);

        ThreadHelper.Wait(1000);

        StopZoom();
    }

    public override void StepZoomOut(int zoomRate)
    {
        // Negating the rate makes GetZoomCommand choose the zoom-out code; a zoomRate of 0 would
        // instead send the stop-zoom code.
        string[] commands = GetZoomCommand(-zoomRate);

        HttpDeviceHelper.SendRequest(Credentials, commands[0]);

        ThreadHelper.Wait(1000);

        StopZoom();
    }

    protected override void ZoomInContinuous(int zoomRate)
    {
        // The zoom direction is stored here, but Stop handles ZoomIn and ZoomOut the same way.
        lastAction = Basic.Device.Ptz.Enums.PtzAction.ZoomIn;

        string[] commands = GetZoomCommand(zoomRate);

        HttpDeviceHelper.SendRequest(Credentials, commands[0]);
    }

    protected override void ZoomOutContinuous(int zoomRate)
    {
        lastAction = Basic.Device.Ptz.Enums.PtzAction.ZoomOut;

        string[] commands = GetZoomCommand(-zoomRate);

        HttpDeviceHelper.SendRequest(Credentials, commands[0]);
    }

    public override void MoveTo(Point winPoint, Size winSize)
    {
        int pan_dir, pan_perc, tilt_dir, tilt_perc;
        #region Правый верхний
        // Checks are strict, so a point exactly on the vertical or horizontal centre line matches
        // no quadrant and falls to the final else.
        if (winPoint.X > winSize.Width / 2 && winPoint.Y < winSize.Height / 2)
        {
            pan_dir = 1;
            tilt_dir = 1;
            // For example, with a 640x480 window and a click at (480,120), pan_perc =
            // (160*100)/(640-320) = 50 and tilt_perc = (120*100)/240 = 50. Integer division
            // truncates the result.
            pan_perc = ((winPoint.X - winSize.Width / 2) * 100) / (winSize.Width - (winSize.Width / 2));
            tilt_perc = ((winSize.Height / 2 - winPoint.Y) * 100) / (winSize.Height / 2);
        }
        #endregion

        #region Левый верхний
        else if (winPoint.X < winSize.Width / 2 && winPoint.Y < winSize.Height / 2)
        {
            pan_dir = 2;
            tilt_dir = 1;
            // Left-half percentages divide by Width/2, while right-half ones divide by Width -
            // Width/2. For an odd width such as 641, these divisors are 320 and 321.
            pan_perc = ((winSize.Width / 2 - winPoint.X) * 100) / (winSize.Width / 2);
            tilt_perc = ((winSize.Height / 2 - winPoint.Y) * 100) / (winSize.Height / 2);
        }
        #endregion

        #region Левый нижний
        else if (winPoint.X < winSize.Width / 2 && winPoint.Y > winSize.Height / 2)
        {
            pan_dir = 2;
            tilt_dir = 2;
            pan_perc = ((winSize.Width / 2 - winPoint.X) * 100) / (winSize.Width / 2);
            // Tilt direction 2 is used for the lower half; the percentage grows from 0 at the
            // centre towards 100 at the bottom edge.
            tilt_perc = ((winPoint.Y - winSize.Height / 2) * 100) / (winSize.Height - winSize.Height / 2);
        }
        #endregion 

        #region Правый нижний
        else if (winPoint.X > winSize.Width / 2 && winPoint.Y > winSize.Height / 2)
        {
            pan_dir = 1;
            tilt_dir = 2;
            pan_perc = ((winPoint.X - winSize.Width / 2) * 100) / (winSize.Width - (winSize.Width / 2));
            tilt_perc = ((winPoint.Y - winSize.Height / 2) * 100) / (winSize.Height - winSize.Height / 2);
        }
        #endregion
        #region

        else
        {
            // With both directions and percentages zero, the request is still sent to the camera.
            pan_dir = 0;
            tilt_dir = 0;
            pan_perc = 0;
            tilt_perc = 0;
        }
        #endregion

        /* Запрос на перемещение камеры:
       * http://адрес_камеры/cgi-bin/opecmd.cgi?ope=20&pan_dir=направление_по_горизонтали&
       * pan_percent=скорость_перемещения_по_горизонтали&tilt_dir=
       * направление_по_вертикали&tilt_percent=скорость_перемещения_по_вертикали
       */

        HttpDeviceHelper.SendRequest(Credentials, String.Format("{0}cgi-bin/opecmd.cgi?ope=20&pan_dir={1}&pan_percent={2}&tilt_dir={3}&tilt_percent={4}",
            BaseUrl, pan_dir, pan_perc, tilt_dir, tilt_perc));
    }

    public override void SetAutoFocus()
    {
        // Sends a single request with fixed parameters and does not touch lastAction.
        HttpDeviceHelper.SendRequest(Credentials, String.Format("{0}cgi-bin/opecmd.cgi?ope=49&action=3",
            BaseUrl));
    }

    #region Методы работы с командами камеры

    /// <summary>
    /// Заполняем массив команд для зума
    /// </summary>
    /// <param name="zoomRate">0...10</param>
    private string[] GetZoomCommand(int zoomRate)
    {
        string cmd = "cgi-bin/opecmd.cgi?ope=51&cmd=";
        // The array always holds exactly one command, and callers use only commands[0].
        int zoomCount = 1;
        string[] zoomCommands = new string[zoomCount];

        #region Сам массив команд
        #region Zoom
        // Only the sign of zoomRate matters, so any positive rate gives the same +Zoom command.
        if (zoomRate > 0)
        {
            zoomCommands[0] = String.Format("{0}{1}9", BaseUrl, cmd); // +Zoom
        }
        else if (zoomRate < 0)
        {
            zoomCommands[0] = String.Format("{0}{1}10", BaseUrl, cmd); // -Zoom
        }
        else if (zoomRate == 0)
        {
            zoomCommands[0] = String.Format("{0}{1}11", BaseUrl, cmd); //Stop zoom command
        }
        #endregion
        #endregion
        // Each built zoom URL is logged before it is returned, including stop commands.
        Logger.Log("Отправляется команда для зума: " + zoomCommands[0]);
        return zoomCommands;
    }

    /// <summary>
    /// Заполняем массив команд для мува
    /// </summary>
    /// <param name="horizontalRate"> -10...10</param>
    /// <param name="verticalRate"> -10...10</param>
    private string[] GetMoveCommand(int horizontalRate, int verticalRate)
    {
        string cmd = "cgi-bin/opecmd.cgi?ope=51&cmd=";
        const int cmdCount = 1;

        string[] commands = new string[cmdCount];
        #region Сам массив команд
        #region Pan Tilt Move

        // Diagonal cases are tested before single-axis cases. For example, (5, -3) matches "right
        // up" (code 8), while (5, 0) skips the diagonals and matches "right" (code 5).
        if (horizontalRate > 0 && verticalRate > 0)
        {
            commands[0] = String.Format("{0}{1}3", BaseUrl, cmd); //right down
        }
        else if (horizontalRate > 0 && verticalRate < 0)
        {
            commands[0] = String.Format("{0}{1}8", BaseUrl, cmd); //right up
        }
        else if (horizontalRate < 0 && verticalRate > 0)
        {
            commands[0] = String.Format("{0}{1}1", BaseUrl, cmd); //left down
        }
        else if (horizontalRate < 0 && verticalRate < 0)
        {
            commands[0] = String.Format("{0}{1}6", BaseUrl, cmd); //left up
        }
        else if (horizontalRate > 0 && verticalRate == 0)
        {
            commands[0] = String.Format("{0}{1}5", BaseUrl, cmd); //right
        }
        else if (horizontalRate < 0 && verticalRate == 0)
        {
            commands[0] = String.Format("{0}{1}4", BaseUrl, cmd); //left
        }
        else if (horizontalRate == 0 && verticalRate > 0)
        {
            commands[0] = String.Format("{0}{1}2", BaseUrl, cmd); //down
        }
        else if (horizontalRate == 0 && verticalRate < 0)
        {
            commands[0] = String.Format("{0}{1}7", BaseUrl, cmd); //up
        }
        else if (horizontalRate == 0 && verticalRate == 0)
        {
            // The nine branches cover every combination of signs, so commands[0] is always
            // assigned.
            commands[0] = String.Format("{0}{1}12", BaseUrl, cmd); //stop move
        }
        #endregion
        #endregion

        Logger.Log("Отправляется команда для мува: " + commands[0]);
        return commands;
    }
    #endregion
}
