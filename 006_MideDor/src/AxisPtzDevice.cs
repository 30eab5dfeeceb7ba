using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz;

/// <summary>
/// Sends Axis PTZ CGI commands for one camera channel; capabilities come from the text of the
/// info=1 reply, so a later stop or preset call relies on Init having run first.
/// </summary>
internal class AxisPtzDevice : PtzDeviceBase
{
    private ChannelResolver _channelResolver;
    private string _camera;
    private bool _PTZControlQueueSupports;
    /// <summary>
    /// Remembers the last started continuous move so Stop knows which axis to halt; it stays set
    /// after Stop, so a second Stop repeats the same command.
    /// </summary>
    private PtzAction _activePtzAction;
    /// <summary>
    /// One cookie container per device, so a session cookie from one reply is sent with every later
    /// request.
    /// </summary>
    private readonly CookieContainer _cookies = new CookieContainer();

    /// <summary>
    /// Конструктор класса.
    /// </summary>
    public AxisPtzDevice(ConnectionParameters conParams)
        : base(conParams)
    { }

    /// <summary>
    /// Определяет, какие функции поддерживает это устройство.
    /// </summary>
    public override void Init()
    {
        _channelResolver = new ChannelResolver(ConParams, null);
        _camera = _channelResolver.GetChannel();

        // The info request is retried once if the reply is empty; a second empty reply turns off
        // every capability below, and a null reply would throw on the first IndexOf.
        var resultCommand = Send("/axis-cgi/com/ptz.cgi?info=1&camera=" + _camera);
        
        if (string.IsNullOrEmpty(resultCommand))
            resultCommand = Send("/axis-cgi/com/ptz.cgi?info=1&camera=" + _camera);
        
        // Presets are read through the query command, so this flag also gates GetPresetsNames.
        _PTZControlQueueSupports = resultCommand.IndexOf("query", StringComparison.Ordinal) != -1;

        //Set PTZ supports
        Capabilities.ContiniousZoomSupports = Capabilities.ZoomSupports = 
            resultCommand.IndexOf("rzoom", StringComparison.Ordinal) != -1 &&
            resultCommand.IndexOf("continuouszoommove", StringComparison.Ordinal) != -1;
        // Focus support needs both the relative and continuous focus commands listed; either one
        // alone is reported as unsupported.
        Capabilities.ContiniousFocusSupports = Capabilities.ManualFocusSupports = 
            resultCommand.IndexOf("rfocus", StringComparison.Ordinal) != -1 &&
            resultCommand.IndexOf("continuousfocusmove", StringComparison.Ordinal) != -1;
            
        // These are substring checks, so any listed command containing "center" or "areazoom" also
        // sets the flag.
        Capabilities.AreaZoomSupports = 
            resultCommand.IndexOf("areazoom", StringComparison.Ordinal) != -1;
        Capabilities.MoveToSupports = 
            resultCommand.IndexOf("center", StringComparison.Ordinal) != -1;

        if (!string.IsNullOrEmpty(resultCommand))
        {
            // Home is supported only if some "move=" line also lists "home" later in the text.
            var t = System.Text.RegularExpressions.Regex.Match(resultCommand, "move=.*home\\s*");
            if (t.Success) 
                Capabilities.HomePositionSupports = true;
        }

        // 255 sets every direction bit: pan-tilt support is all or nothing.
        Capabilities.SupportedContiniousMoveDirections = (resultCommand.IndexOf("continuouspantiltmove", 
            StringComparison.Ordinal) != -1 ? 
            (PanTiltDirection) 255 : 0);
            
        if (resultCommand.IndexOf("rpan", StringComparison.Ordinal) != -1 ||
            resultCommand.IndexOf("rtilt", StringComparison.Ordinal) != -1)
            Capabilities.SupportedStepMoveDirections = (PanTiltDirection)255;
        else
            Capabilities.SupportedStepMoveDirections = 0;
        
        // Speed is fixed at 100 once here, so relative and continuous moves run at that speed
        // unless changed elsewhere.
        if (resultCommand.IndexOf("speed", StringComparison.Ordinal) != -1)
            Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&speed=100");
        
        if (resultCommand.IndexOf("autofocus", StringComparison.Ordinal) != -1)
        {
            Capabilities.AutoFocusSupports = true;
            // Autofocus is switched on at start; the focus-far and focus-near moves turn it off
            // again.
            Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&autofocus=on");
        }
    }

