/*
 * Drives a camera's pan, tilt, zoom, focus, iris and presets by sending JSON commands over HTTP to
 * one path. Each operation formats a command fragment and hands it to SendGoformCommand. That
 * method puts an auth fragment in front of it, holding the camera's address and its escaped login
 * and password, so the two pieces close into one JSON object. Pan and tilt look up a code for the
 * resolved direction in a table built in the constructor. The other operations cast a direction
 * enum value to int as the code.
 */
using System;
using Basic.Device.Ptz.Enums;
using System.ServiceModel;
using System.Collections.Generic;
using System.Linq;

using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

internal class GoformPtzController : PtzControllerBase
{
    protected const string GoformPtzPath = "//goform//frmPTZ";
    protected const string JsonAuthTemplate = "{{\"param\":{{\"ip\":\"{0}\",\"username\":\"{1}\",\"pwd\":\"{2}\"}},";
    /// <summary>
    /// Doubled braces are literal braces for String.Format. The result is
    /// "data":{...,"oper":{"code":X,"start":Y,"speed":Z}}}, and its last brace closes the outer
    /// object that JsonAuthTemplate opens and leaves open after its trailing comma.
    /// </summary>
    protected const string PtzCommandTemplate = "\"data\":{{\"type\":3,\"ch\":1,\"oper\":{{\"code\":{0},\"start\":{1},\"speed\":{2}}}}}}}";

    private const int MinSpeed = 1;
    private const int MaxSpeed = 10;

    /// <summary>
    /// Both flags are written unquoted into the start field, so they become JSON numbers. Moves,
    /// focus, zoom and iris send StartFlag; only Stop sends StopFlag.
    /// </summary>
    private const string StartFlag = "0";
    private const string StopFlag = "1";

    /// <summary>
    /// Filled once in the constructor, before any move or Stop can read it.
    /// </summary>
    private readonly Dictionary<PtzMoveDirection, int> DirectionCodes;
    private readonly HttpResponseReader ResponseReader = new HttpResponseReader(false);

    public GoformPtzController(ConnectionParameters conParams)
        : base(conParams)
    {

        SetDefaultSpeed(20);
        DirectionCodes = CreateDirectionCodes();

        PtzCapabilities.SupportedContiniousMoveDirections = PanTiltDirection.Left | PanTiltDirection.Right | PanTiltDirection.Up | PanTiltDirection.Down | 
            PanTiltDirection.ContiniousLeft | PanTiltDirection.ContiniousRight | PanTiltDirection.ContiniousUp | PanTiltDirection.ContiniousDown;
        PtzCapabilities.ManualFocusSupports = PtzCapabilities.ContiniousFocusSupports = true;
        PtzCapabilities.ZoomSupports = PtzCapabilities.ContiniousZoomSupports = true;
        PtzCapabilities.ManualIrisSupports = true;
    }

    protected override void MoveByOffset(int horizontalSpeed, int verticalSpeed)
    {
        PtzMoveDirection direction;
        int directionCode;
        int speed;

        string command;
        string response;

        // The indexer throws KeyNotFoundException if the resolved direction is not one of the
        // eight keys in DirectionCodes.
        direction = MoveDirectionResolver.Resolve(horizontalSpeed, verticalSpeed);
        directionCode = DirectionCodes[direction];
        // Speed is the length of the (horizontal, vertical) vector, truncated to int. For example,
        // 30 and 40 give sqrt(900 + 1600) = 50, which NormalizeSpeed then scales with bounds 1 and
        // 10.
        speed = (int)Math.Sqrt((horizontalSpeed * horizontalSpeed) + (verticalSpeed * verticalSpeed));
        speed = NormalizeSpeed(speed);

        command = String.Format(PtzCommandTemplate, directionCode, StartFlag, speed);
        response = SendGoformCommand(GoformPtzPath, command);
    }

    public override String[] GetPresetsNames()
    {
        return DefaultPresetNames;
    }

    public override void SetPresetPosition(int presetNumber)
    {
        string command;
        string response;

        // Preset recall uses type 4 and code 39, and presetNumber goes into idx unchanged. The
        // three closing braces end oper, data and the outer object, as in PtzCommandTemplate.
        command = "\"data\":{{\"type\":4,\"ch\":1,\"oper\":{{\"code\":39,\"idx\":{0}}}}}}}";

        command = String.Format(command, presetNumber);

        response = SendGoformCommand(GoformPtzPath, command);
    }

