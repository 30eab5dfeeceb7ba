/*
 * Drives pan/tilt, zoom, focus, presets and MoveTo on an LTV camera by sending set queries through
 * LtvCameraClient, which prefixes each query with camset? or set? depending on its firmware probe.
 * Reinitialization reads the model name and sets capability flags for one of two model groups. The
 * continuous move, zoom and focus methods record the running action in _currentAction. Stop uses
 * it to pick the matching stop query and clears it on success. Each set request treats a null or
 * empty reply as failure and throws PtzControllerException.
 */
using System;
using Gardalor.IpDevices.PTZ;
using Basic;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;
using PtzAction = Basic.Device.Ptz.Enums.PtzAction;

/// <summary>
/// LTV контроллер управления камерой
/// </summary>
internal class LtvPtzController : PtzControllerBase
{
    // максимальные и минимальные значения
    private const int MaxSpeed = 63;
    private const int MinSpeed = 3;

    // константы для формирования cgi-запроса
    private const string MoveContinueQuery = "pt.action.move.continue={0}%2C{1}";
    /// <summary>
    /// Continuous zoom starts with an empty value and stops with 0: "in" with an empty string gives
    /// "lens.zoom_in=", and "in" with 0 gives "lens.zoom_in=0". FocusQuery is used the same way
    /// with "far" and "near".
    /// </summary>
    private const string ZoomQuery = "lens.zoom_{0}={1}";
    private const string StopQuery = "pt.action.stop=";
    private const string PresetGotoQuery = "pt.preset.goto={0}";
    private const string ClickOnCenterQuery = "pt.clickoncenter=p{0},{1}";
    private const string AutoFocusQuery = "lens.do_focus=1";
    private const string FocusQuery = "lens.focus_{0}={1}";

    /// <summary>
    /// Starts at the enum's default value, is set by the continuous methods and is reset to No only
    /// by a successful Stop.
    /// </summary>
    private PtzAction _currentAction;
    private readonly LtvCameraClient _cameraClient;