    /// <summary>
    /// Получение списка пресетов камеры (возвращает имена пресетов).
    /// </summary>
    /// <returns></returns>
    private string[] GetPresetsNamesIml()
    {
        var presetnames = new List<string>();

        if (!_PTZControlQueueSupports)
        {
            ErrorLogger.Write("Данная камера не поддерживает пресеты", "{17C7FBE0-18DA-4B96-B155-3379BA8A74F1}");
            return presetnames.ToArray();
        }
        // Multichannel or panoramic cameras are asked for this channel's presets only, others for
        // presets from all cameras.
        var camera = ConParams.IsMultiChannelServer || ConParams.PanoramicMode != null ? "presetposcam" : "presetposall";
        var resultCommand = Send("/axis-cgi/com/ptz.cgi?&camera=" + _camera + string.Format("&query={0}", camera));
        if (string.IsNullOrEmpty(resultCommand))
        {
            ErrorLogger.Write("Ошибка при получении пресетов PTZ-камеры", "{1F9C1541-B7A6-452A-A771-6666F6B6BFD2}");
            return presetnames.ToArray();
        }

        // The order of the names returned here is what SetPresetPosition indexes into.
        presetnames = GetStringArrayFromCommandResult(resultCommand);
        return presetnames.ToArray();
    }

    internal static List<string> GetStringArrayFromCommandResult(string resultCommand)
    {
        var presetList = new List<string>();
        // Each "number=name" line must end in \r, so a last line with no carriage return is
        // dropped. Example: "1=Door\r\n2=Gate\r\n" gives Door and Gate.
        var m = System.Text.RegularExpressions.Regex.Matches(resultCommand, @"(?<num>\d+)\s*=\s*(?<name>.*)\r");
        foreach (System.Text.RegularExpressions.Match v in m)
        {
            if (v.Success)
                presetList.Add(v.Groups["name"].Value);
        } 
        return presetList;
    }

    /// <summary>
    /// Получение списка пресетов камеры (возвращает имена пресетов).
    /// </summary>
    /// <returns></returns>
    public override string[] GetPresetsNames()
    {
        // Refreshes the cached names that SetPresetPosition uses by index.
        presetNames = GetPresetsNamesIml();
        return presetNames;
    }

    /// <summary>
    /// Перемещение камеры в выбранный пресет.
    /// </summary>
    /// <param name="presetIndex"></param>
    public override void SetPresetPosition(int presetIndex)
    {
        // Works by name from the cache filled by GetPresetsNames; the index must be in range of
        // that last list. Names are URL-encoded.
        Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&gotoserverpresetname=" + Uri.EscapeDataString(presetNames[presetIndex]));
    }

    /// <summary>
    /// Перемещение камеры в домашнюю позицию (начальную позицию).
    /// </summary>
    public override void HomePosition()
    {
        Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&move=home");
    }

    /// <summary>
    /// Остановка любых перемещений камеры (panTilt/zoom/focus).
    /// </summary>
    public override void Stop()
    {
        switch (_activePtzAction)
        {
            case PtzAction.FocusFar:
            case PtzAction.FocusNear:
                Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&continuousfocusmove=0");
                break;
            case PtzAction.ZoomIn:
            case PtzAction.ZoomOut:
                Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&continuouszoommove=0");
                break;
            // PanDown here marks any continuous pan-tilt move, not only downward; ContiniousMove
            // always stores it.
            case PtzAction.PanDown:
                Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&continuouspantiltmove=0,0");
                break;
        }
    }

    /// <summary>
    /// Постоянное перемещение камеры в заданном направлении.
    /// Speed - величина смещения за один такт (-100 - 100).
    /// </summary>
    /// <param name="speedX"></param>
    /// <param name="speedY"></param>
    public override void ContiniousMove(int speedX, int speedY)
    {
        _activePtzAction = PtzAction.PanDown;
        Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&continuouspantiltmove=" + speedX + "," + speedY);
    }

