/*
 * Drives a camera's lens, pan/tilt and preset scripts by posting SOAP envelopes as text/xml to
 * three control paths. InitializeCapabilities sets the capability flags and then logs in, storing
 * the Set-Cookie header that every later SendCommand attaches, so it must run before any command.
 * Each lens or move builder serializes two envelopes: the command it returns and a matching
 * zero-value stop envelope, which it saves with its path. Stop replays the saved envelope, so it
 * halts whichever lens or move action was built most recently.
 */
using Gardalor;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.Ptz.Enums;
using Basic.Protocols.Http;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

class SoapPtzController : PtzControllerBase
{
	private const string LensControlPath = "/control/LensControl-1";
	private const string PositioningControlPath = "/control/PositioningControl-1";
	private const string ScriptControlPath = "/control/ScriptControl-1";
	/// <summary>
	/// The stop fields stay null until the first lens or move command is built, and each later
	/// build overwrites both.
	/// </summary>
	private string _cookie; private string _stopCommand; private string _stopCommandPath;
	private const string XmlContentType = "text/xml";
	public SoapPtzController(ConnectionParameters conParams) : base(conParams) { }

	public override void InitializeCapabilities()
	{
		PtzCapabilities2.ContiniousFocusSupports = PtzCapabilities2.ManualFocusSupports = true;
		PtzCapabilities2.ZoomSupports = PtzCapabilities2.ContiniousZoomSupports = true;
		PtzCapabilities2.HomePositionSupports = true;
		PtzCapabilities2.SupportedContiniousMoveDirections = PanTiltDirection.All;
		// Authenticate runs last and throws when the reply has no Set-Cookie header, so the
		// capability flags are already set even if login fails.
		Authenticate();
	}

	private void Authenticate()
	{
		const string a = "/auth/validate";
		var b = new CgiRequest2(ConParams, a);
		var c = string.Format("username={0}&password={1}", WebUtility.UrlEncode(ConParams.Login), WebUtility.UrlEncode(ConParams.Password));
		var d = new RequestBody(c);
		var e = WebRequestFactory.CreatePostRequest(b);
		var f = HttpCommandSender.GetResponseHeaders(e, d);
		if (!f.ContainsKey("Set-Cookie")) { throw new NoNullAllowedException(_cookie); }
		// The whole header value is kept and sent unchanged as the cookie on every command.
		_cookie = f["Set-Cookie"];
	}

	public override string[] GetPresetsNames()
	{
		// Index i is named "Preset i+1", which matches the "PRESET" + (a + 1) script name built
		// for the same index.
		var a = new string[99];
		for (var i = 0; i < 99; i++) { a[i] = "Preset " + (i + 1); } return a;
	}

	protected override void ZoomTeleStart(int a)
	{
		var b = BuildLensCommand(PtzAction.ZoomIn);
		SendCommand(LensControlPath, b);
	}

	protected override void ZoomWideStart(int a)
	{
		var b = BuildLensCommand(PtzAction.ZoomOut);
		SendCommand(LensControlPath, b);
	}

	/// <summary>
	/// Before any lens or move command Stop sends nothing; preset and home calls never change the
	/// saved stop envelope.
	/// </summary>
	public override void Stop() { if (_stopCommandPath == null) { return; } SendCommand(_stopCommandPath, _stopCommand); }

	protected override void FocusFarStart(int a)
	{
		var b = BuildLensCommand(PtzAction.FocusFar);
		SendCommand(LensControlPath, b);
	}

	protected override void FocusNearStart(int a)
	{
		var b = BuildLensCommand(PtzAction.FocusNear);
		SendCommand(LensControlPath, b);
	}

	protected override void PanTiltStart(int a, int b)
	{
		// Only the four pure directions send a command: pan uses the horizontal value and tilt the
		// vertical one, and any other resolved direction sends nothing.
		var c = PtzDirectionResolver2.Resolve(a, b);
		if (c == PtzMoveDirection.Left) { Move(PtzAction.PanMoveLeft, a); return; }
		if (c == PtzMoveDirection.Right) { Move(PtzAction.PanMoveRight, a); return; }
		if (c == PtzMoveDirection.Down) { Move(PtzAction.TiltMoveDown, b); return; }
		if (c == PtzMoveDirection.Up) { Move(PtzAction.TiltMoveUp, b); }
	}

	private void Move(PtzAction a, int b)
	{
		var c = BuildMoveCommand(a, b);
		SendCommand(PositioningControlPath, c);
	}

	public override void SetPresetPosition(int a)
	{
		var b = BuildPresetCommand(a); SendCommand(ScriptControlPath, b);
	}

	/// <summary>
	/// Index 29 runs the script named "PRESET30".
	/// </summary>
	public override void MoveToHome() => SetPresetPosition(29);

	private void SendCommand(string a, string b)
	{
		var c = new CgiRequest2(ConParams, a);
		c.SetCookie(_cookie);
		var d = new RequestBody(b);
		d.SetContentType(XmlContentType);
		HttpRequestHelper.ExecutePostRequest(HttpCommandSender, c, d);
	}