    protected override void ContiniousFocusNear(int speed)
    {
        string command;
        string response;

        command = String.Format(PtzCommandTemplate, (int)PtzMoveDirection.ContiniousAux_Close, StartFlag, NormalizeSpeed(speed));
        response = SendGoformCommand(GoformPtzPath, command);
    }

    protected override void ContiniousFocusFar(int speed)
    {
        string command;
        string response;

        command = String.Format(PtzCommandTemplate, (int)PtzMoveDirection.ContiniousAux_Open, StartFlag, NormalizeSpeed(speed));
        response = SendGoformCommand(GoformPtzPath, command);
    }

    protected override void ContiniousZoomWide(int speed)
    {
        string command;
        string response;

        command = String.Format(PtzCommandTemplate, (int)PtzMoveDirection.FocusBackward, StartFlag, NormalizeSpeed(speed));
        response = SendGoformCommand(GoformPtzPath, command);

    }

    protected override void ContiniousZoomTele(int speed)
    {
        string command;
        string response;

        command = String.Format(PtzCommandTemplate, (int)PtzMoveDirection.FocusForward, StartFlag, NormalizeSpeed(speed));
        response = SendGoformCommand(GoformPtzPath, command);
    }

    public override void ContiniousIrisOpen(int speed)
    {
        string command;
        string response;

        command = String.Format(PtzCommandTemplate, (int)PtzMoveDirection.IrisOpen, StartFlag, NormalizeSpeed(speed));
        response = SendGoformCommand(GoformPtzPath, command);
    }

    public override void ContiniousIrisClose(int speed)
    {
        string command;
        string response;

        command = String.Format(PtzCommandTemplate, (int)PtzMoveDirection.IrisClose, StartFlag, NormalizeSpeed(speed));
        response = SendGoformCommand(GoformPtzPath, command);
    }

    public override void Stop()
    {
        // The code is the first value DirectionCodes enumerates, sent with StopFlag and speed 0.
        string command = String.Format(PtzCommandTemplate, DirectionCodes.Values.First(), StopFlag, 0);
        string response = SendGoformCommand(GoformPtzPath, command);
    }


    protected string SendGoformCommand(string path, string data)
    {
        string ip;
        string login;
        string password;

        string authPart;
        string body;

        ip = CameraNetworkInfo.GetIpAddress(ConParams);
        login = EscapeJsonString(ConParams.Login);
        password = EscapeJsonString(ConParams.Password);

        authPart = string.Format(JsonAuthTemplate, ip, login, password);
        // The auth part ends with a comma inside an open object, so data must supply the "data"
        // member and the final closing brace. The body is sent with a JSON content type.
        body = authPart + data;

        RequestSettings request = new RequestSettings(ConParams, path);
        request.EnableAuth(true);
        RequestHeaders headers = new RequestHeaders(body);
        headers.SetContentType("application/json");

        return ResponseReader.ReadResponse(WebRequestFactory.CreateGetRequest(request), headers);
    }

    private Dictionary<PtzMoveDirection, int> CreateDirectionCodes()
    {
        Dictionary<PtzMoveDirection, int> codes;
        codes = new Dictionary<PtzMoveDirection, int>();

        // Each code is MinSpeed plus an offset, so Up is 21, Down 22, Left 23 and Right 24, and
        // Left_Up through Right_Down are 25 to 28. Changing MinSpeed shifts every code.
        codes.Add(PtzMoveDirection.Up, MinSpeed + 20 );
        codes.Add(PtzMoveDirection.Down, MinSpeed + 21);
        codes.Add(PtzMoveDirection.Left, MinSpeed + 22);
        codes.Add(PtzMoveDirection.Right, MinSpeed + 23);
        codes.Add(PtzMoveDirection.Left_Up, MinSpeed + 24);
        codes.Add(PtzMoveDirection.Left_Down, MinSpeed + 25);
        codes.Add(PtzMoveDirection.Right_Up, MinSpeed + 26);
        codes.Add(PtzMoveDirection.Right_Down, MinSpeed + 27);

        return codes;
    }

    private int NormalizeSpeed(int speed)
    {
        return base.ScaleSpeed(speed, MinSpeed, MaxSpeed, false);
    }

    private static string EscapeJsonString(string value)
    {
        // Null is returned as null, which String.Format writes as an empty string. Backslashes are
        // doubled first so that the ones added before quotes are not doubled again: a"b\c becomes
        // a\"b\\c.
        if (value == null)
            return value;
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}