    /// <summary>
    /// Поворот камеры на заданное растояние в заданном направлении.
    /// Distance - смещение в относительных координатах.
    /// </summary>
    /// <param name="distanceX"></param>
    /// <param name="distanceY"></param>
    public override void StepMove(int distanceX, int distanceY)
    {
        // protection from bad params passed from client software
        var speedX = ConvertValueIntoAbsoluteSpace(distanceX, 15, 1, 100, 1, true);
        // Distances are clamped into 1..100 before sending; an axis with zero distance sends no
        // command.
        var speedY = ConvertValueIntoAbsoluteSpace(distanceY, 15, 1, 100, 1, true);

        if (distanceX != 0)
            Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&rpan=" + speedX);
        if (distanceY != 0)
            Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&rtilt=" + speedY);

    }

    /// <summary>
    /// Начинает приближать камеру.
    /// </summary>
    /// <param name="speed"></param>
    public override void ContiniousZoomIn(int speed)
    {
        _activePtzAction = PtzAction.ZoomIn;
        Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&continuouszoommove=" + speed);
    }

    /// <summary>
    /// Начинает удалять камеру.
    /// </summary>
    /// <param name="speed"></param>
    public override void ContiniousZoomOut(int speed)
    {
        _activePtzAction = PtzAction.ZoomOut;
        // Zoom out is the same command as zoom in with the sign flipped, so speed should be given
        // as a positive number.
        Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&continuouszoommove=" + -speed);
    }


    /// <summary>
    /// Включение АФ.
    /// </summary>
    public override void SetAutoFocus()
    {
        Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&autofocus=on");
    }

    /// <summary>
    /// Начинает удалять фокус камеры.
    /// </summary>
    /// <param name="speed"></param>
    public override void ContiniousFocusFar(int speed)
    {
        _activePtzAction = PtzAction.FocusFar;
        Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&autofocus=off");
        Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&continuousfocusmove=" + speed);
    }

    /// <summary>
    /// Начинает приближать фокус камеры.
    /// </summary>
    /// <param name="speed"></param>
    public override void ContiniousFocusNear(int speed)
    {
        _activePtzAction = PtzAction.FocusNear;
        Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&autofocus=off");
        // Near focus is a negative focus speed; autofocus is turned off first, or the camera would
        // take focus back.
        Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&continuousfocusmove=" + -speed);
    }

    /// <summary>
    /// Камера плавно перемещается к заданной точке.
    /// </summary>
    /// <param name="centerPoint"></param>
    /// <param name="imageSize"></param>
    public override void MoveTo(Point centerPoint, Size imageSize)
    {
        Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&center=" + centerPoint.X + "," + centerPoint.Y + "&imagewidth=" + imageSize.Width + "&imageheight=" + imageSize.Height);
    }

    /// <summary>
    /// Камера плавно перемещается чтобы показать заданный прямоугольник.
    /// </summary>
    /// <param name="showArea"></param>
    /// <param name="frameSize"></param>
    public override void ShowRect(Rectangle showArea, Size frameSize)
    {
        int centerX = (showArea.X + showArea.Width / 2);
        int centerY = (showArea.Y + showArea.Height / 2);
        // The zoom is the ratio of frame diagonal to area diagonal, times 100. Example: frame
        // 800x600 (diagonal 1000), area 80x60 (diagonal 100) gives 1000. A zero-size area sends
        // no command.
        if (showArea.Width == 0 && showArea.Height == 0)
            return;
        int zoom = (int)(100 * Math.Sqrt((double)(frameSize.Width * frameSize.Width + frameSize.Height * frameSize.Height) / (showArea.Width * showArea.Width + showArea.Height * showArea.Height)));
        Send("/axis-cgi/com/ptz.cgi?camera=" + _camera + "&areazoom=" + centerX + "," + centerY + "," + zoom + "&imagewidth=" + frameSize.Width + "&imageheight=" + frameSize.Height);
    }

    /// <summary>
    /// Отправляет http-запрос на камеру.
    /// Возвращает полученный ответ в виде строки.
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    private string Send(string request)
    {
        var httpRequest = new PsiaRequest(ConParams, request);
        httpRequest.Init(false);
        // A new request is built for each call, and the shared cookie container is attached to it.
        var webRequest = (HttpWebRequest)WebRequestFactory.CreateRequest(httpRequest); // create request
        webRequest.CookieContainer = _cookies;
        var resultCommand = HttpTransport.SendCommand(webRequest, null, null, null); // get response request
        return resultCommand;
    }
}
