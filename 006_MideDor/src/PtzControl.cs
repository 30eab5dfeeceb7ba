/*
 * Drives an ISAPI PTZ head on top of the PSIA control. Reinitialisation reads the capabilities XML
 * to decide move-to and area-zoom support, then forces autofocus. Focus commands switch the device
 * to manual focus before sending. Move and zoom requests turn screen points into a 0–255 grid
 * posted as position3D. The autofocus flag lets AUTO and MANUAL be sent only when the mode
 * changes.
 */
using System.Drawing;
using System.Xml.Linq;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

internal class PtzControl : PsiaPtzControl
{

    #region ISAPI Requests

    /// <summary>
    /// Assumes the device starts in autofocus, which Reinitialization enforces by sending
    /// AUTO; manual focus commands flip it off once.
    /// </summary>
    protected bool autoFocusActive = true;

    /// <summary>
    /// Both placeholders take the same value, so the channel path fills the channel segment and the
    /// aux-control id.
    /// </summary>
    protected const string WiperAuxPath = "ISAPI/PTZCtrl/channels/{0}/auxcontrols/{0}";

    /// <summary>
    /// Fields are id, type and on/off status; the wiper methods fill the id with the channel path
    /// as well.
    /// </summary>
    protected const string WiperStatusXmlFormat = "<PTZAux><id>{0}</id><type>{1}</type><status>{2}</status></PTZAux>";

    protected const string FocusConfigPath = "/ISAPI/Image/channels/{0}/focusConfiguration";

    protected const string FocusConfigXmlFormat = "<FocusConfiguration><focusStyle>{0}</focusStyle></FocusConfiguration>";

    protected const string PtzCapabilitiesPath = "/ISAPI/PTZCtrl/channels/{0}/capabilities";

    protected const string Position3DPath = "/ISAPI/PTZCtrl/channels/{0}/position3D";

    /// <summary>
    /// Start and end points on the 0–255 grid; MoveTo sends the same point twice, ShowRect sends
    /// two corners.
    /// </summary>
    protected const string _PosXml = "<position3D><StartPoint><positionX>{0}</positionX><positionY>{1}</positionY></StartPoint><EndPoint><positionX>{2}</positionX><positionY>{3}</positionY></EndPoint></position3D>";

    #endregion

    public PtzControl(ConnectionParameters conParams) : base(conParams)
    {
    }

    protected override string PtzPath
    {
        get { return "/PTZCtrl"; }
    }

    public override void Reinitialization()
    {
        base.Reinitialization();

        Capabilities.AutoFocusSupports = true;
        // Move-to and area zoom both follow the device's isSupportPosition3D flag, fetched again
        // on each reinitialisation.
        Capabilities.AreaZoomSupports = Capabilities.MoveToSupports = GetPtzCapsAndCheckIfSupportsMoveTo();
        Capabilities.WipersControlSupports = true;

        // Forces autofocus on the device each time the control is reinitialised, without changing
        // the flag.
        SetAutoFocusInternal("AUTO");
    }

    protected override void FocusNearContinuous(int speed)
    {
        // Only the first manual focus command after autofocus switches the focus style; later ones
        // skip that extra request.
        if (autoFocusActive)
        {
            SetAutoFocusInternal("MANUAL");
            autoFocusActive = false;
        }

        var ptzCmdPatternStr = string.Format(FocusUrlFormat, PtzBaseUrl);

        var reqBodyStr = BuildFocusBody(speed);
        SendPtzRequest(ptzCmdPatternStr, reqBodyStr);
    }

    protected override void FocusFarContinuous(int speed)
    {
        if (autoFocusActive)
        {
            SetAutoFocusInternal("MANUAL");
            autoFocusActive = false;
        }

        // Far focus reuses the near-focus body with the speed negated, so speed 3 is sent as -3.
        speed = -1 * speed;
        var ptzCmdPatternStr = string.Format(FocusUrlFormat, PtzBaseUrl);

        var reqBodyStr = BuildFocusBody(speed);
        SendPtzRequest(ptzCmdPatternStr, reqBodyStr);

    }

    public override void SetAutoFocus()
    {
        // Returns without a request when the flag already says autofocus.
        if (autoFocusActive)
        {
            return;
        }
        SetAutoFocusInternal("AUTO");
        autoFocusActive = true;
    }