    public LtvPtzController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) :
        base(conParams)
    {
        _cameraClient = new LtvCameraClient(conParams);
    }

    public override void Reinitialization()
    {
        // GetModelName throws if the reply is empty or no model name is found, so the capabilities
        // are left unchanged and the exception propagates.
        var response = _cameraClient.GetModelName();
        var isCNT = IsCntModel(response);
        // Models matching IsCntModel get continuous pan/tilt, zoom and MoveTo; the rest get zoom
        // plus auto, continuous and manual focus, with their direction sets cast from 0.
        if (isCNT)
        {
            Capabilities.SupportedContiniousMoveDirections = (PanTiltDirection) 255;
            Capabilities.ContiniousZoomSupports = Capabilities.ZoomSupports = Capabilities
                .MoveToSupports = true;
        }
        else
        {
            Capabilities.SupportedContiniousMoveDirections =
                Capabilities.SupportedStepMoveDirections = (PanTiltDirection) 0;
            Capabilities.ContiniousZoomSupports = Capabilities.ZoomSupports =
                Capabilities.AutoFocusSupports =
                    Capabilities.ContiniousFocusSupports =
                        Capabilities.ManualFocusSupports = true;
        }
    }

    public override void Stop()
    {
        string query = GetStopQuery(_currentAction);
        string result = _cameraClient.SendSetCommand(query);
        // On failure the exception skips the reset below, so a retried Stop sends the same stop
        // query again.
        if (string.IsNullOrEmpty(result))
        {
            throw new PtzControllerException("LTV-T-Series: Ошибка при посылке команды на остановку движения");
        }
        _currentAction = PtzAction.No;
    }

    /// <summary>
    /// The query undoes the tracked action. After ZoomIn it is "lens.zoom_in=0", and after Move it
    /// is "pt.action.move.continue=0%2C0". Any other value, including No, gives the generic
    /// "pt.action.stop=".
    /// </summary>
    private static string GetStopQuery(PtzAction action)
    {
        string query;
        switch (action)
        {
            case PtzAction.FocusFar:
                query = string.Format(FocusQuery, "far", 0);
                break;
            case PtzAction.FocusNear:
                query = string.Format(FocusQuery, "near", 0);
                break;
            case PtzAction.ZoomIn:
                query = string.Format(ZoomQuery, "in", 0);
                break;
            case PtzAction.ZoomOut:
                query = string.Format(ZoomQuery, "out", 0);
                break;
            case PtzAction.Move:
                query = string.Format(MoveContinueQuery, 0, 0);
                break;
            default:
                query = StopQuery;
                break;
        }

        return query;
    }

    public override string[] GetPresetsNames()
    {
        base.InitPresetNames(20);
        return PresetNames;
    }

    protected override void MoveContinuous(int panSpeed, int tiltSpeed)
    {
        // Move is recorded before the request, so even if sending fails, a later Stop sends the
        // zero-speed move query.
        _currentAction = PtzAction.Move;

        // Each speed goes through the base class's ConvertCamSpeed with the bounds 63 and 3 and
        // the values 100 and 1. The two results are joined by an encoded comma; for example, 20
        // and 10 give "pt.action.move.continue=20%2C10".
        int panSpd = base.ConvertCamSpeed(panSpeed, MaxSpeed,
            MinSpeed, 100, 1, true);
        int tiltSpd = base.ConvertCamSpeed(tiltSpeed, MaxSpeed,
            MinSpeed, 100, 1, true);

        var response = _cameraClient.SendSetCommand(string.Format(MoveContinueQuery,
            panSpd, tiltSpd));
        if (string.IsNullOrEmpty(response))
        {
            throw new PtzControllerException("LTV-T-Series: Ошибка при посылке команды ContiniousMove");
        }
    }

    protected override void ZoomInContinuous(int zoomSpeed)
    {
        // A zoom-in that is already running is not sent again. The action is recorded only after a
        // non-empty reply, so a failed start can be retried. Zoom out and both focus methods
        // follow the same pattern.
        if (_currentAction == PtzAction.ZoomIn)
        {
            return;
        }
        var response =
            _cameraClient.SendSetCommand(string.Format(ZoomQuery, "in",
                string.Empty));
        if (string.IsNullOrEmpty(response))
        {
            throw new PtzControllerException("LTV-T-Series: Ошибка при посылке команды ContiniousZoomIn");
        }
        _currentAction = PtzAction.ZoomIn;
    }

    protected override void ZoomOutContinuous(int zoomSpeed)
    {
        if (_currentAction == PtzAction.ZoomOut)
        {
            return;
        }
        var response =
            _cameraClient.SendSetCommand(string.Format(ZoomQuery, "out",
                string.Empty));
        if (string.IsNullOrEmpty(response))
        {
            throw new PtzControllerException("LTV-T-Series: Ошибка при посылке команды ContiniousZoomOut");
        }
        _currentAction = PtzAction.ZoomOut;
    }

    protected override void FocusFarContinuous(int focusSpeed)
    {
        if (_currentAction == PtzAction.FocusFar)
        {
            return;
        }
        var response =
            _cameraClient.SendSetCommand(string.Format(FocusQuery, "far",
                string.Empty));
        if (string.IsNullOrEmpty(response))
        {
            throw new PtzControllerException("LTV-T-Series: Ошибка при посылке команды ContiniousFocusFar");
        }
        _currentAction = PtzAction.FocusFar;
    }

    protected override void FocusNearContinuous(int focusSpeed)
    {
        if (_currentAction == PtzAction.FocusNear)
        {
            return;
        }
        var response =
            _cameraClient.SendSetCommand(string.Format(FocusQuery, "near",
                string.Empty));
        if (string.IsNullOrEmpty(response))
        {
            throw new PtzControllerException("LTV-T-Series: Ошибка при посылке команды ContiniousFocusNear");
        }
        _currentAction = PtzAction.FocusNear;
    }

    public override void SetPresetPosition(int presetNum)
    {
        // The query carries presetNum + 1, so presetNum 0 gives "pt.preset.goto=1".
        var response =
            _cameraClient.SendSetCommand(string.Format(PresetGotoQuery,
                (presetNum + 1)));
        if (string.IsNullOrEmpty(response))
        {
            throw new PtzControllerException("LTV-T-Series: Ошибка при вызове пресета");
        }
    }

    public override void MoveTo(System.Drawing.Point pt, System.Drawing.Size sz)
    {
        // The point goes into the query prefixed with p, so (320, 240) gives
        // "pt.clickoncenter=p320,240".
        var response =
            _cameraClient.SendSetCommand(string.Format(ClickOnCenterQuery, pt.X,
                pt.Y));
        if (string.IsNullOrEmpty(response))
        {
            throw new PtzControllerException("LTV-T-Series: Ошибка при вызове команды MoveTo");
        }
    }

    public override void SetAutoFocus()
    {
        // This is a one-shot request that records no action, so it does not change what a later
        // Stop sends.
        var response = _cameraClient.SendSetCommand(AutoFocusQuery);
        if (string.IsNullOrEmpty(response))
        {
            throw new PtzControllerException("LTV-T-Series: Ошибка при вызове команды SetAutoFocus");
        }
    }

    /// <summary>
    /// Matches the substrings ISDNO18 and ISDNI10 case-insensitively, or LTV CNT through
    /// IntParser.ContainsIgnoreCase. A name containing "isdno18" counts.
    /// LtvCameraClient.CreateOutputCodec checks the same two substrings to choose its 512 codec
    /// argument.
    /// </summary>
    private bool IsCntModel(string modelName)
    {
        if (modelName.IndexOf("ISDNO18", StringComparison.InvariantCultureIgnoreCase) != -1 ||
            modelName.IndexOf("ISDNI10", StringComparison.InvariantCultureIgnoreCase) != -1
            || IntParser.ContainsIgnoreCase(modelName, "LTV CNT"))
        {
            return true;
        }

        return false;
    }
}
