/*
 * Drives pan, tilt, zoom and focus of a Bosch camera. Each action is a Bosch command that becomes
 * an RCP write string and is sent as an HTTP GET through CameraHttpClient2. Initialize must run
 * first: it creates the reused command objects and reads the two limit values that later bound the
 * tilt write. Point and rectangle requests are normalized against the image size. AbsoluteMove
 * then reads current positions back from the camera, projects the offset with ProjectionMath and
 * writes the results.
 */
using System;
using System.Globalization;

using Gardalor.RealTimeFrameProviding;

using Basic.Device.Ptz.Enums;

using MideDor.DevCon.Bosch.RemoteControlProtocol;

/// <summary>
/// Управляет PTZ камер Bosch
/// </summary>
internal class BoschAnalystPtzControlHandler : PtzControllerBase
{
    /// <summary>
    /// Each command has one instance, created in Initialize and reused. Every method sets its state
    /// with a Set or Reset call right before sending it, so the fields are null until Initialize
    /// runs.
    /// </summary>
    private PanTiltCommand _panTiltCommand;
    private FocusCommand _focusCommand;
    private ZoomPositionCommand _zoomPositionCommand;
    private PresetCommand _presetCommand;
    private PanPositionCommand _panPositionCommand;
    private ZoomStopCommand _zoomStopCommand;
    private IrisCommand _irisCommand;
    private ValueCommand _valueCommand;
    private ClampedValueCommand _clampedValueCommand;
    private FocusFarCommand _focusFarCommand;
    private FocusNearCommand _focusNearCommand;
    private ScaledSpeedCommand _scaledSpeedCommand;

    /// <summary>
    /// Read once in Initialize and used as the lower and upper bounds of the clamped tilt write in
    /// AbsoluteMove; a limit stays 0 if its read returned an error.
    /// </summary>
    ushort _focusFarLimit,
         _focusNearLimit;

    public BoschAnalystPtzControlHandler(ConnectionParameters conParams) : base(conParams)
    {
    }

    public override void Initialize()
    {
        base.Resolve(30);

        _panTiltCommand = new PanTiltCommand();
        _focusCommand = new FocusCommand();
        _zoomPositionCommand = new ZoomPositionCommand();
        _presetCommand = new PresetCommand();
        _panPositionCommand = new PanPositionCommand();
        _zoomStopCommand = new ZoomStopCommand();
        _irisCommand = new IrisCommand();
        _valueCommand = new ValueCommand();
        _clampedValueCommand = new ClampedValueCommand();
        _focusFarCommand = new FocusFarCommand();
        _focusNearCommand = new FocusNearCommand();
        _scaledSpeedCommand = new ScaledSpeedCommand();
        _focusFarLimit = GetValue(_focusFarCommand);
        _focusNearLimit = GetValue(_focusNearCommand);
        _ptzSupports.ZoomSupports = true;
        _ptzSupports.ContiniousZoomSupports = true;
        _ptzSupports.ManualFocusSupports = true;
        _ptzSupports.ContiniousFocusSupports = true;
        _ptzSupports.MoveToSupports = true;
        _ptzSupports.AreaZoomSupports = true;
    }

    public override string[] GetPresetsNames()
    {
        return presetNames;
    }

    public override void SetPresetPosition(int presetId)
    {
        // The zoom position command is tried first with the preset number. Only if its response
        // contains <err> does the method fall back to the preset command, whose response is
        // ignored.
        _zoomPositionCommand.SetZoomPosition(presetId);
        if (!SafeExecuteGetRequest(_zoomPositionCommand).Contains("<err>"))
        {
            return;
        }
        _presetCommand.SetPresetIndex(presetId);
        SafeExecuteGetRequest(_presetCommand);
    }

    /// <summary>
    /// Перемещает точку,
    /// нормализованные координаты которой известны,
    /// в центр экрана.
    /// </summary>
    /// <param name="pos">
    /// Координаты центра искомого объекта на мониторе.
    /// </param>
    public override void MoveTo(System.Drawing.Point pos,
        System.Drawing.Size imgSize)
    {
        // Pixel coordinates on each axis go from 0..size into the -0.5..0.5 range passed to
        // NormalizeInRange and are negated before AbsoluteMove, which uses its default zoom factor
        // of 1.
        var xcam = -CoordinateMath.NormalizeInRange(
            pos.X,
            0,
            imgSize.Width,
            -0.5, 0.5);
        var zalrarex = -CoordinateMath.NormalizeInRange(
            pos.Y,
            0,
            imgSize.Height,
            -0.5, 0.5);
        AbsoluteMove(xcam, zalrarex);
    }

