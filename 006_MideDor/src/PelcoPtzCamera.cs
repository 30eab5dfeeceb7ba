/*
 * Drives the camera's lens and pan/tilt by posting SOAP envelopes over HTTP. Reinitialization
 * declares the supported features and logs in, and SendZoomCommand attaches the session cookie
 * from that login to every later command. Each zoom, focus or move builder also stores a matching
 * envelope with value 0 and its endpoint in _soppBody and _responPath, which Stop replays to halt
 * the last motion. Preset and home calls run a numbered script and leave that stop state
 * untouched.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.PTZ;
using System.Net;
using System.IO;
using Basic.Device.Ptz.Enums;
using System.Xml.Linq;
using System.Xml;

internal class PelcoPtzCamera : PtzDeviceBase
{
    private const string LensPath = "/control/LensControl-1";
    private const string PositionPath = "/control/PositioningControl-1";
    private const string ScriptPath = "/control/ScriptControl-1";

    /// <summary>
    /// Holds the Set-Cookie header value from Login; it is null until a login succeeds and is sent
    /// with every command.
    /// </summary>
    private string _cookiesStorage;
    /// <summary>
    /// Together with _responPath this is overwritten by each zoom, focus or move body builder, so
    /// Stop targets the most recent motion.
    /// </summary>
    private string _soppBody;
    private string _responPath;

    private const string _contentType = "text/xml";

    private readonly DiscreteValueMapper _xController = new DiscreteValueMapper(
        1,
        100,
        XSpeedSteps,
        true);

    private readonly DiscreteValueMapper _yController = new DiscreteValueMapper(
        1,
        100,
        YSpeedSteps,
        true);

    public PelcoPtzCamera(ConnectionParameters conParams)
		: base(conParams)
    {
    }

    public override void Reinitialization()
    {
        Capabilities.ContiniousFocusSupports = Capabilities.ManualFocusSupports = true;
        Capabilities.ZoomSupports = Capabilities.ContiniousZoomSupports = true;
        Capabilities.HomePositionSupports = true;
        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.Up | PanTiltDirection.Down | PanTiltDirection.Left | PanTiltDirection.Right;
        // Login runs last, after the capabilities are set, and must succeed before commands carry
        // a cookie.
        Login();
    }

    private void Login()
    {
        RequestSettings requestIo = new RequestSettings(ConParams, "/auth/validate");
        // Credentials go form-encoded and escaped, so a login or password may contain '&' or '='.
        WebRequestData bodyMessage = new WebRequestData(string.Format("username={0}&password={1}", WebUtility.UrlEncode(ConParams.Login), WebUtility.UrlEncode(ConParams.Password)));
        WebRequest request = WebRequestFactory.CreatePostRequest(requestIo);
        Dictionary<string, string> iprespAny = new Dictionary<string, string>();
        // After the call the dictionary is searched for Set-Cookie. If that key is absent an
        // exception is thrown and the stored cookie keeps its previous value.
        CgiExecutor.ExecuteText(request, bodyMessage, iprespAny);
        if (!iprespAny.ContainsKey("Set-Cookie"))
        {
            throw new NoNullAllowedException(_cookiesStorage);
        }
      
        _cookiesStorage = iprespAny["Set-Cookie"];
    }

    public override string[] GetPresetsNames()
    {
        // The list always has 99 names, with index 0 named Preset 1, matching SetPresetPosition,
        // which adds 1 to the index when building the script name.
        string[] presets = new string[99];
        for (int x = 0; x < 99; x++)
        {
            presets[x] = "Preset " + (x + 1);
        }
        return presets;
    }

    public override void ContiniousZoomIn(int speed)
    {
        // Builds an inOut value of 2 under Zoom; zoom out uses 1 and the stored stop envelope uses
        // 0.
        string soppBody = GenerateSoppString(PtzAction.ZoomIn);

        SendZoomCommand(LensPath, soppBody);
    }

    public override void ContiniousZoomOut(int speed)
    {
        string soppBody = GenerateSoppString(PtzAction.ZoomOut);

        SendZoomCommand(LensPath, soppBody);
    }

    public override void Stop()
    {
        // Nothing is sent until a zoom, focus or move has set a stop path.
        if (_responPath == null)
        {
            return;
        }
        SendZoomCommand(_responPath, _soppBody);
    }
    public override void ContiniousFocusFar(int speed)
    {
        // Focus far sends nearFar value 1 and focus near value 2, both to the lens endpoint.
        string soppBody = GenerateSoppString(PtzAction.FocusFar);

        SendZoomCommand(LensPath, soppBody);

    }

    public override void ContiniousFocusNear(int speed)
    {
        string soppBody = GenerateSoppString(PtzAction.FocusNear);

        SendZoomCommand(LensPath, soppBody);
    }

    public override void ContiniousMove(int speedX, int speedY)
    {
        // Only the four straight directions send a command, and any other direction result sends
        // nothing. Horizontal moves take speedX and vertical ones take speedY.
        var currentDirection = PtzCommandHelper.GetMoveDirection(speedX, speedY);

        if (currentDirection == PtzMoveDirection.Right)
        {
            SendMoveCommand(PtzAction.MoveRight, speedX);
        }
        else if (currentDirection == PtzMoveDirection.Left)
        {
            SendMoveCommand(PtzAction.MoveLeft, speedX);
        }
        else if (currentDirection == PtzMoveDirection.Up)
        {
            SendMoveCommand(PtzAction.MoveUp, speedY);
        }
        else if (currentDirection == PtzMoveDirection.Down)
        {
            SendMoveCommand(PtzAction.MoveDown, speedY);
        }
    }
    private void SendMoveCommand(PtzAction action, int speed)
    {
        string soppBody = GenerateSoppString(action, speed);
        // SendZoomCommand serves all endpoints; moves go to the positioning path.
        SendZoomCommand(PositionPath, soppBody);
    }
    public override void SetPresetPosition(int number)
    {
        string body = GenerateSetPresetBodyString(number);
        // Preset bodies do not touch the stop state, so a later Stop still resends whichever lens
        // or move stop was last built.
        SendZoomCommand(ScriptPath, body);
    }

    public override void MoveToHome()
    {
        // Home is preset index 29, which TransformSetPreset turns into the script name PRESET30.
        SetPresetPosition(29);
    }
    private void SendZoomCommand(string responPath, string soppBody)
    {

        RequestSettings RequestIo = new RequestSettings(ConParams, responPath);
        // Each request carries the login cookie, so Login must have run first.
        RequestIo.SetCookie(_cookiesStorage);

        WebRequestData binaryPostRequ = new WebRequestData(soppBody);
        binaryPostRequ.ContentType = _contentType;

        CgiExecutor.ExecuteText(WebRequestFactory.CreatePostRequest(RequestIo), binaryPostRequ);
    }

    private string GenerateSoppString(PtzAction action)
    {
        string firstStep = "";
        string innerElement = "";
        int direction = 0;
        if (action == PtzAction.ZoomIn || action == PtzAction.ZoomOut)
        {
            firstStep = "Zoom";
            innerElement = "inOut";
            // Direction codes are ZoomOut 1 and ZoomIn 2, and for focus FocusFar 1 and FocusNear
            // 2. Value 0 is used for the stop envelope built below.
            direction = action == PtzAction.ZoomOut ? 1 : 2;
        }
        else if (action == PtzAction.FocusFar || action == PtzAction.FocusNear)
        {
            firstStep = "Focus";
            innerElement = "nearFar";
            direction = action == PtzAction.FocusFar ? 1 : 2;
        }

        XDocument res = TransformAction(firstStep, innerElement, direction);
        // The stop body is the same element with 0, for example Zoom with inOut 0, and it is
        // stored together with the lens path before the command is returned.
        _soppBody = ConvertToString(TransformAction(firstStep, innerElement, 0));
        _responPath = LensPath;
        return ConvertToString(res);
    }

    private string GenerateSoppString(PtzAction action, int speed)
    {
        string innerElement = "";

        int direction;
        if (action == PtzAction.MoveLeft || action == PtzAction.MoveRight)
        {
            // Left and right use the x step table, up and down the y table; the mapped value is
            // written into the velocity rotation element.
            direction = _xController.MapInputToValue(speed);
        }
        else
        {
            direction = _yController.MapInputToValue(speed);
        }
        if (action == PtzAction.MoveLeft || action == PtzAction.MoveRight)
        {
            innerElement = "x";
        }
        else if (action == PtzAction.MoveDown || action == PtzAction.MoveUp)
        {
            innerElement = "y";
        }

        XDocument res = TransformAction(innerElement, direction);
        // Stop for a pan or tilt is a SetVelocity with the same axis at 0, sent to the positioning
        // path.
        _soppBody = ConvertToString(TransformAction(innerElement, 0));
        _responPath = PositionPath;
        return ConvertToString(res);
    }

    private string GenerateSetPresetBodyString(int number)
    {
        XDocument soppBodyDoc = TransformSetPreset(number);
        return ConvertToString(soppBodyDoc);
    }

    /// <summary>
    /// In the lens envelope the operation element is qualified by the lens service namespace, while
    /// the inner element has no namespace; ZoomIn yields Body/ns1:Zoom/inOut=2.
    /// </summary>
    private static XDocument TransformAction(string firstStep, string innerElement, int direction)
    {
        XNamespace _soapenv = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
        XNamespace _ns = XNamespace.Get("urn:schemas-pelco-com:service:LensControl:1");

        XDocument xrequest = new XDocument(
            new XElement(_soapenv + "Envelope",
               new XAttribute(XNamespace.Xmlns + "s", "http://schemas.xmlsoap.org/soap/envelope/"),
               new XAttribute(XNamespace.Xmlns + "ns1", "urn:schemas-pelco-com:service:LensControl:1"),
              new XElement(_soapenv + "Body",
                 new XElement(_ns + firstStep,
                    new XElement(innerElement, direction)))));

        return xrequest;
    }
    /// <summary>
    /// The positioning envelope nests SetVelocity, velocity, rotation and the axis element, and
    /// only SetVelocity carries the service namespace.
    /// </summary>
    private static XDocument TransformAction(string innerElement, int direction)
    {
        XNamespace _soapenv = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
        XNamespace _ns = XNamespace.Get("urn:schemas-pelco-com:service:PositioningControl:1");

        XDocument xrequest = new XDocument(
            new XElement(_soapenv + "Envelope",
               new XAttribute(XNamespace.Xmlns + "s", "http://schemas.xmlsoap.org/soap/envelope/"),
               new XAttribute(XNamespace.Xmlns + "ns1", "urn:schemas-pelco-com:service:PositioningControl:1"),
              new XElement(_soapenv + "Body",
                 new XElement(_ns + "SetVelocity",
                    new XElement("velocity",
                       new XElement("rotation",
                           new XElement(innerElement, direction)))))));

        return xrequest;
    }

    /// <summary>
    /// The parameter is a preset index: index 0 becomes script PRESET1 and 29 becomes PRESET30.
    /// </summary>
    private static XDocument TransformSetPreset(int direction)
    {
        XNamespace _soapenv = XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/");
        XNamespace _ns = XNamespace.Get("urn:schemas-pelco-com:service:ScriptControl:1");

        XDocument xrequest = new XDocument(
            new XElement(_soapenv + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", "http://schemas.xmlsoap.org/soap/envelope/"),
                new XAttribute(XNamespace.Xmlns + "ns1", "urn:schemas-pelco-com:service:ScriptControl:1"),
               new XElement(_soapenv + "Body",
                  new XElement(_ns + "ExecuteScript",
                     new XElement("scriptName", "PRESET" + (direction + 1))))));

        return xrequest;
    }

    /// <summary>
    /// Serializes without an XML declaration or indentation. Close flushes the writer; without it
    /// the builder could still be empty.
    /// </summary>
    private static string ConvertToString(XDocument soppBody)
    {
        StringBuilder output = new StringBuilder();
        XmlWriterSettings settings = new XmlWriterSettings
        {
            Encoding = Encoding.UTF8,
            Indent = false,
            OmitXmlDeclaration = true
        };
        XmlWriter xw = XmlWriter.Create(output, settings);
        soppBody.WriteTo(xw);
        xw.Close();
        return output.ToString();
    }

    /// <summary>
    /// These step tables are read only by the two mapper initializers. Being static, they exist
    /// before any instance field initializer reads them, even though they are declared last.
    /// </summary>
    private static readonly int[] XSpeedSteps = new int[] { 3000, 6000, 9000 };
    private static readonly int[] YSpeedSteps = new int[] { 900, 1800 };
}
