/*
 * Drives PTZ over ISAPI by sending PUT requests with small XML bodies built from the format
 * constants. Capability setup queries position3D support, enables the focus and wiper flags, and
 * puts the camera in auto focus; isAutoFocus then tracks the mode last sent, so zooming switches
 * to manual focus once and SetAutoFocus switches back. MoveTo and ShowRect convert screen pixels
 * to a 0 to 255 camera grid before posting position3D.
 */
using Gardalor.RealTimeFrameProviding;
using System.Drawing;
using System.Xml.Linq;
using Basic.Exceptions;
using System.Drawing.Imaging;
using System;


internal class PtzChannelController : PtzBase
{
    /// <summary>
    /// ISAPI/PTZCtrl/channels/<dmnNumer>/auxcontrols/<auxcontrolID>
    /// </summary>
    protected const string AuxControlUrlFormat = "ISAPI/PTZCtrl/channels/{0}/auxcontrols/{0}";
    /// <summary>
    /// /ISAPI/PTZCtrl/channels/<dmnNumer> Тег <PTZAux> (параметры команды управления дополнительного модуля PTZ)
    /// </summary>
    protected const string AuxControlBodyFormat =
        "<PTZAux>" +
        "<id>{0}</id>" +
        "<type>{1}</type>" +
        "<status>{2}</status>" +
        "</PTZAux>";

    /// <summary>
    /// /ISAPI/Image/channels/<1-2,101,201>/focusConfiguration
    /// </summary>
    protected const string FocusConfigUrlFormat = "/ISAPI/Image/channels/{0}/focusConfiguration";

    /// <summary>
    /// Тег <FocusConfiguration>
    /// Режим фокусировки
    /// </summary>
    protected const string FocusConfigBodyFormat = "<FocusConfiguration><focusStyle>{0}</focusStyle></FocusConfiguration>";

    /// <summary>
    /// /ISAPI/PTZCtrl/channels/<dmnNumer> Возможности устройства
    /// </summary>
    protected const string CapabilitiesUrlFormat = "/ISAPI/PTZCtrl/channels/{0}/capabilities";

    #region FocusPan
    /// <summary>
    /// /ISAPI/PTZCtrl/channels/<dmnNumer> Наведение на позиции
    /// </summary>
    protected const string Position3DUrlFormat = "/ISAPI/PTZCtrl/channels/{0}/position3D";

    /// <summary>
    /// /ISAPI/PTZCtrl/channels/<dmnNumer> Тело запроса для метода позиционирования
    /// </summary>
    protected const string Position3DBodyFormat =
        "<position3D>" +
            "<StartPoint>" +
                "<positionX>{0}</positionX>" +
                "<positionY>{1}</positionY>" +
            "</StartPoint>" +
            "<EndPoint>" +
                "<positionX>{2}</positionX>" +
                "<positionY>{3}</positionY>" +
            "</EndPoint>" +
        "</position3D>";
    #endregion
    /// <summary>
    /// Starts true to match the AUTO focus sent during capability setup; a focus change is sent
    /// only when this flag differs from the wanted mode.
    /// </summary>
    protected bool isAutoFocus = true;

