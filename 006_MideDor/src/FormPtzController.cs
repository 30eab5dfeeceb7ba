/*
 * Controls a camera's pan, tilt, zoom, focus and presets by posting form bodies to two form
 * endpoints. Motion methods fill the Command template with a numeric command code and pan and tilt
 * speeds, and presets fill PresetCommand. Both kinds go out through SendFormCommand, which builds
 * a POST request from the stored connection parameters and drops the response text. Capabilities
 * are declared in Reinitialization, so they take effect only after it has run.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;

class FormPtzController : PtzControllerBase
{
    #region Constants

    private const string PtzSetPath = "/form/PTZSet";

    private const string PresetSetPath = "/form/presetSet";

    /// <summary>
    /// The slots are the command code, pan speed and tilt speed, and focus and zoom speeds are
    /// always sent as 0.
    /// </summary>
    private const string Command = "command={0}&panSpeed={1}&tiltSpeed={2}&focusSpeed=0&zoomSpeed=0";

    private const string PresetCommand = "flag=4&existFlag=1&presetNum={0}";

    /// <summary>
    /// Lower and upper bounds passed to ScaleSpeed for pan and tilt.
    /// </summary>
    private const int MinSpeed = 1;

    private const int MaxSpeed = 8;
    #endregion
    private readonly ConnectionParameters _conParams;
    /// <summary>
    /// Virtual so a subclass can send motion, zoom, focus and stop commands to another path;
    /// presets always go to PresetSetPath.
    /// </summary>
    public virtual string PtzPath  { get { return PtzSetPath;} }
    #region Constructor

    public FormPtzController(ConnectionParameters conParams) : base(conParams)
    {
        _conParams = conParams;
    }

    #endregion

    public override void Reinitialization()
    {
        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.Up |
                                                             PanTiltDirection.Down |
                                                             PanTiltDirection.Left |
                                                             PanTiltDirection.Right |
                                                             PanTiltDirection.UpLeft |
                                                             PanTiltDirection.UpRight |
                                                             PanTiltDirection.DownLeft |
                                                             PanTiltDirection.DownRight;

        Capabilities.ZoomSupports =
            Capabilities.ContiniousZoomSupports =
            Capabilities.ManualFocusSupports =
            Capabilities.ContiniousFocusSupports = true;
    }


    /// <summary>
    /// The direction derived from the signed speeds picks the code: left 1, right 2, up 3, down 4,
    /// up-right 5, up-left 6, down-left 7, down-right 8. Any other direction leaves code 0, the
    /// same code Stop sends.
    /// </summary>
    protected override void MoveContinuous(int panSpeed, int tiltSpeed)
    {
        int temporaryPanSpeed = 0;
        PtzMoveDirection direction = PtzCommandHelper.GetMoveDirection(panSpeed, tiltSpeed);

        if (direction == PtzMoveDirection.Left)
        {
           temporaryPanSpeed = 1;
        }
        else if (direction == PtzMoveDirection.Right)
        {
            temporaryPanSpeed = 2;
        }
        else if (direction == PtzMoveDirection.Up)
        {
            temporaryPanSpeed = 3;
        }
        else if (direction == PtzMoveDirection.Down)
        {
            temporaryPanSpeed = 4;
        }
        else if (direction == (PtzMoveDirection.Up | PtzMoveDirection.Left))
        {
            temporaryPanSpeed = 6;
        }
        else if (direction == (PtzMoveDirection.Up | PtzMoveDirection.Right))
        {
            temporaryPanSpeed = 5;
        }
        else if (direction == (PtzMoveDirection.Down | PtzMoveDirection.Left))
        {
            temporaryPanSpeed = 7;
        }
        else if (direction == (PtzMoveDirection.Down | PtzMoveDirection.Right))
        {
            temporaryPanSpeed = 8;
        }

        // For up-left the body becomes command=6&panSpeed=p&tiltSpeed=t&focusSpeed=0&zoomSpeed=0,
        // where p and t are the scaled speeds.
        int scaledPanSpeed = ScaleSpeed(panSpeed, MinSpeed, MaxSpeed, false);
        int scaledTiltSpeed = ScaleSpeed(tiltSpeed, MinSpeed, MaxSpeed, false);

        var commandContents = string.Format(Command, temporaryPanSpeed, scaledPanSpeed, scaledTiltSpeed);
        SendFormCommand(PtzPath, commandContents);
    }

    /// <summary>
    /// The speed argument is not used: zoom in always sends code 13 with zero pan and tilt speeds,
    /// and the other continuous zoom and focus methods differ only in the code they send.
    /// </summary>
    protected override void ZoomInContinuous(int speed)
    {
        var commandContents = string.Format(Command, 13, 0, 0);
        SendFormCommand(PtzPath, commandContents);
    }

    protected override void ZoomOutContinuous(int speed)
    {
        var commandContents = string.Format(Command, 14, 0, 0);
        SendFormCommand(PtzPath, commandContents);
    }

    protected override void FocusFarContinuous(int speed)
    {
        var commandContents = string.Format(Command, 12, 0, 0);
        SendFormCommand(PtzPath, commandContents);
    }

    protected override void FocusNearContinuous(int speed)
    {
        var commandContents = string.Format(Command, 11, 0, 0);
        SendFormCommand(PtzPath, commandContents);
    }

    public override void Stop()
    {
        var commandContents = string.Format(Command, 0, 0, 0);
        SendFormCommand(PtzPath, commandContents);
    }

    public override string[] GetPresetsNames()
    {
        // The list is rebuilt with 20 entries on every call, then the base list is returned.
        InitPresetNames(20);
        return PresetNames;
    }

    public override void SetPresetPosition(int position)
    {
        // Position 5 produces the body flag=4&existFlag=1&presetNum=5.
        var commandContents = string.Format(PresetCommand, position);
        SendFormCommand(PresetSetPath, commandContents);
    }
    
    /// <summary>
    /// Creates a new POST request each time, and the text that ExecuteText returns is not passed
    /// back to callers.
    /// </summary>
    private void SendFormCommand(string commandUri, string commandContents)
    {
        var webRequestBuilder = new RequestSettings(_conParams, commandUri);
        var postDataBuilder = new WebRequestData(commandContents);
        
        var webRequest = WebRequestFactory.CreatePostRequest(webRequestBuilder);
        CgiExecutor.ExecuteText(webRequest, postDataBuilder, null, null);
    }
}