    public override void ShowRect(System.Drawing.Rectangle rect,
        System.Drawing.Size imgSize)
    {
        //Получение координат прямоуголника
        var rectX = rect.X + rect.Width / 2d;
        var rectY = rect.Y + rect.Height / 2d;
        //нормализация точек прямоугольника
        var normX = -CoordinateMath.NormalizeInRange(
            rectX,
            0,
            imgSize.Width,
            -0.5, 0.5);
        var normY = -CoordinateMath.NormalizeInRange(
            rectY,
            0,
            imgSize.Height,
            -0.5, 0.5);
        //Получение WidthFactor и Width factor
        var normRectXAbs = (double)imgSize.Width / rect.Width;
        // This is how many times the rectangle fits into the image on each axis, and Min keeps the
        // smaller so the whole rectangle stays in view: a 480x360 rectangle in a 1920x1080 image
        // gives 4 and 3, so 3. A zero width or height yields infinity on that axis, leaving the
        // choice to the other.
        var normRectYAbs = (double)imgSize.Height / rect.Height;
        //Результирующий фактор зума
        var normFactor = Math.Min(normRectXAbs, normRectYAbs);
        //Перемещение камеры к центру предоставленного прямоугольника
        AbsoluteMove(normX, normY, normFactor);
    }

    protected override void StartMoving()
    {
        _panTiltCommand.ResetPanTilt();
        SafeExecuteGetRequest(_panTiltCommand);
    }

    protected override void StopMoving()
    {
        _panTiltCommand.ResetZoom();
        SafeExecuteGetRequest(_panTiltCommand);
    }

    protected override void StopZoom()
    {
        _focusCommand.ResetFocus();
        SafeExecuteGetRequest(_focusCommand);
    }

    protected override void MovePanTilt(int panSpeed, int tiltSpeed)
    {
        _panTiltCommand.SetPanTilt(panSpeed, tiltSpeed);
        SafeExecuteGetRequest(_panTiltCommand);
    }

    protected override void StartPanTiltAction(int speed)
    {
        _panTiltCommand.SetZoom(PtzAction.ZoomIn, speed);
        SafeExecuteGetRequest(_panTiltCommand);
    }

    protected override void StopPanTiltAction(int speed)
    {
        _panTiltCommand.SetZoom(PtzAction.ZoomOut, speed);
        SafeExecuteGetRequest(_panTiltCommand);
    }

    protected override void StartZoomIn(int speed)
    {
        _focusCommand.SetFocus(PtzAction.FocusIn);
        SafeExecuteGetRequest(_focusCommand);
    }

    protected override void StartZoomOut(int speed)
    {
        _focusCommand.SetFocus(PtzAction.FocusOut);
        SafeExecuteGetRequest(_focusCommand);
    }

    private static string GetCommand(BoschCommand command)
    {
        // Every command is sent as a write of CONF_BICOM_COMMAND with an octet payload carrying
        // the command's hex string.
        var cmd = RcpCommandHelper.BuildRcpCommand(
            Bosch_RCP_Commands.CONF_BICOM_COMMAND,
            Bosch_RCP_PayloadType.P_OCTET,
            Bosch_RCP_Direction.WRITE,
            1,
            command.ToHexString());
        return cmd;
    }

    string SafeExecuteGetRequest(BoschCommand command)
    {
        var cmd = GetCommand(command);
        // Returns the raw response text; callers detect failure only by finding <err> in it.
        var response = CameraHttpClient2.ExecuteGetRequest(CameraHttpClient4, ConParams, cmd);
        return response;
    }

    private void AbsoluteMove(double x, double y, double zoomFactor = 1d)
    {
        // These are three separate requests. A failed read yields 0 instead of stopping the move,
        // so ProjectionMath then works from 0.
        var pan = GetValue(_panPositionCommand);
        var tilt = GetValue(_zoomStopCommand);
        var zoom = GetValue(_irisCommand);
        ushort newPan, newTilt;
        ProjectionMath.ConvertToPanTilt(pan, tilt, zoom, x, y,
            out newPan, out newTilt);
        // Writes go in a fixed order: pan, then tilt clamped to the cached limits, then the scaled
        // speed from the zoom read above and the requested factor. Their responses are not
        // checked.
        _valueCommand.SetValue(newPan);
        SafeExecuteGetRequest(_valueCommand);
        _clampedValueCommand.SetValue(newTilt, _focusNearLimit, _focusFarLimit);
        SafeExecuteGetRequest(_clampedValueCommand);
        _scaledSpeedCommand.SetScaledSpeed(zoom, zoomFactor);
        SafeExecuteGetRequest(_scaledSpeedCommand);
    }

    /// <summary>
    /// Значение по адресу команды
    /// </summary>
    ushort GetValue(BoschCommand command)
    {
        var response = SafeExecuteGetRequest(command);
        // An error returns 0 without parsing, so callers cannot tell it from a real 0.
        if (response.Contains("<err>")) return 0;
        var xml = RcpCommandHelper.ParseXmlResponse(response);
        var hexStr = RcpCommandHelper.GetResultString(xml);
        var parts = hexStr.Split(new char[] { ' ' },
            StringSplitOptions.RemoveEmptyEntries);
        // The value is the big-endian pair of hex bytes at token positions 6 and 7: tokens 01 and
        // 2C give 0x012C = 300. A result with fewer than eight tokens throws here.
        var hiOct = byte.Parse(parts[6],
            NumberStyles.HexNumber);
        var lowOct = byte.Parse(parts[7],
            NumberStyles.HexNumber);
        var valueUInt16 =
            (UInt16)((hiOct << 8) | lowOct);
        return valueUInt16;
    }
}
