/*
 * Drives a PTZ camera by appending key=value commands to its ptz.cgi path and passing them to an
 * AxisCameraCommands instance, either through ReadValue, whose string reply is parsed, or through
 * Remove. Reinitialization must run before any other member, because it creates the command
 * object, the channel-specific URL, the light controller and the optics setup that the rest depend
 * on. It also fills the base class capabilities from the camera's info=1 reply. Zoom and focus
 * steps go to OpticsSetup when it reports support, and otherwise to rzoom and rfocus commands.
 * Preset names loaded by GetPresetsNames are kept in PresetNames, which SetPresetPosition indexes
 * into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Drawing;	
using Macroscop;
using MideDor;

using ConnectionParameters = Gardalor.RealTimeFrameProviding.ConnectionParameters;

class AxisPtzCamera : PtzControllerBase
{
    /// <summary>
    /// Created in Reinitialization and used for every camera request, so it is null until that
    /// method has run.
    /// </summary>
    private AxisCameraCommands _commands;
    /// <summary>
    /// Command path with the camera channel; for example, channel id 1 gives
    /// /axis-cgi/com/ptz.cgi?camera=1, and every command appends &amp;key=value to it.
    /// </summary>
    private string                   _ptzUrl;
    private AxisStreamingSource  _streamingSource;
    /// <summary>
    /// Set in Reinitialization: true when the info reply is empty or contains query. When it is
    /// false, LoadPresetNames returns an empty list.
    /// </summary>
    private bool                      _presetsSupported;
    private LightController _lightController;
    private OpticsSetup _optics;
    // The old base's capabilities are the built base's Capabilities.
    private Gardalor.IpDevices.PTZ.PtzCapabilities PtzCapabilities2 { get { return Capabilities; } }

    /// <summary>
    /// Converts between the zoom scale callers use and the camera's zoom value. ToTarget runs when
    /// sending absolute zoom and iris steps, and ToSource runs when reading the position reply.
    /// </summary>
    static readonly RangeMapper2 ZoomMapper = new RangeMapper2(100.0, 1.0, 9999.0, 1.0);
    /// <summary>
    /// Matches word=integer pairs with optional spaces around = and an optional minus, so pan=12
    /// and tilt = -5 yield 12 and -5. A value such as 1.5 matches only its integer part 1.
    /// </summary>
    private static readonly Regex ParameterRegex = new Regex(@"(?<parameter>\w+)\s*=\s*(?<value>-?\d+)");
    
    public AxisPtzCamera(
        ConnectionParameters conParams
    )
        : base(conParams)
    {
    }
    
    /// <summary>
    /// Rebuilds all per-connection state and capabilities on each call, replacing the command
    /// object, URL, light controller and optics setup.
    /// </summary>
    public override void Reinitialization()
    {
        _streamingSource = new AxisStreamingSource (ConParams, null);
        _commands = new AxisCameraCommands(ConParams);

        string directChannel = _streamingSource.GetChannelId();
        _ptzUrl = string.Format("/axis-cgi/com/ptz.cgi?camera={0}", directChannel);

        // These six flags are set unconditionally, before the info query and whatever it returns.
        PtzCapabilities2.SetAbsolutePositionSupports = true;
        PtzCapabilities2.SetRelativePositionSupports = true;
        PtzCapabilities2.ManualIrisSupports = true;
        PtzCapabilities2.AutoIrisSupports = true;
        PtzCapabilities2.NightModeSupports = true;
        PtzCapabilities2.GetAbsolutePositionSupports = true;

        _lightController = LightController.Create(directChannel, _commands);
        _optics = OpticsSetup.Create(directChannel, _commands);

        PtzCapabilities2.InfraredLightSupports = _lightController.IsEnabled;

        // The info query is tried at most twice; the second attempt runs only when the first
        // returns null or empty.
        var response = _commands.ReadValue(string.Format("{0}&info=1", _ptzUrl));
        if (string.IsNullOrEmpty(response))
        {
            response = _commands.ReadValue(string.Format("{0}&info=1", _ptzUrl));
        }

        // With no info reply at all, presets are assumed available and most features are enabled.
        // Continuous zoom and focus are set to the opposite of what OpticsSetup reports, and the
        // method returns before any keyword check.
        if (string.IsNullOrEmpty(response))
        {     
            _presetsSupported = true;

            PtzCapabilities2.ContiniousZoomSupports = !_optics.SupportsZoom;
            PtzCapabilities2.ContiniousFocusSupports = !_optics.SupportsFocus;
            PtzCapabilities2.ZoomSupports = 
                PtzCapabilities2.ManualFocusSupports = 
                PtzCapabilities2.AreaZoomSupports = 
                PtzCapabilities2.MoveToSupports = 
                PtzCapabilities2.HomePositionSupports =
                PtzCapabilities2.AutoFocusSupports =
                    true;
            PtzCapabilities2.SupportedContiniousMoveDirections = 
                PtzCapabilities2.SupportedStepMoveDirections =
                (Gardalor.IpDevices.PTZ.PanTiltDirection) 0xFF;
            return;
        }
        
        // Every check below is an ordinal, case-sensitive substring search over the whole reply,
        // so a keyword counts wherever it appears; for example, any occurrence of query enables
        // presets.
        _presetsSupported = response.IndexOf("query", StringComparison.Ordinal) != -1;


        // Continuous zoom needs both rzoom and continuouszoommove. Plain zoom support also follows
        // from OpticsSetup, so a reply with neither keyword still enables zoom when the optics
        // support it; focus below works the same way.
        PtzCapabilities2.ContiniousZoomSupports = (response.IndexOf("rzoom", StringComparison.Ordinal) != -1) && (response.IndexOf("continuouszoommove", StringComparison.Ordinal) != -1);
        PtzCapabilities2.ZoomSupports = PtzCapabilities2.ContiniousZoomSupports || _optics.SupportsZoom;
        PtzCapabilities2.ContiniousFocusSupports = (response.IndexOf("rfocus", StringComparison.Ordinal) != -1) && (response.IndexOf("continuousfocusmove", StringComparison.Ordinal) != -1);
        PtzCapabilities2.ManualFocusSupports = PtzCapabilities2.ContiniousFocusSupports || _optics.SupportsFocus;
        PtzCapabilities2.AreaZoomSupports = (response.IndexOf("areazoom", StringComparison.Ordinal) != -1);
        PtzCapabilities2.MoveToSupports = (response.IndexOf("center", StringComparison.Ordinal) != -1);
        if (!string.IsNullOrEmpty(response)) {
            // Needs move= followed later on the same line by home, since . does not cross a
            // newline. This method never sets HomePositionSupports to false.
            Match reMatch = Regex.Match(response, @"move=.*home\s*");
            if (reMatch.Success) {
                PtzCapabilities2.HomePositionSupports = true;
            }
            // Pan/tilt direction sets are all or nothing: 0xFF when the keyword appears, 0
            // otherwise.
            if (response.IndexOf("continuouspantiltmove", StringComparison.Ordinal) != -1) {
                PtzCapabilities2.SupportedContiniousMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection) 0xFF;
            }
            else {
                PtzCapabilities2.SupportedContiniousMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection) 0;
            }
        
            if ((response.IndexOf("rpan", StringComparison.Ordinal) != -1) || (response.IndexOf("rtilt", StringComparison.Ordinal) != -1)) {
                PtzCapabilities2.SupportedStepMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection) 0xFF;
            }
            else {
                PtzCapabilities2.SupportedStepMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection) 0;
            }

            // When the reply mentions speed, a single speed=100 command is sent during setup.
            if (response.IndexOf("speed", StringComparison.Ordinal) != -1) {
                _commands.Remove(string.Format("{0}&speed=100", _ptzUrl));
            }
        
            PtzCapabilities2.AutoFocusSupports = 
                (response.IndexOf("autofocus", StringComparison.Ordinal) != -1) 
                || 
                _optics.SupportsFocus;

        }

    }
    // 
    // PTZ
    // 
    public override string[] GetPresetsNames()
     {
		// Queries the camera on every call and stores the result in PresetNames, which
		// SetPresetPosition reads.
		PresetNames = LoadPresetNames();
        return PresetNames;
    }
     
     
    public override void SetPresetPosition(int index)
    {
        // The index picks from the names stored by the last GetPresetsNames call, so that call
        // must come first, and an index outside that list throws. The name is percent-encoded, so
        // Gate 1 becomes Gate%201.
        _commands.Remove(string.Format("{0}&gotoserverpresetname={1}", 
                                                                _ptzUrl, 
                                                                Uri.EscapeDataString(PresetNames[index])));
    }

    public override void MoveToHome()
    {
        _commands.Remove(string.Format("{0}&move=home", _ptzUrl));
    }

    public override void SetAbsolutePosition(int pan, int tilt, int zoom)
    {
        // Only zoom is converted, through ZoomMapper; pan and tilt are sent as given.
        var realZoom = (int)ZoomMapper.ToTarget(zoom);
        _commands.Remove(string.Format("{0}&pan={1}&tilt={2}&zoom={3}",
                                                                _ptzUrl, pan, tilt, realZoom));
    }

    public override Gardalor.IpDevices.PTZ.AbsoluteCameraPosition GetAbsolutePosition()
    {
        var response = _commands.ReadValue(string.Format("{0}&query=position", _ptzUrl));

        // A reply that cannot be parsed is logged, and the method returns position (0,0,0) instead
        // of throwing.
        var couldParse = TryParseAbsolutePosition(response, out var absoluteCameraPosition);
        if (couldParse) {
            return absoluteCameraPosition;
        }
        Logger.LogError("Couldn't to get absolute position of the camera. {16797c43-2f3f-4a1c-bead-09ae5466bded}");
        return new Gardalor.IpDevices.PTZ.AbsoluteCameraPosition(0,0,0);
    }

    public override void SetRelativeCamerasPosition(int pan, int tilt, double zoom) {
        // Relative zoom goes through RangeMapper2.ToTarget with bounds -100..100 and -9999..9999,
        // the same call StepZoom makes; pan and tilt go out unchanged.
        var realZoom = (int)RangeMapper2.ToTarget(zoom, -100.0, 100.0, -9999.0, 9999.0);
        _commands.Remove(string.Format("{0}&rpan={1}&rtilt={2}&rzoom={3}",
                                                                _ptzUrl, pan, tilt, realZoom));
    }

    public override void IrisOpen(int value)
    {
        // Iris steps are scaled with ZoomMapper, the same converter as absolute zoom.
        var realValue = (int)ZoomMapper.ToTarget(value);
        _commands.Remove(string.Format("{0}&riris={1}", _ptzUrl, realValue));
    }

    public override void IrisClose(int value)
    {
        var realValue = (int)ZoomMapper.ToTarget(value);
        // The minus sign is part of the format string, so the converted value must be
        // non-negative; a converted 50 is sent as riris=-50.
        _commands.Remove(string.Format("{0}&riris=-{1}", _ptzUrl, realValue));
    }

    public override void SetAutoIris()
    {
        _commands.Remove(string.Format("{0}&autoiris=on",_ptzUrl));
    }

    public override void TurnOnInfraredLight()
    {
        _lightController.ActivateLight();
    }

    public override void TurnOffInfraredLight()
    {
        _lightController.DeactivateLight();
    }

    public override void SetAutoFocus()
    {
        // Uses OpticsSetup when it supports focus, otherwise the ptz.cgi autofocus=on command. The
        // focus and zoom step methods below split the same way.
        if (_optics.SupportsFocus)
        {
            _optics.AutoFocus();
        }
        else
        {
            _commands.Remove(string.Format("{0}&autofocus=on", _ptzUrl));
        }
    }

    public override void FocusFar(int value) {
        if (_optics.SupportsFocus){
            _optics.FocusBy(value);
        } else{
            StepFocus(value);
        }
    }

    public override void FocusNear(int value) {
        // Near is far with the sign flipped; for example, FocusNear(20) steps by -20.
        var val = -value;

        if (_optics.SupportsFocus){
            _optics.FocusBy(val);
        } else{
            StepFocus(val);
        }
    }

    public override void TurnOnBackLightMode()
    {
     _commands.Remove(string.Format("{0}&backlight=on", _ptzUrl));
    }

    public override void TurnOffBackLightMode()
    {
     _commands.Remove(string.Format("{0}&backlight=off", _ptzUrl));
    }

    public override void StepMove(int horizontal, int vertical)
    {
        var baseSpeed = 15;
        
        // Both axes are converted with ConvertCamSpeed using base speed 15 and the listed bounds.
        // An axis whose input is zero sends nothing, so StepMove(5, 0) issues only an rpan
        // request.
        var realRPan = base.ConvertCamSpeed(horizontal, baseSpeed, 1, 100, 1, true);
        var realRTilt = base.ConvertCamSpeed(vertical, baseSpeed, 1, 100, 1, true);

        if (horizontal != 0) _commands.ReadValue(string.Format("{0}&rpan={1}", _ptzUrl, realRPan));

        if (vertical != 0) _commands.ReadValue(string.Format("{0}&rtilt={1}",  _ptzUrl, realRTilt));
     
    }

    public override void StepZoomIn(int value) {
        if (_optics.SupportsZoom) {
            _optics.ZoomBy(value);
        } else {
            StepZoom(value);
        }
    }
    
    public override void StepZoomOut(int value) {
        var val = -value;
        if (_optics.SupportsZoom) {
            _optics.ZoomBy(val);
        } else {
            StepZoom(val);
        }
    }
    
    public override void MoveTo(System.Drawing.Point point, System.Drawing.Size size)
    {
        // The point is sent with the picture size, so its coordinates are relative to that
        // picture.
        _commands.Remove(string.Format("{0}&center={1},{2}&imagewidth={3}&imageheight={4}",
                                                                                _ptzUrl, point.X, point.Y, size.Width, size.Height));
    }

    public override void ShowRect(System.Drawing.Rectangle rect, System.Drawing.Size sizePic)
    {
        // Centre of the rectangle by integer division; for example, X 100 and width 481 give 100 +
        // 240 = 340.
        var x = rect.X + (rect.Width/2);
        var y = rect.Y + (rect.Height/2);
        // The zoom ratio is the picture diagonal divided by the selected-rectangle diagonal. For
        // example, a 1920x1080 picture and a 480x270 rectangle give a ratio of 4, sent as zoom
        // 400. A rectangle of zero width and height has no diagonal, so no command is sent.
        if (rect.Width == 0 && rect.Height == 0)
        {
            return;
        }
        var zoomratio = Math.Sqrt((double)(sizePic.Width*sizePic.Width + sizePic.Height*sizePic.Height)/
                                    ((rect.Width*rect.Width + rect.Height*rect.Height)));

        // The cast truncates; for example, a ratio of 2.999 is sent as 299.
        var zoom = (int)(100 * zoomratio);
        _commands.Remove(string.Format("{0}&areazoom={1},{2},{3}&imagewidth={4}&imageheight={5}",
                                                                                _ptzUrl, x, y, zoom, sizePic.Width, sizePic.Height));
    }

    internal static List<string> ParsePresetNames(string response) {
        var result = new List<string>();
        // The pattern is unanchored and needs a carriage return after each name. In abc12=Gate
        // followed by \r\n, it takes 12 and Gate, and a last line without \r is skipped. The
        // number is discarded, so SetPresetPosition uses list position, not the camera's number.
        var presetMatches = Regex.Matches(response, @"(?<num>\d+)\s*=\s*(?<name>.*)\r");
        foreach (Match match in presetMatches) {
            if (match.Success) {
                result.Add(match.Groups["name"].Value);
            }
        }
        return result;
    }
    internal static bool TryParseAbsolutePosition(string response, out Gardalor.IpDevices.PTZ.AbsoluteCameraPosition absoluteCameraPosition) {
        // A null or empty reply gives false and a null position. Otherwise the result is true when
        // at least one of pan, tilt or zoom is present, with missing ones left at 0; for example,
        // pan=10 alone gives (10, 0, 0).
        absoluteCameraPosition = null;
        if (string.IsNullOrEmpty(response)) {
            return false;
        }
        var parameters = ParseParameters(response);
        var parsed = false;
        var pan = 0;
        var tilt = 0;
        var zoom = 0;
        
        if (parameters.ContainsKey("pan")) {
            pan = parameters["pan"];
            parsed = true;
        }
        if (parameters.ContainsKey("tilt")) {
            tilt = parameters["tilt"];
            parsed = true;
        }
        if (parameters.ContainsKey("zoom")) {
            // Zoom alone is mapped back with ZoomMapper.ToSource, undoing the ToTarget step in
            // SetAbsolutePosition.
            zoom = (int)ZoomMapper.ToSource(parameters["zoom"]);
            parsed = true;
        }

        if (!parsed)
            return false;
        
        absoluteCameraPosition = new Gardalor.IpDevices.PTZ.AbsoluteCameraPosition(pan, tilt, zoom);
        return true;
    }

    /// <summary>
    /// Each reset stops its axis by sending a zero velocity for it.
    /// </summary>
    protected override void ResetPanTilt() {
        _commands.Remove(string.Format("{0}&continuouspantiltmove=0,0", _ptzUrl));
    }

    protected override void ResetZoom() {
        _commands.Remove(string.Format("{0}&continuouszoommove=0", _ptzUrl));
    }

    protected override void ResetFocus() {
        _commands.Remove(string.Format("{0}&continuousfocusmove=0", _ptzUrl));
    }

    protected override void MoveContinuous(int horizontal, int vertical) {
        _commands.ReadValue(string.Format("{0}&continuouspantiltmove={1},{2}", _ptzUrl, horizontal, vertical));
    }

    protected override void ZoomInContinuous(int value) {
        _commands.ReadValue(string.Format("{0}&continuouszoommove={1}", _ptzUrl, value));
    }

    protected override void ZoomOutContinuous(int value) {
        _commands.ReadValue(string.Format("{0}&continuouszoommove={1}", _ptzUrl, -value));
    }

    protected override void FocusFarContinuous(int value) {
        // autofocus=off is sent before every continuous focus move; the near variant below does
        // the same with the value negated.
        _commands.Remove(string.Format("{0}&autofocus=off", _ptzUrl));
        _commands.ReadValue(string.Format("{0}&continuousfocusmove={1}", _ptzUrl, value));
    }

    protected override void FocusNearContinuous(int value) {
        _commands.Remove(string.Format("{0}&autofocus=off", _ptzUrl));
        _commands.ReadValue(string.Format("{0}&continuousfocusmove={1}", _ptzUrl, -value));
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException when the reply repeats a parameter name, and
    /// Int32.Parse throws OverflowException for digits beyond the int range. Neither exception is
    /// caught here or in TryParseAbsolutePosition.
    /// </summary>
    private static Dictionary<string, int> ParseParameters(string response) {
        var matches = ParameterRegex.Matches(response);
        var parameters = new Dictionary<string, int>(matches.Count);
        foreach (Match match in matches) {
            var parameter = match.Groups["parameter"].Value;
            var value = match.Groups["value"].Value;
            var intValue = Int32.Parse(value);
            parameters.Add(parameter, intValue);
        }
        return parameters;
    }

    private string[] LoadPresetNames() {
         var presetsNames = new List<string>();
 
         // Both failure paths log an error and return an empty array rather than null.
         if(!_presetsSupported){
             Logger.LogError("Данная камера не поддерживает пресеты", "{17C7FBE0-18DA-4B96-B155-3379BA8A74F1}");
             return presetsNames.ToArray();
         }

         // Multi-channel servers and panoramic mode query presetposcam, while all others query
         // presetposall; both go through the channel-specific _ptzUrl.
         var presetsCommand = ConParams.IsMultiChannelServer || ConParams.PanoramicMode != null
                                 ? "presetposcam"
                                 : "presetposall";

         var response = _commands.ReadValue(string.Format("{0}&query={1}", _ptzUrl, presetsCommand));
         if (string.IsNullOrEmpty(response)){
             Logger.LogError("Ошибка при получении пресетов PTZ-камеры", "{1F9C1541-B7A6-452A-A771-6666F6B6BFD2}");
             return presetsNames.ToArray();
         }

         presetsNames = ParsePresetNames(response);
         
         return presetsNames.ToArray();
     }

    private void StepZoom(int value) {
         // Passes the step through RangeMapper2 with bounds -100..100 and -9999..9999 and sends it
         // as rzoom; StepFocus does the same for rfocus.
         var realrzoomvalue = (int) RangeMapper2.ToTarget(value,-100.0,100.0,-9999.0,9999.0);
         _commands.Remove(string.Format("{0}&rzoom={1}",                                                                _ptzUrl, realrzoomvalue));
     }

    private void StepFocus(int value) {
         int realrzoomvalue = (int)RangeMapper2.ToTarget((double) value,-100.0,100.0,-9999.0,9999.0);
         _commands.Remove(string.Format("{0}&rfocus={1}",                                                                _ptzUrl, realrzoomvalue));
     }
}
