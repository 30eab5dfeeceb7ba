/*
 * Drives pan, tilt, zoom, focus, wiper, infrared and backlight functions of a camera over HTTP, on
 * top of PsiaPtzControl. It builds fixed URLs and XML bodies and sends them with PUT through the
 * inherited request helpers. Reinitialization should run first: it queries the channel
 * capabilities for 3D positioning, sets the capability flags that callers read, and puts focus
 * into AUTO. MoveTo and ShowRect first map frame pixels into a 0–PositionScale grid with
 * ConvertToPosition, then send them to the position3D endpoint. Continuous focus switches the
 * device to MANUAL focus once, guarded by ManualModePending.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Gardalor.IpDevices.AuxCommands;
using Gardalor.IpDevices.ObjectDetection;
using Gardalor.IpDevices.PtzControl;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Exceptions;
using DevCon.Tmp.Foundation.Net;
using DevCon.Tmp.Foundation.Net.Cgi.Xpath;
using DevCon.Tmp.Foundation.Net.DigestAuth;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MideDor.DevCon.PSIA.Archive;
using RequestContent = WebRequestData;

internal class IsapiPtzControl : PsiaPtzControl //PtzDeviceBase
{
    #region constructors

    public IsapiPtzControl(ConnectionParameters conParams)
        : base(conParams)
    {

    }

    public IsapiPtzControl(
        ConnectionParameters conParams, CgiCommandExecutor cgiCommandExecutor
        )
        : base(conParams, cgiCommandExecutor)
    {

    }

    #endregion //constructors

    #region properties

    /// <summary>
    /// Upper bound of the coordinate grid used by ConvertToPosition; overriding it rescales every
    /// MoveTo and ShowRect target.
    /// </summary>
    protected virtual int PositionScale
    {
        get
        {
            return 255;
        }
    }

    /// <summary>
    /// Path segment the base class uses when it builds its PTZ URLs.
    /// </summary>
    protected override string PtzPath { get { return "/PTZCtrl"; } }

    /// <summary>
    /// Typed view of the inherited Capabilities, used to set the flags in Reinitialization.
    /// </summary>
    private Gardalor.IpDevices.PTZ.PtzCapabilities PtzCapabilities2 => Capabilities;
    /// <summary>
    /// Casts the executor given to the base to CgiWebClient; if it is any other type, every request
    /// that goes through this property throws InvalidCastException.
    /// </summary>
    private CgiWebClient HttpCommandSender => (CgiWebClient)CgiExecutor;

    #endregion //properties

    #region methods

    /// <summary>
    /// Runs the base setup first and then overwrites the capability flags. Only area zoom and
    /// move-to depend on the device, through a blocking GET of the capabilities document; the other
    /// flags are set to true. It ends by sending a focus-style request, so the device must be
    /// reachable when this runs.
    /// </summary>
    public override void Reinitialization()
    {
        base.Reinitialization();

        PtzCapabilities2.AutoFocusSupports = true;

        PtzCapabilities2.AreaZoomSupports = PtzCapabilities2.MoveToSupports =
            IsPosition3DSupported();

        PtzCapabilities2.WipersControlSupports = true;

        PtzCapabilities2.NightModeSupports = true;

        PtzCapabilities2.InfraredLightSupports = true;

        PtzCapabilities2.SetRelativePositionSupports = true;

        PtzCapabilities2.ManualFocusSupports = true;

        //By default set focus mode as "AUTO".
        SetFocusStyle("AUTO");
    }

    /// <summary>
    /// On the first continuous near-focus after construction, switches the focus style to MANUAL
    /// and clears ManualModePending so later calls skip that request; speed goes to BuildFocusBody
    /// unchanged.
    /// </summary>
    protected override void FocusNearContinuous(int speed)
    {
        if (ManualModePending)
        {
            SetFocusStyle("MANUAL");
            ManualModePending = false;
        }

        String url = String.Format(
            FocusUrlFormat, ChannelPath
            );

        String body = BuildFocusBody(speed);

        SendRequest(url, body);
    }

    /// <summary>
    /// Uses the same one-time MANUAL switch as FocusNearContinuous; direction is carried by the
    /// sign, so a speed of 30 is sent as -30.
    /// </summary>
    protected override void FocusFarContinuous(int speed)
    {
        if (ManualModePending)
        {
            SetFocusStyle("MANUAL");
            ManualModePending = false;
        }

        speed = -1 * speed;

        String url = String.Format(
            FocusUrlFormat, ChannelPath
            );

        String body = BuildFocusBody(speed);

        SendRequest(url, body);
    }

    /// <summary>
    /// Enables zone autofocus with a single fixed region, sending the whole XML body as written;
    /// the channel is fixed in the path rather than taken from ChannelPath.
    /// </summary>
    public override void SetAutoFocus()
    {
        CgiRequest2 request = new CgiRequest2(
            ConParams, "/CGI/Image/channels/1/ZoneAf/template/255/type/0"
            );

        String data = @"<ZoneAf><enabled>true</enabled><ZoneAfRegionList><ZoneAfRegion><id>1</id><RegionCoordinatesList><RegionCoordinates><leftpositionX>37</leftpositionX><leftpositionY>90</leftpositionY><rightpositionX>9956</rightpositionX><rightpositionY>9956</rightpositionY></RegionCoordinates></RegionCoordinatesList></ZoneAfRegion></ZoneAfRegionList></ZoneAf>";

        RequestContent content = new RequestContent(data);

        HttpRequestHelper.ExecutePutRequest(
            HttpCommandSender, request, content);
    }

    /// <summary>
    /// Sends the same converted point as both the start and the end of the position3D box, so the
    /// device receives a box of zero size at that point.
    /// </summary>
    public override void MoveTo(Point point, Size frameSize)
    {
        Point position = ConvertToPosition(
            point, frameSize
            );

        String url = String.Format(
            Position3DUrl,
            ChannelPath
            );

        SendRequest(
            url,
            String.Format(
                Position3DXmlFormat,
                position.X, position.Y, position.X, position.Y
                )
            );
    }

    /// <summary>
    /// Maps the top-left and bottom-right corners separately; because ConvertToPosition flips Y,
    /// start.Y is larger than end.Y for any rectangle with positive height.
    /// </summary>
    public override void ShowRect(Rectangle rect, Size frameSize)
    {
        Point start = ConvertToPosition(
            rect.Location, frameSize
            );

        Point end = ConvertToPosition(
            new Point(
                rect.X + rect.Width, rect.Y + rect.Height
                ),
            frameSize
            );

        String url = String.Format(
            Position3DUrl,
            ChannelPath
            );

        SendRequest(
            url,
            String.Format(
                Position3DXmlFormat,
                start.X, start.Y, end.X, end.Y
                )
            );
    }

    /// <summary>
    /// ChannelPath fills both placeholders of AuxControlUrlFormat and the id in
    /// WiperStatusXmlFormat, so the auxiliary id sent always equals the channel value.
    /// </summary>
    public override void TurnOnWiper()
    {
        String url = String.Format(
            AuxControlUrlFormat,
            ChannelPath
            );

        String body = String.Format(
            WiperStatusXmlFormat,
            ChannelPath,
            "WIPER",
            "on"
            );

        SendRequest(url, body);
    }

    /// <summary>
    /// Differs from TurnOnWiper only in the status value off.
    /// </summary>
    public override void TurnOffWiper()
    {
        String url = String.Format(
            AuxControlUrlFormat,
            ChannelPath
            );

        String body = String.Format(
            WiperStatusXmlFormat,
            ChannelPath,
            "WIPER",
            "off"
            );

        SendRequest(url, body);
    }

    /// <summary>
    /// Step zoom goes through the continuous zoom path, with step passed as its argument.
    /// </summary>
    public override void StepZoomIn(int step)
    {
        ZoomInContinuous(step);
    }

    public override void StepZoomOut(int step)
    {
        ZoomOutContinuous(step);
    }

    /// <summary>
    /// Sends a fixed focus value of 100 on channel 1 and then a focus of 0 through StopFocus
    /// straight away.
    /// </summary>
    public override void FocusFar(int speed)
    {
        CgiRequest2 request = new CgiRequest2(
            ConParams, "/ISAPI/System/Video/inputs/channels/1/focus"
            );

        RequestContent content = new RequestContent(
            "<FocusData><focus>100</focus></FocusData>"
            );

        HttpRequestHelper.ExecutePutRequest(
            HttpCommandSender, request, content
            );

        StopFocus();
    }

    /// <summary>
    /// Mirrors FocusFar with a focus value of -100, followed by the same StopFocus.
    /// </summary>
    public override void FocusNear(int speed)
    {
        CgiRequest2 request = new CgiRequest2(
            ConParams, "/ISAPI/System/Video/inputs/channels/1/focus"
            );

        RequestContent content = new RequestContent(
            "<FocusData><focus>-100</focus></FocusData>"
            );

        HttpRequestHelper.ExecutePutRequest(
            HttpCommandSender, request, content
            );

        StopFocus();
    }

    /// <summary>
    /// Switches the day/night setting to night through SetInfraredMode; TurnOffInfraredLight sends
    /// day.
    /// </summary>
    public override void TurnOnInfraredLight()
    {
        SetInfraredMode("night");
    }

    public override void TurnOffInfraredLight()
    {
        SetInfraredMode("day");
    }

    /// <summary>
    /// Both backlight methods go through SetLightSuppression, which fixes the strength at 100.
    /// </summary>
    public override void TurnOnBackLightMode()
    {
        SetLightSuppression(true);
    }

    public override void TurnOffBackLightMode()
    {
        SetLightSuppression(false);
    }
    /// <summary>
    /// Sends the start request built from the signs of the arguments, then right after it returns a
    /// zero pan, tilt and zoom PUT to the same endpoint, so the camera moves only in the time
    /// between the two requests.
    /// </summary>
    public void ContinuousMove(Int32 pan, Int32 tilt, Double zoom)
    {
        StartContinuousMove(pan, tilt, zoom);

        CgiRequest2 request = new CgiRequest2(
            ConParams, "/ISAPI/PTZCtrl/channels/1/continuous"
            );

        /*
            '0' works as a switcher-off in this case. 
            We should call this method to stop movement at once.
        */
        RequestContent stopContent = new RequestContent(
            "<PTZData><pan>0</pan><tilt>0</tilt><zoom>0</zoom></PTZData>"
            );

        HttpRequestHelper.ExecutePutRequest(
            HttpCommandSender, request, stopContent
            );
    }

    /// <summary>
    /// Scales a frame pixel into the 0–PositionScale grid with Y inverted, so the top edge maps to
    /// the maximum; the int cast truncates fractions. With a 640x480 frame and point (320,120): x =
    /// 255/640*320 = 127.5 → 127, and y = 255 - 255/480*120 = 191.25 → 191. Frame width and height
    /// must be non-zero.
    /// </summary>
    protected Point ConvertToPosition(Point point, Size frameSize)
    {
        float x =
            (float)PositionScale / (float)frameSize.Width * point.X;

        float y =
            PositionScale - (float)PositionScale / frameSize.Height * point.Y;

        Point result = new Point((int)x, (int)y);

        return result;
    }

    /// <summary>
    /// Writes focus 0 to stop the focus motion that FocusFar or FocusNear started.
    /// </summary>
    private void StopFocus()
    {
        CgiRequest2 request = new CgiRequest2(
            ConParams, "/ISAPI/System/Video/inputs/channels/1/focus"
            );

        RequestContent content = new RequestContent(
            "<FocusData><focus>0</focus></FocusData>"
            );

        HttpRequestHelper.ExecutePutRequest(
            HttpCommandSender, request, content
            );
    }

    /// <summary>
    /// Only the sign of each argument matters: a non-zero pan or tilt becomes ±50 and zero stays 0,
    /// while zoom counts as zero when its magnitude is under 0.1. For pan=-7, tilt=0, zoom=0.3 the
    /// body carries pan -50, tilt 0 and zoom 50.
    /// </summary>
    private void StartContinuousMove(Int32 pan, Int32 tilt, Double zoom)
    {
        // 'Pan' and 'tilt' accept a value from the range [-100, 100].
        Int32 panValue = pan < 0 ? -50 : 50;
        if (pan == 0)
            panValue = 0;

        Int32 tiltValue = tilt < 0 ? -50 : 50;
        if (tilt == 0)
            tiltValue = 0;

        // Zooming accepts value from the range [-100, 100]. '50' is good.
        Int32 zoomValue = zoom < 0 ? -50 : 50;
        if (Math.Abs(zoom) < 0.1)
            zoomValue = 0;

        CgiRequest2 request = new CgiRequest2(
             ConParams, "/ISAPI/PTZCtrl/channels/1/continuous"
             );

        RequestContent content = new RequestContent(
            string.Format("<PTZData><pan>{0}</pan><tilt>{1}</tilt><zoom>{2}</zoom></PTZData>", panValue, tiltValue, zoomValue)
            );

        HttpRequestHelper.ExecutePutRequest(
            HttpCommandSender, request, content
            );
    }

    /// <summary>
    /// Inserts mode into the irLight body unescaped; the callers in this class pass night or day.
    /// </summary>
    private void SetInfraredMode(String mode)
    {
        CgiRequest2 request = new CgiRequest2(
            ConParams, "/CGI/Image/channels/1/irLight"
            );

        RequestContent content = new RequestContent(
            String.Format("<IrLight><type>dayNight</type><mode>{0}</mode></IrLight>", mode)
            );

        HttpRequestHelper.ExecutePutRequest(
            HttpCommandSender, request, content
            );
    }

    /// <summary>
    /// Boolean.ToString gives True or False, so the value is lower-cased to the XML literals true
    /// or false.
    /// </summary>
    private void SetLightSuppression(Boolean enabled)
    {
        CgiRequest2 request = new CgiRequest2(
            ConParams, "/CGI/Image/channels/1/lightSuppression/template/255"
            );

        RequestContent content = new RequestContent(
            String.Format(
                "<LightSuppression><enabled>{0}</enabled><lightSuppressionStrength>100</lightSuppressionStrength></LightSuppression>",
                enabled.ToString().ToLower()
                )
            );

        HttpRequestHelper.ExecutePutRequest(
            HttpCommandSender, request, content
            );
    }

    /// <summary>
    /// Writes the focus style to the channel's focusConfiguration; this class uses AUTO and MANUAL.
    /// </summary>
    private void SetFocusStyle(String style)
    {
        String url = String.Format(
            FocusConfigUrlFormat,
            ChannelPath
            );

        String body = String.Format(
            FocusStyleXmlFormat,
            style
            );

        SendRequest(url, body);
    }

    /// <summary>
    /// Fetches the channel PTZ capabilities with a GET and reads isSupportPosition3D from them;
    /// nothing is caught here, so failures reach Reinitialization.
    /// </summary>
    private Boolean IsPosition3DSupported()
    {
        String url = String.Format(
            PtzCapabilitiesUrl,
            ChannelPath
            );

        String response = HttpRequestExecutor.ExecuteGetRequest(
            HttpCommandSender, ConParams, url
            );

        return ParsePosition3DSupport(response);
    }

    /// <summary>
    /// Supplies the channel provider the base class uses, built with a null second argument.
    /// </summary>
    protected override PsiaChannelProvider CreateClient()
    {
        return new IsapiBaseProvider(
            ConParams, null
            );
    }

    /// <summary>
    /// Returns false for a null or empty response, or when the root has no isSupportPosition3D
    /// child. The element is looked up only directly under the root and in the root's default
    /// namespace. Its text goes to Boolean.Parse, which accepts true or false in any letter case
    /// with surrounding whitespace and throws FormatException for anything else; malformed XML
    /// makes XDocument.Parse throw.
    /// </summary>
    internal static Boolean ParsePosition3DSupport(String xml)
    {
        if (String.IsNullOrEmpty(xml))
        {
            return false;
        }

        XDocument document = XDocument.Parse(xml);

        if (document.Root == null)
        {
            throw new ParsingException("Ошибка при парсинге xml");
        }

        XNamespace ns = document.Root.GetDefaultNamespace();

        XElement element = document.Root.Element(ns + "isSupportPosition3D");

        if (element == null)
        {
            return false;
        }

        String value = element.Value;

        Boolean result = Boolean.Parse(value);

        return result;
    }

    #endregion //methods

    #region constants

    protected const String AuxControlUrlFormat = "ISAPI/PTZCtrl/channels/{0}/auxcontrols/{0}";

    protected const String WiperStatusXmlFormat =
        @"<PTZAux><id>{0}</id><type>{1}</type><status>{2}</status></PTZAux>";

    protected const String FocusConfigUrlFormat = "/ISAPI/Image/channels/{0}/focusConfiguration";
    protected const String FocusStyleXmlFormat = @"<FocusConfiguration><focusStyle>{0}</focusStyle></FocusConfiguration>";

    protected const String PtzCapabilitiesUrl = "/ISAPI/PTZCtrl/channels/{0}/capabilities";

    protected const String Position3DUrl = "/ISAPI/PTZCtrl/channels/{0}/position3D";

    protected const String Position3DXmlFormat = @"<position3D><StartPoint><positionX>{0}</positionX><positionY>{1}</positionY></StartPoint><EndPoint><positionX>{2}</positionX><positionY>{3}</positionY></EndPoint></position3D>";

    #endregion //constants

    /// <summary>
    /// Starts true so the first continuous focus after construction sends MANUAL; only the
    /// continuous focus methods clear it.
    /// </summary>
    protected bool ManualModePending = true;
}