    public PtzChannelController(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    protected override string PtzRoot
    {
        get { return "/PTZCtrl"; }
    }

    public override void _InitCameraCapabilities()
    {
        base._InitCameraCapabilities();

        // для автофокуса надо отправить на камеру сообщение по uri /focusConfiguration="AUTO"

        PtzCapabilities.AutoFocusSupports = true;
        // One capability query decides both area zoom and move-to support.
        PtzCapabilities.AreaZoomSupports = PtzCapabilities.MoveToSupports = _IsSupportPosition3D();
        PtzCapabilities.WipersControlSupports = true;

        // Puts the camera in auto focus so that its state agrees with isAutoFocus being true.
        _SendFocusConfiguration("AUTO");
    }

    protected override void ZoomIn(int relZoomSpeed)
    {
        // Manual zoom needs manual focus; the switch is sent only on the first zoom after auto
        // focus, and later zooms skip it until SetAutoFocus resets the flag.
        if (isAutoFocus)
        {
            _SendFocusConfiguration("MANUAL");
            isAutoFocus = false;
        }

        string uri = string.Format(MOTOR_COMMAND_PATTERN, _cameraNum);
        string body = _SpecificToAbsMotorSpeedCmd(relZoomSpeed);
        _ExecutePut(uri, body);
    }

    protected override void ZoomOut(int relZoomSpeed)
    {
        if (isAutoFocus)
        {
            _SendFocusConfiguration("MANUAL");
            isAutoFocus = false;
        }

        // Negating the speed makes the same motor command zoom out, e.g. a speed of 5 is sent as
        // -5.
        relZoomSpeed = -1 * relZoomSpeed;
        string uri = string.Format(MOTOR_COMMAND_PATTERN, _cameraNum);
        string body = _SpecificToAbsMotorSpeedCmd(relZoomSpeed);
        _ExecutePut(uri, body);
    }

    public override void SetAutoFocus()
    {
        if (isAutoFocus)
        {
            return;
        }

        _SendFocusConfiguration("AUTO");

        isAutoFocus = true;
    }

    public override void MoveTo(Point loc, Size imgSize)
    {
        var point = _GetNormalizedCoordinates(loc, imgSize);
        string uri = string.Format(Position3DUrlFormat, _cameraNum);
        // A single point is sent as a zero-size box, with start and end both equal to it.
        _ExecutePut(uri, string.Format(Position3DBodyFormat, point.X, point.Y, point.X, point.Y));
    }

    public override void ShowRect(Rectangle rect, Size imgSize)
    {
        var leftTopCoord = _GetNormalizedCoordinates(rect.Location, imgSize);
        // The corner just past the rectangle, at X+Width and Y+Height, becomes the end point.
        var rightBottomPoint = _GetNormalizedCoordinates(new Point(rect.X + rect.Width, rect.Y + rect.Height), imgSize);

        string uri = string.Format(Position3DUrlFormat, _cameraNum);
        _ExecutePut(uri,
                    string.Format(Position3DBodyFormat, leftTopCoord.X, leftTopCoord.Y, rightBottomPoint.X,
                                  rightBottomPoint.Y));
    }

    public override void TurnOnWiper()
    {
        //<!--required, xs:string, ptz wipers: on, off, stop, start-->

        var uri = String.Format(AuxControlUrlFormat, _cameraNum);
        // The camera number also serves as the aux control id in the body.
        var body = String.Format(AuxControlBodyFormat, _cameraNum, "WIPER", "on");

        _ExecutePut(uri, body);
    }

    public override void TurnOffWiper()
    {
        var uri = String.Format(AuxControlUrlFormat, _cameraNum);
        var body = String.Format(AuxControlBodyFormat, _cameraNum, "WIPER", "off");

        _ExecutePut(uri, body);
    }


    /// <summary>
    /// Задаётся режим фокусировки камеры
    /// </summary>
    /// <param name="focusStyle"></param>
    private void _SendFocusConfiguration(string focusStyle)
    {
        var uri = String.Format(FocusConfigUrlFormat, _cameraNum);
        var body = String.Format(FocusConfigBodyFormat, focusStyle);

        _ExecutePut(uri, body);
    }


    /// <summary>
    /// Поддерживает ли камера функцию движения к указанной точке.
    /// </summary>
    /// <returns></returns>
    private bool _IsSupportPosition3D()
    {
        var capabilitiesUri = String.Format(CapabilitiesUrlFormat, _cameraNum);
        // The HttpHelper cast throws InvalidCastException unless the helper is a
        // CgiCommandExecutor.
        var result = CgiRequestExecutor.ExecuteGetRequest((CgiCommandExecutor)HttpHelper, ConParams, capabilitiesUri);
        return ParseSupportsPosition3D(result);
    }

    protected override PSIA_ISAPI_IpDeviceConnectionHelper CreateConnectionHelper()
    {
        return new IsapiConnectionHelper(ConParams, null);
    }

    internal static bool ParseSupportsPosition3D(string result)
    {
        // An empty or null reply means no support rather than an error.
        if (string.IsNullOrEmpty(result))
        {
            return false;
        }

        var doc = XDocument.Parse(result);

        if (doc.Root == null)
            throw new ParsingException("Ошибка при парсинге xml");

        // Child elements inherit the root's default namespace, so the lookup must include it; a
        // plain name would not find the element.
        XNamespace ns = doc.Root.GetDefaultNamespace();

        var isSupportNode = doc.Root.Element(ns + "isSupportPosition3D");
        if (isSupportNode == null)
        {
            return false;
        }

        var nodeValue = isSupportNode.Value;

        // bool.Parse accepts true or false in any case, with surrounding spaces; any other text,
        // such as 1, throws FormatException.
        var isSupport = bool.Parse(nodeValue);

        return isSupport;
    }

    /// <summary>
    /// Перевести координаты точки из осей экрана в оси камера
    /// </summary>
    /// <param name="loc"></param>
    /// <param name="imgSize"></param>
    /// <returns></returns>
    private static Point _GetNormalizedCoordinates(Point loc, Size imgSize)
    {
        // With a 640 by 480 image, pixel (320, 120) gives x = 127.5 and y = 255 - 63.75 = 191.25,
        // truncated to (127, 191); Y is inverted, so the top row maps to 255.
        var xMultiplier = (255f / imgSize.Width) * loc.X;
        var yMultiplier = 255f - (255f / imgSize.Height) * loc.Y;

        var coord = new Point((int)xMultiplier, (int)yMultiplier);

        return coord;
    }
}