	private string BuildLensCommand(PtzAction a)
	{
		var b = string.Empty; var c = string.Empty; var d = 0;
		if (a == PtzAction.ZoomIn || a == PtzAction.ZoomOut)
		{
			b = "Zoom"; c = "inOut";
			// Zoom out writes 1 and zoom in 2, focus far writes 1 and focus near 2, and the saved
			// stop envelope writes 0 under the same element names.
			d = a == PtzAction.ZoomOut ? 1 : 2;
		}
		else if (a == PtzAction.FocusFar || a == PtzAction.FocusNear)
		{
			b = "Focus"; c = "nearFar";
			d = a == PtzAction.FocusFar ? 1 : 2;
		}
		var e = CreateLensEnvelope(b, c, d);

		_stopCommand = Serialize(CreateLensEnvelope(b, c, 0));
		_stopCommandPath = LensControlPath;
		return Serialize(e);
	}

	private string BuildMoveCommand(PtzAction a, int b)
	{
		var c = string.Empty;

		int d;
		// Pan speeds come from the pan mapper and tilt speeds from the tilt mapper, each built
		// with bounds 0 and 100 over its own speed table.
		if (a == PtzAction.PanMoveLeft || a == PtzAction.PanMoveRight) { d = _panSpeedMapper.MapSpeed(b); }
		else { d = _tiltSpeedMapper.MapSpeed(b); }

		// Pan moves set the "x" rotation element and tilt moves the "y" element, and the stop
		// envelope writes 0 to that same axis.
		if (a == PtzAction.PanMoveLeft || a== PtzAction.PanMoveRight) { c = "x"; }
		else if (a == PtzAction.TiltMoveDown || a == PtzAction.TiltMoveUp) { c = "y"; }

		var e = CreateVelocityEnvelope(c, d);
		_stopCommand = Serialize(CreateVelocityEnvelope(c, 0));
		_stopCommandPath = PositioningControlPath;
		return Serialize(e);
	}

	private string BuildPresetCommand(int a)
	{
		var b = CreateScriptEnvelope(a);
		return Serialize(b);
	}

	private static XDocument CreateLensEnvelope(string a, string b, int c)
	{
		XNamespace d = "http://schemas.xmlsoap.org/soap/envelope/";
		XNamespace e = "urn:schemas-pelco-com:service:LensControl:1";

		// The ns1 prefix is bound to the service namespace, so the action element is written as
		// ns1:action inside the SOAP body, while its child element has no namespace.
		var f = new XDocument(new XElement(d + "Envelope", new XAttribute(XNamespace.Xmlns + "s", "http://schemas.xmlsoap.org/soap/envelope/"), new XAttribute(XNamespace.Xmlns + "ns1", e), new XElement(d + "Body", new XElement(e + a, new XElement(b, c)))));
		return f;
	}

	private static readonly int[] PanSpeeds = new int[] { 3000, 6000, 9000 };
	private readonly PtzSpeedMapper _panSpeedMapper = new PtzSpeedMapper(0, 100, PanSpeeds, true);

	private static XDocument CreateVelocityEnvelope(string a, int b)
	{
		XNamespace c = "http://schemas.xmlsoap.org/soap/envelope/";
		XNamespace d = "urn:schemas-pelco-com:service:PositioningControl:1";

		var e = new XDocument(new XElement(c + "Envelope", new XAttribute(XNamespace.Xmlns + "s", "http://schemas.xmlsoap.org/soap/envelope/"), new XAttribute(XNamespace.Xmlns + "ns1", d), new XElement(c + "Body", new XElement(d + "SetVelocity", new XElement("velocity", new XElement("rotation", new XElement(a, b)))))));
		return e;
	}

	private static readonly int[] TiltSpeeds = new int[] { 900, 1800 };
	private readonly PtzSpeedMapper _tiltSpeedMapper = new PtzSpeedMapper(0, 100, TiltSpeeds, true);

	private static XDocument CreateScriptEnvelope(int a)
	{
		XNamespace b = "http://schemas.xmlsoap.org/soap/envelope/";
		XNamespace c = "urn:schemas-pelco-com:service:ScriptControl:1";

		// Produces Body/ns1:ExecuteScript/scriptName, where index 0 gives "PRESET1".
		var d = new XDocument
		(
			new XElement
			(
				b + "Envelope",
				new XAttribute(XNamespace.Xmlns + "s", "http://schemas.xmlsoap.org/soap/envelope/"),
				new XAttribute(XNamespace.Xmlns + "ns1", c),
				new XElement
				(
					b + "Body",
					new XElement(c + "ExecuteScript", new XElement("scriptName", "PRESET" + (a + 1)))
				)
			)
		);
		return d;
	}

	private static string Serialize(XDocument a)
	{
		var b = new StringBuilder();
		var c = new XmlWriterSettings()
		{
			Encoding = Encoding.UTF8,
			Indent = false,
			OmitXmlDeclaration = true
		};

		var d = XmlWriter.Create(b, c);
		// Close flushes the writer's buffered output into the builder, so reading the builder
		// before Close could return incomplete XML; with the declaration omitted, the posted body
		// starts at the Envelope element.
		a.WriteTo(d); d.Close(); return b.ToString();
	}
}