    public override void MoveTo(Point pt, Size elemRealSize)
    {
        var ptCalibrated = _CalibratePt(pt, elemRealSize);
        var ptzReqUrl = string.Format(Position3DPath, PtzBaseUrl);
        SendPtzRequest(ptzReqUrl, string.Format(_PosXml, ptCalibrated.X, ptCalibrated.Y, ptCalibrated.X,
            ptCalibrated.Y));
    }

    public override void ShowRect(Rectangle rect, Size parentControlSize)
    {
        Point ptCalibratedLoc = _CalibratePt(rect.Location, parentControlSize);
        // The end point is the rectangle's far corner, scaled with the same size as the start.
        Point ptCalibratedEnd = _CalibratePt(new Point(rect.X + rect.Width, rect.Y + rect.Height), parentControlSize);
        var ptzReqUrl = string.Format(Position3DPath, PtzBaseUrl);

        SendPtzRequest(ptzReqUrl, string.Format(_PosXml, ptCalibratedLoc.X, ptCalibratedLoc.Y,
            ptCalibratedEnd.X, ptCalibratedEnd.Y));

    }

    public override void TurnOnWiper()
    {
        var wiperUrl = string.Format(WiperAuxPath, PtzBaseUrl);
        var postBody = string.Format(WiperStatusXmlFormat, PtzBaseUrl, "WIPER", "on");
        SendPtzRequest(wiperUrl, postBody);
    }

    public override void TurnOffWiper()
    {
        var wiperUrl = string.Format(WiperAuxPath, PtzBaseUrl);
        var postBody = string.Format(WiperStatusXmlFormat, PtzBaseUrl, "WIPER", "off");
        SendPtzRequest(wiperUrl, postBody);
    }

    // The resolved PTZ channel and the request sender of the built PSIA base (as IsapiPtzControl.cs names them).
    private string PtzBaseUrl => ChannelPath;
    private void SendPtzRequest(string url, string body) => SendRequest(url, body);

    /// <summary>
    /// Posts only the focus style to the channel's focus configuration; callers keep the flag in
    /// step.
    /// </summary>
    private void SetAutoFocusInternal(string focusStyle)
    {
        var reqUrl = string.Format(FocusConfigPath, PtzBaseUrl);
        var xmlBody = string.Format(FocusConfigXmlFormat, focusStyle);

        SendPtzRequest(reqUrl, xmlBody);
    }

    private bool GetPtzCapsAndCheckIfSupportsMoveTo()
    {
        var reqUrl = string.Format(PtzCapabilitiesPath, PtzBaseUrl);
        // The raw response goes straight to the parser, so an empty result counts as no position3D
        // support.
        var resp = ExecuteGet(reqUrl);
        return ParsePosition3DSupport(resp);


    }

    protected override PsiaChannelProvider CreateClient()
    {
        return new IsapiBaseProvider(ConParams);
    }

    /// <summary>
    /// Returns false for an empty response or for a missing isSupportPosition3D element in the
    /// root's default namespace; malformed XML throws from XDocument.Parse.
    /// </summary>
    internal static bool ParsePosition3DSupport(string response)
    {
        if (string.IsNullOrEmpty(response))
        {
            return false;
        }

        var xDoc = XDocument.Parse(response);
        if (xDoc.Root == null)
        {
            throw new ParsingException("Ошибка при парсинге xml");
        }


        var ns = xDoc.Root.GetDefaultNamespace();

        var isAbsoluteHigh = xDoc.Root.Element(ns + "isSupportPosition3D");
        if (isAbsoluteHigh == null)
        {
            return false;
        }

        var absoluteHighStr = isAbsoluteHigh.Value;
        // bool.Parse accepts only true or false, ignoring case and surrounding whitespace; any
        // other text throws FormatException.
        var isAbsoluteHighBool = bool.Parse(absoluteHighStr);

        return isAbsoluteHighBool;
    }
    /// <summary>
    /// Scales x to 0–255 left to right and y to 255–0 top to bottom, truncating toward zero: in a
    /// 640x480 element, point (320,240) gives 255/640*320 = 127.5, truncated to 127, and 255 -
    /// 255/480*240 = 127.5, truncated to 127.
    /// </summary>
    private static Point _CalibratePt(Point pt, Size elemRealSize)
    {
        float ptReal1X;
        float ptReal1Y;
        const int maxX = 255;
        const int maxY = 255;
        ptReal1X = maxX/(float) elemRealSize.Width*pt.X;
        ptReal1Y = maxY - maxY/(float) elemRealSize.Height*pt.Y;
        var ptCalibrated = new Point((int) ptReal1X, (int) ptReal1Y);
        return ptCalibrated;
    }


}
