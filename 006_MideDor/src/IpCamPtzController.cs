/*
 * Turns pan, tilt, zoom, focus and preset calls from PtzControllerBase into camset page requests.
 * Each request appends a command to "/cgi-bin/camset?ipcam.ptz." and ignores the reply.
 * _currentAction records the last continuous action. Repeated zoom and focus calls in the same
 * direction are then skipped, and Stop knows which zero-speed command to send. Reinitialization
 * resets that state and reports support for all directions, zoom and focus. The constructor passes
 * a minimum interval of 20 between commands to the base class.
 */
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;

internal class IpCamPtzController : PtzControllerBase
{
    /// <summary>
    /// "%2C" is a URL-encoded comma between the pan and tilt values.
    /// </summary>
    private const string MoveMessageFormatString = "pt.manual.move.continuous={0}%2C{1}";
    private const string ZoomMessageFormatString = "zoom.move.continuous.action={0}";
    private const string StopMoveMessageFormatString = "pt.manual.stop";
    private const string GotoPresetFormatString = "pt.action.preset.goto={0}";
    private const string FocusAdjustMessageFormatString = "focus.manual.move.one_push=1";
    private const string ZoomAndFocusContinuousActionMessageFormatString = "focus.manual.move.continuous.action={0}";

    private readonly CameraPageClient _internalCommandsHelper;
    /// <summary>
    /// Last continuous action sent; PtzAction.No when nothing is running. Compared by the zoom and
    /// focus methods and read by Stop.
    /// </summary>
    private PtzAction _currentAction;

    #region Конструкторы

    public IpCamPtzController(ConnectionParameters conParams) : base(conParams)
    {
        _internalCommandsHelper = new CameraPageClient(conParams);
        SetMinCommandInterval(20);
    }

    #endregion

    #region Методы, переопределенные от вышестоящих классов

    public override void Reinitialization()
    {
        _currentAction = PtzAction.No;

        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.All;
        Capabilities.ContiniousZoomSupports = Capabilities.ZoomSupports = Capabilities.AutoFocusSupports = Capabilities.ContiniousFocusSupports = Capabilities.ManualFocusSupports = true;
    }

    public override void Stop()
    {
        string messageString;
        switch (_currentAction) // Порядок case соответствует коду перечисления.
        {
            // A running move is stopped by sending pan 0 and tilt 0.
            case PtzAction.Move:
                messageString = string.Format(MoveMessageFormatString, 0, 0); 
                break;

            case PtzAction.ZoomIn:
            case PtzAction.ZoomOut:
                // Zoom in or out stops with action 0.
                messageString = string.Format(ZoomMessageFormatString, 0); 
                break;

            case PtzAction.FocusFar:
            case PtzAction.FocusNear:
                messageString = string.Format(ZoomAndFocusContinuousActionMessageFormatString, 0); 
                break;
            
            default:
                // When no action is recorded, or the action is not handled above, the generic
                // pt.manual.stop is sent.
                messageString = StopMoveMessageFormatString; 
                break;
        }
        // Cleared before sending, so that the next continuous call in the same direction is not
        // skipped as a repeat.
        _currentAction = PtzAction.No;
        _SendRealMessage(messageString);
    }

    public override void SetAutoFocus()
    {
        // One-push focus does not change _currentAction.
        _SendRealMessage( FocusAdjustMessageFormatString );
    }

    public override void SetPresetPosition(int presetNumber)
    {
        // Presets are zero-based here and one-based on the camera: presetNumber 0 sends goto=1.
        string actionString = string.Format(GotoPresetFormatString, presetNumber + 1);
        _SendRealMessage(actionString);
    }

    public override string[] GetPresetsNames()
    {
        // Returns the base class's PresetNames without asking the camera.
        return PresetNames;
    }

    #region Методы фокусировки и перемещения устройства по вертикали и горизонтали

    /// <summary>
    /// The percent argument is ignored. Focus far sends +1, focus near sends -1, and a repeated
    /// call in the same direction sends nothing.
    /// </summary>
    protected override void FocusFarContinuous(int tiltPercent)
    {
        if (_currentAction == PtzAction.FocusFar)
        {
            return;
        }
        string actionString = string.Format(ZoomAndFocusContinuousActionMessageFormatString, 1);
        _currentAction = PtzAction.FocusFar;
        _SendRealMessage(actionString);
    }

    protected override void FocusNearContinuous(int tiltPercent)
    {
        if (_currentAction == PtzAction.FocusNear)
        {
            return;
        }
        string actionString = string.Format(ZoomAndFocusContinuousActionMessageFormatString, -1);
        _currentAction = PtzAction.FocusNear;
        _SendRealMessage(actionString);
    }

    /// <summary>
    /// Unlike zoom and focus, moves have no repeat guard, so every call sends new speeds.
    /// </summary>
    protected override void MoveContinuous(int pan, int tilt)
    {
        // 40/100 = 0.4, so the third ScaleSpeed argument is (int)(100 * 0.4) = 40.
        const double percentToRawScale = (double)40 / 100;
        const int scale = 3;

        int actualPan = ScaleSpeed(pan, scale, (int)(100 * percentToRawScale), true);
        int actualTilt = ScaleSpeed(tilt, scale, (int)(100 * percentToRawScale), true);

        string actionString = string.Format(MoveMessageFormatString, actualPan, actualTilt);
        _currentAction = PtzAction.Move;
        _SendRealMessage(actionString);
    }

    #endregion //Методы фокусировки и перемещения устройства по вертикали и горизонтали
    
    #region Методы <Zoom In>, <Zoom Out>

    /// <summary>
    /// The percent argument is ignored. Zoom in sends +1, zoom out sends -1, and a repeated call in
    /// the same direction sends nothing.
    /// </summary>
    protected override void ZoomInContinuous(int zoomPercent)
    {
        if (_currentAction == PtzAction.ZoomIn)
        {
            return;
        }
        string actionString = string.Format(ZoomMessageFormatString, 1);
        _currentAction = PtzAction.ZoomIn;
        _SendRealMessage(actionString);
    }

    protected override void ZoomOutContinuous(int zoomPercent)
    {
        if (_currentAction == PtzAction.ZoomOut)
        {
            return;
        }
        string actionString = string.Format(ZoomMessageFormatString, -1);
        _currentAction = PtzAction.ZoomOut;
        _SendRealMessage(actionString);
    }

    #endregion //Методы <Zoom In>, <Zoom Out>


    #endregion

    #region Внутреннее состояние класса

    private void _SendRealMessage(string messageString)
    {
        // The page content is discarded, so a failed command does not raise an error here.
        _internalCommandsHelper.ReadCameraPage("/cgi-bin/camset?ipcam.ptz." + messageString, "ipcamera=test");
    }

    #endregion //Внутреннее состояние класса    
}
