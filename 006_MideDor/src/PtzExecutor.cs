/*
 * Turns pan, tilt, zoom, focus and preset requests into Bosch command objects, wraps each one as a
 * write of the bicom command in the remote control protocol, and sends it with a GET request.
 * Reinitialization creates one reusable object per command kind. Each move method fills in its
 * object and passes it to DoMove, which remembers it as the current command. Stop resends that
 * remembered command after switching it to its stop data, which halts whatever moved last. The
 * move methods need Reinitialization to have run, because the command objects are created there.
 */
using Basic.Device.Ptz;
using MideDor.DevCon.Bosch.RemoteControlProtocol;
using Gardalor.RealTimeFrameProviding;

class PtzExecutor : PtzDeviceBase
{
    /// <summary>
    /// Holds the last command sent; it is null until the first move, and while it is null Stop does
    /// nothing.
    /// </summary>
    private BoschCommand _currentCommand;
    private PtzPanTiltCommand _panTiltZoomCommand;
    private PtzZoomCommand _zoomCommand;
    private PtzFocusCommand _focusCommand;
    private PtzPresetCommand _ptzPositionCommand;


    public PtzExecutor(ConnectionParameters conParams) : base (conParams)
    {
    }


    public override void Reinitialization()
    {
        base.Reinitialization();

        // The new objects replace any earlier ones, so stale direction, speed or preset values and
        // cached speed curves do not carry over.
        _panTiltZoomCommand = new PtzPanTiltCommand();
        _zoomCommand = new PtzZoomCommand();
        _focusCommand = new PtzFocusCommand();
        _ptzPositionCommand = new PtzPresetCommand();

        _specific.ZoomSupports = true;
        _specific.ContiniousZoomSupports = true;
        _specific.ManualFocusSupports = true;
        _specific.ContiniousFocusSupports = true;
    }


    public override string[] GetPresetsNames()
    {
        // The camera is treated as having a fixed 20 presets.
        CreatePresetsNames(20);

        return presetNames;
    }

    public override void SetPresetPosition(int presetNumber)
    {
        _ptzPositionCommand.SetPresetNumber(presetNumber);

        DoMove(_ptzPositionCommand);
    }

    public override void Stop()
    {
        // Preset commands do not implement IStopCommand, so Stop sends nothing after a preset
        // recall or before any move.
        var stoppableCmd = _currentCommand as IStopCommand;
        if (stoppableCmd != null)
        {
            stoppableCmd.SetStopData();
            DoMove(_currentCommand);
        }
    }


    public override void ContiniousMove(int panSpeed, int tiltSpeed)
    {
        _panTiltZoomCommand.SetMoveDirection(panSpeed, tiltSpeed);
        DoMove(_panTiltZoomCommand);
    }

    public override void ContiniousZoomIn(int speed)
    {
        _zoomCommand.SetZoomAction(PtzAction.ZoomIn, speed);
        DoMove(_zoomCommand);
    }
    public override void ContiniousZoomOut(int speed)
    {
        _zoomCommand.SetZoomAction(PtzAction.ZoomOut, speed);
        DoMove(_zoomCommand);
    }
    public override void ContiniousFocusFar(int speed)
    {
        // The speed argument is unused because focus commands carry only a direction.
        _focusCommand.SetFocusCommand(PtzAction.FocusFar);
        DoMove(_focusCommand);
    }
    public override void ContiniousFocusNear(int speed)
    {
        _focusCommand.SetFocusCommand(PtzAction.FocusNear);
        DoMove(_focusCommand);
    }


    private void DoMove(BoschCommand cmd)
    {
        // The command is stored before sending, so Stop can find it even if the send throws.
        _currentCommand = cmd;

        string xmlStr = XmlBicomPayload(cmd);

        _cmdExecutor.ExecuteGetRequest(_cgiProp, ConParams, xmlStr);
    }

    private string XmlBicomPayload(BoschCommand cmd)
    {
        // Every command is sent as number 1 of the bicom command, with the command object as the
        // octet payload.
        string commandNumber = RcpMessageHelper.GetXmlCommandString(Bosch_RCP_Commands.CONF_BICOM_COMMAND, Bosch_RCP_PayloadType.P_OCTET, Bosch_RCP_Direction.WRITE, 1, cmd);
        return commandNumber;
    }
}
