/*
 * Drives a camera's pan, tilt, zoom, focus and iris by posting JSON to one endpoint over HTTP.
 * Each command method formats a "data" fragment, mostly from PtzCommandTemplate with an operation
 * code, a start flag and a speed, and passes it to SendCommand. SendCommand prepends a login
 * fragment built from the connection parameters and posts the joined text as application/json. Pan
 * and tilt codes come from a direction table built once in the constructor, and Stop reuses that
 * table's first value with the other start flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;

class GoformPtzDevice : PtzDeviceBase
{
    /// <summary>
    /// Opens the JSON object and leaves it unclosed: ip A, user U and password P yield
    /// {"param":{"ip":"A","username":"U","pwd":"P"}, and the trailing comma expects a "data" member
    /// to follow; doubled braces are String.Format escapes for literal braces.
    /// </summary>
    protected const string LoginTemplate = "{{\"param\":{{\"ip\":\"{0}\",\"username\":\"{1}\",\"pwd\":\"{2}\"}},";

    /// <summary>
    /// Supplies the "data" member and the final braces for the whole object, so it forms valid JSON
    /// only after LoginTemplate: code 21, start 0 and speed 5 give
    /// "data":{"type":3,"ch":1,"oper":{"code":21,"start":0,"speed":5}}}, where the three closing
    /// braces end oper, data and the outer object.
    /// </summary>
    protected const string PtzCommandTemplate = "\"data\":{{\"type\":3,\"ch\":1,\"oper\":{{\"code\":{0},\"start\":{1},\"speed\":{2}}}}}}}";

    protected const string PtzEndpoint = "//goform//frmPTZ";

    /// <summary>
    /// Bounds handed to ConvertCamSpeed for every outgoing speed.
    /// </summary>
    private const int MinSpeed = 1;
    private const int MaxSpeed = 10;

    /// <summary>
    /// Every move, zoom, focus and iris command sends PtzStart0, and only Stop sends PtzStart1.
    /// </summary>
    private const string PtzStart0 = "0";
    private const string PtzStart1 = "1";

    private readonly Dictionary<PtzMoveDirection, int> _directionsSpecCommands;
    private readonly ICgiCommandExecutor _httpWebRequestExecutor = new CgiWebClient();


    /// <summary>
    /// Fills the direction table that ContiniousMove and Stop both index, then advertises manual
    /// focus, zoom and iris along with continuous focus and zoom.
    /// </summary>
    public GoformPtzDevice(ConnectionParameters conParams) : base(conParams)
    {
        base.SetMinimumContiniousSpeed(20);

        _directionsSpecCommands = GetDirectionsSpecCommands();
        Capabilities.SupportedContiniousMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection) 255;
        Capabilities.ManualFocusSupports = Capabilities.ContiniousFocusSupports = true;
        Capabilities.ZoomSupports = Capabilities.ContiniousZoomSupports = true;
        Capabilities.ManualIrisSupports = true;
    }


    public override void ContiniousMove(int x, int y)
    {
        var dir = PtzCommandHelper.GetMoveDirection(x,y);
        // A direction outside the eight table keys makes the indexer throw KeyNotFoundException,
        // so no request is sent.
        var realCommandCode = _directionsSpecCommands[dir];
        // Speed is the vector length truncated to int, so x=3 and y=4 give 5 before SpeedToReal
        // converts it with the 1..10 bounds.
        var length = (int)Math.Sqrt(x * x + y * y);
        var speed = SpeedToReal(length);

        var requestString = String.Format(PtzCommandTemplate, realCommandCode, PtzStart0, speed);
        var resBodyString = SendCommand(PtzEndpoint, requestString);
    }


    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }


    public override void SetPresetPosition(int index)
    {
        // Preset recall uses type 4 with code 39, passes index unchanged, and still depends on
        // SendCommand to open the JSON object.
        var body = String.Format("\"data\":{{\"type\":4,\"ch\":1,\"oper\":{{\"code\":39,\"idx\":{0}}}}}}}", index);
        var req = SendCommand(PtzEndpoint, body);
    }


    public override void ContiniousZoomIn(int speed)
    {
        // Zoom, focus and iris share the move template and differ only in the operation code, 11
        // through 16.
        var body = String.Format(PtzCommandTemplate, 11, PtzStart0, SpeedToReal(speed));
        var req = SendCommand(PtzEndpoint, body);
    }


    public override void ContiniousZoomOut(int speed)
    {
        var body = String.Format(PtzCommandTemplate, 12, PtzStart0, SpeedToReal(speed));
        var req = SendCommand(PtzEndpoint, body);
    }


    public override void ContiniousFocusFar(int speed)
    {
        var body = String.Format(PtzCommandTemplate, 13, PtzStart0, SpeedToReal(speed));
        var req = SendCommand(PtzEndpoint, body);
    }


    public override void ContiniousFocusNear(int speed)
    {
        var body = String.Format(PtzCommandTemplate, 14, PtzStart0, SpeedToReal(speed));
        var req = SendCommand(PtzEndpoint, body);
    }


    public override void ContiniousIrisOpen(int speed)
    {
        var body = String.Format(PtzCommandTemplate, 15, PtzStart0, SpeedToReal(speed));
        var req = SendCommand(PtzEndpoint, body);
    }


    public override void ContiniousIrisClose(int speed)
    {
        var body = String.Format(PtzCommandTemplate, 16, PtzStart0, SpeedToReal(speed));
        var req = SendCommand(PtzEndpoint, body);
    }


    public override void Stop()
    {
        // Reuses the first value enumerated from the direction table with start flag 1 and speed
        // 0, so the stop goes out as a pan/tilt operation code rather than a zoom, focus or iris
        // one.
        var body = String.Format(PtzCommandTemplate, _directionsSpecCommands.Values.First(), PtzStart1, 0);

        var requestStr = SendCommand(PtzEndpoint, body);
    }


    protected string SendCommand(string endpoint, string data)
    {
        // Address and credentials are read from ConParams on every call, so changes to the
        // connection parameters apply to the next command.
        var ip = ConnectionParametersExtensions.GetIpAddress(ConParams);
        var user = ConParams.Login;
        var password = ConParams.Password;

        var header = String.Format(LoginTemplate, ip, user, password);

        var fullbody = header + data;

        var req = new RequestSettings(ConParams, endpoint);
        req.KeepAlive = true;
        var post = new WebRequestData(fullbody);
        post.ContentType = "application/json";
        var request = WebRequestFactory.CreatePostRequest(req);
        // Returns the response body as text from the executor created with this instance.
        return _httpWebRequestExecutor.ExecuteText(request, post, null, null);
    }


    /// <summary>
    /// Maps the four single directions and the four combined flag values for diagonals to the
    /// operation code placed in the template's code field.
    /// </summary>
    private Dictionary<PtzMoveDirection, int> GetDirectionsSpecCommands()
    {
        return new Dictionary<PtzMoveDirection, int>()
               {
                   {PtzMoveDirection.Right, 21},
                   {PtzMoveDirection.Left, 22},
                   {PtzMoveDirection.Up, 23},
                   {PtzMoveDirection.Down, 24},
                   {PtzMoveDirection.Up | PtzMoveDirection.Right, 25},
                   {PtzMoveDirection.Up | PtzMoveDirection.Left, 26},
                   {PtzMoveDirection.Down | PtzMoveDirection.Right, 27},
                   {PtzMoveDirection.Down | PtzMoveDirection.Left, 28}
               };
    }


    /// <summary>
    /// Every outgoing speed goes through this one call, so the device's speed range is set only by
    /// MinSpeed and MaxSpeed.
    /// </summary>
    private int SpeedToReal(int val)
    {
        return ConvertCamSpeed(val, MaxSpeed, MinSpeed, keepSign: false);
    }
}
