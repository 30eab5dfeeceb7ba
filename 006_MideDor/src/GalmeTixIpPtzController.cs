/*
 * Drives a pan-tilt-zoom camera over HTTP by posting JSON bodies to LAPI paths and reading presets
 * back as JSON. Motion, zoom, focus and wiper commands all go through SendPtzCommand. It fills a
 * numeric command and three parameters into a template, and throws when the reply's StatusString
 * is not Succeed. Each continuous move stores its command code in one of three fields; the
 * matching stop method later sends that code minus one and clears the field. Presets are chosen by
 * index into the array cached by GetPresetsNames, so that call must come before SetPresetPosition.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;

public class GalmeTixIpPtzController : PtzControllerBase
{
    // ReSharper disable once InconsistentNaming
    private const int CAMERA_TILT_STEP = 1;
    // ReSharper disable once InconsistentNaming
    private const int CAMERA_PAN_STEP = 8;
    // ReSharper disable once InconsistentNaming
    private const int CAMERA_ZOOM_STEP = 0;

    /// <summary>
    /// Endpoint for all numbered PTZ commands; area zoom and presets post to their own paths.
    /// </summary>
    private const string API_OBJECT_NAME = @"/LAPI/V1.0/Channel/0/PTZ/PTZCtrl";
    /// <summary>
    /// Doubled braces are literal braces for string.Format; command 2561 with default parameters
    /// yields Json={"PTZCmd": 2561, "Para1": 0, "Para2": 0, "Para3": 0 }.
    /// </summary>
    private const string COMMAND_HEADER_TEMPLATE = @"Json={{""PTZCmd"": {0}, ""Para1"": {1}, ""Para2"": {2}, ""Para3"": {3} }}";
    /// <summary>
    /// Captures the StatusString value, which may be several words separated by whitespace; a comma
    /// must follow the closing quote or nothing matches.
    /// </summary>
    private static readonly Regex _resultRegex = new Regex(@"""StatusString""\s*:\s*""(?<status>\w+(\s*\w*)*)""\s*,");

    private static readonly HttpResponseReader ExpectHandler = new HttpResponseReader();
    
    /// <summary>
    /// Filled only by GetPresetsNames and null until then; SetPresetPosition indexes into it.
    /// </summary>
    private PresetInfo[] _presets;
    /// <summary>
    /// Each of these three holds the last started command code, or 0 when nothing is recorded, and
    /// is read and cleared by exactly one stop method below.
    /// </summary>
    private int _currentTiltDirectionCamera;
    private int _currentTiltDirectionFilter;
    private int _currentZoomDirectionCamera;

    #region ctor

    public GalmeTixIpPtzController(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    #endregion

    #region PtzControllerBase members

    /// <summary>
    /// Only sets capability flags; no request is sent to the device.
    /// </summary>
    public override void Init()
    {
        PtzCapabilities.WipersControlSupports = true;
        PtzCapabilities.ZoomSupports = true;
        PtzCapabilities.ManualFocusSupports = true;

        PtzCapabilities.ContiniousZoomSupports = true;
        PtzCapabilities.ContiniousFocusSupports = true;

        PtzCapabilities.MoveToSupports = true;
        PtzCapabilities.AreaZoomSupports = true;
    }

    public override string[] GetPresetsNames()
    {
        var jsonReply = CgiRequestExecutor.ExecuteGetRequest(ExpectHandler, ConParams, @"/LAPI/PTZ/PresetList");

        _presets = ParsePresets(jsonReply);
        return _presets.Select(p => p.Name).ToArray();
    }


    /// <summary>
    /// The result is sized by Response.Data.PresetNum, not by the length of Presets. Extra entries
    /// are ignored, and a shorter Presets array makes the indexer throw.
    /// </summary>
    internal static PresetInfo[] ParsePresets(string jsonReply)
    {
        JObject o = JObject.Parse(jsonReply);
        var responseData = o.SelectToken(@"Response.Data");

        var presetCount = responseData.Value<int>("PresetNum");
        var presets = (JArray)responseData.SelectToken("Presets");

        var presetsArray = new PresetInfo[presetCount];

        for (int i = 0; i < presetsArray.Length; i++)
        {
            int id = presets[i].Value<int>("ID");
            string name = presets[i].Value<string>("Name");

            presetsArray[i] = new PresetInfo(id, name);
        }

        return presetsArray;
    }

    public override void SetPresetPosition(int presetNo)
    {
        // presetNo is a position in the cached array, not the camera's preset ID; the ID stored at
        // that position is what gets posted.
        var header = new RequestSettings(ConParams, "/LAPI/V1.0/PTZ/GoPreset");
        var callbackBuilder = new RequestHeaders(string.Format(@"{{""ID"":{0}}}", _presets[presetNo].Id));

        CgiRequestExecutor.ExecutePostRequest(ExpectHandler, header, callbackBuilder);
    }

    public override void MoveTo(Point centerPoint, Size screenSize)
    {
        // A zero-length rectangle whose location is the given point, which AreaZoomInternal sends
        // as the midpoint.
        var lengthSize = new Size(0, 0);
        var rectangle = new Rectangle(centerPoint, lengthSize);

        AreaZoomInternal(rectangle, screenSize);
    }

    public override void ShowRect(Rectangle upLeftRectangle, Size pictureSize)
    {
        // Converts the upper-left corner to the center; for X=100 and Width=40 the midpoint X is
        // 120, and integer division drops half a pixel on odd sizes.
        int midX = upLeftRectangle.X + upLeftRectangle.Width / 2;
        int midY = upLeftRectangle.Y + upLeftRectangle.Height / 2;
        var midPoint = new Point(midX, midY);
        var newRectangle = new Rectangle(midPoint, upLeftRectangle.Size);

        AreaZoomInternal(newRectangle, pictureSize);
    }

    /// <summary>
    /// Despite the parameter name, the rectangle's X and Y are sent as MidPointX and MidPointY, its
    /// size as LengthX and LengthY, and the picture size as Width and Height.
    /// </summary>
    private void AreaZoomInternal(Rectangle upLeftRectangle, Size pictureSize)
    {
        // For center (120,80), size 40x30 and picture 640x480 the body is
        // {"MidPointX":120,"MidPointY":80,"LengthX":40,"LengthY":30,"Width":640,"Height":480}.
        string content = string.Format("{{\"MidPointX\":{0},\"MidPointY\":{1},\"LengthX\":{2},", upLeftRectangle.X, upLeftRectangle.Y,
                        upLeftRectangle.Size.Width) 
                        + string.Format("\"LengthY\":{0},\"Width\":{1},\"Height\":{2}}}", 
                            upLeftRectangle.Size.Height, pictureSize.Width, pictureSize.Height);

        var callbackBuilder = new RequestHeaders(content);
        var header = new RequestSettings(ConParams, @"/LAPI/V1.0/Channel/0/PTZ/AreaZoomIn");
        CgiRequestExecutor.ExecutePostRequest(ExpectHandler, header, callbackBuilder);
    }


    protected override void StopPanMove()
    {
        // Returns without any request when no move is recorded.
        if (_currentTiltDirectionCamera == 0)
        {
            return;
        }
        // The stop code is the stored start code minus one, for example 1026 becomes 1025, with
        // all parameters zero.
        int tiltDirection = _currentTiltDirectionCamera - 1;
        SendPtzCommand(tiltDirection, 0, 0, 0);
        _currentTiltDirectionCamera = 0;            // Сбросили регистр
    }

    protected override void StopTiltMove()
    {
        if (_currentTiltDirectionFilter == 0)
        {
            return;
        }
        // This field is set by ContinuousZoomIn and ContinuousZoomOut, so this ends a zoom; 770
        // gives 769.
        int panDirection = _currentTiltDirectionFilter - 1;
        SendPtzCommand(panDirection, 0, 0, 0);
        _currentTiltDirectionFilter = 0;            // Сбросили регистр
    }

    protected override void StopZoomMove()
    {
        if (_currentZoomDirectionCamera == 0)
        {
            return;
        }
        // This field is set by ManualFocusNear and ManualFocusFar; 514 gives 513.
        int zoomDirection = _currentZoomDirectionCamera - 1;
        SendPtzCommand(zoomDirection, 0, 0, 0);
        _currentZoomDirectionCamera = 0; // Сбросили регистр
    }

    protected override void ContinuousMove(int pan, int tilt)
    {
        int panDirection = 0;
        int tiltDirection = 0;
        // The conversion throws for any direction outside its eight cases, before the field is
        // written and before anything is sent.
        PtzMoveDirection moveDirection = MoveDirectionResolver.ConvertPanAndTiltToMoveDirection(pan, tilt);
        int tiltCommand = ConvertPtzMoveDirectionToTiltCommand(moveDirection);
        _currentTiltDirectionCamera = tiltCommand;    // Сохранили регистр

        // Speeds are computed only for the axes present in the direction; the other axis stays 0.
        if (moveDirection.HasFlag(PtzMoveDirection.Down) || moveDirection.HasFlag(PtzMoveDirection.Up))
        {
            tiltDirection = RecalculatePan(tilt, CAMERA_TILT_STEP, CAMERA_PAN_STEP, false);
        }

        if (moveDirection.HasFlag(PtzMoveDirection.Left) || moveDirection.HasFlag(PtzMoveDirection.Right))
        {
            panDirection = RecalculatePan(pan, CAMERA_TILT_STEP, CAMERA_PAN_STEP, false);
        }
       
        // Para1 carries the horizontal speed and Para2 the vertical one.
        SendPtzCommand(tiltCommand, panDirection, tiltDirection, 0);
    }

    protected override void ContinuousZoomIn(int zoom)
    {
        // Recording the code lets StopTiltMove end this zoom later; the zoom speed goes in Para1.
        _currentTiltDirectionFilter = 770; // 0x0302
        SendPtzCommand(770, zoom);
    }

    protected override void ContinuousZoomOut(int zoom)
    {
        _currentTiltDirectionFilter = 772; // 0x0304
        SendPtzCommand(772, zoom);
    }

    protected override void ManualFocusNear(int focus)
    {
        // Recorded for StopZoomMove; the focus speed goes in Para1.
        _currentZoomDirectionCamera = 514; // 0x0202 FocusNear
        SendPtzCommand(514, focus);
    }

    protected override void ManualFocusFar(int focus)
    {
        _currentZoomDirectionCamera = 516; // 0x0204 FocusFar
        SendPtzCommand(516, focus);
    }

    public override void TurnOnWiper()
    {
        // Wiper commands record no state, so no stop method sends anything for them.
        SendPtzCommand(2561); // 0x0A01
    
    }

    public override void TurnOffWiper()
    {
        SendPtzCommand(2562); // 0x0A02
    }

    #endregion

    #region Support methods


    /// <summary>
    /// Any status other than exactly Succeed is logged with the full response and raised as
    /// PtzControllerException. That includes the empty string returned for a reply the regex cannot
    /// read.
    /// </summary>
    protected virtual void SendPtzCommand(int ptzCommand, int para1 = 0, int para2 = 0, int para3 = 0)
    {
        // PTZCmd. PTZ control instruction value, detailedly listed in enumeration PTZCmd
        // Para1, Para2 and Para3. Auxiliary variable

        string content = string.Format(COMMAND_HEADER_TEMPLATE, ptzCommand, para1, para2, para3);

        var header = new RequestSettings(ConParams, API_OBJECT_NAME);
        var httpWebRequest = WebRequestFactory.CreatePostHttpWebRequest(header);

        var callbackBuilder = new RequestHeaders(content);

        string responceStr = HttpHelper.HttpLed(httpWebRequest, callbackBuilder, null, null);

        string result = ParseStatus(responceStr);

        if (!result.Equals("Succeed"))
        {
            Logger.LogError("Ошибка при выполнении PTZ запроса. Response: " + result
                + ". Full response: " + responceStr);
            throw new PtzControllerException("Ошибка при выполнении PTZ запроса");
        }
    }

    /// <summary>
    /// A failed match yields an empty group value, so an unreadable reply returns an empty string
    /// rather than throwing.
    /// </summary>
    internal static string ParseStatus(string response)
    {
        Match match = _resultRegex.Match(response);
        string result = match.Groups["status"].Value;
        return result;
    }

    /// <summary>
    /// Only the four single and four diagonal directions map to codes; every other value, such as
    /// no movement, reaches the default and throws.
    /// </summary>
    private static int ConvertPtzMoveDirectionToTiltCommand(PtzMoveDirection moveDirection)
    {
        switch (moveDirection)
        {
            case PtzMoveDirection.Up:
                return 1026; // 0x0402
            case PtzMoveDirection.Down:
                return 1028; // 0x0404
            case PtzMoveDirection.Left:
                return 1284; // 0x0504
            case PtzMoveDirection.Right:
                return 1282; // 0x0502
            case PtzMoveDirection.UpLeft:
                return 1794; // 0x0702
            case PtzMoveDirection.DownLeft:
                return 1796; // 0x0704
            case PtzMoveDirection.UpRight:
                return 2050; // 0x0802
            case PtzMoveDirection.DownRight:
                return 2052; // 0x0804
            default:
                throw new PtzControllerException("Некорректное направление движения");
        }
    }

    #endregion
}
