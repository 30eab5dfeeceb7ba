/*
 * Drives a camera's lens and pan/tilt over HTTP by posting small SOAP envelopes. Initialize
 * declares the supported capabilities and logs in once, keeping the Set-Cookie header, which every
 * later command carries. Each zoom, focus or move call builds its start envelope and also stores a
 * matching zero-valued envelope and its path, which Stop later sends. Stop does nothing until such
 * a command has been issued. Presets are run as device scripts.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml.Linq;
using System.Net;



using StreamHelpers;

using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

using BasicDevice = Basic.Device;

using BasicPtzEnums = Basic.Device.Ptz.Enums;
using System.Text;
using System.Xml;

namespace CameraStreaming
{
	internal class PelcoLensPtzControl : PtzControllerBase
	{
		/// <summary>
		/// Raw Set-Cookie value from Authenticate, attached to each command by SendCommand; null
		/// until Initialize has run.
		/// </summary>
		private string sessionCookie;
		/// <summary>
		/// The stored stop envelope and its path are overwritten by every lens or move command, so
		/// Stop halts only the most recent kind of motion.
		/// </summary>
		private string stopCommand;
		private string stopPath;

		/// <summary>
		/// Pan and tilt use separate mappers over these tables, both built with bounds 0 and 100;
		/// pan has three entries and tilt has two.
		/// </summary>
		private static readonly int[] PanSpeeds = new int[] { 3000, 6000, 9000 };
		private readonly SpeedMapper panSpeedMapper = new SpeedMapper(0, 100, PanSpeeds, true);
		private static readonly int[] TiltSpeeds = new int[] { 900, 1800 };
		private readonly SpeedMapper tiltSpeedMapper = new SpeedMapper(0, 100, TiltSpeeds, true);

		public PelcoLensPtzControl(ConnectionParameters a) : base(a)
		{
		}

		public override void Initialize()
		{
			Capabilities.ContiniousFocusSupports = (Capabilities.ManualFocusSupports = true);
			Capabilities.ZoomSupports = (Capabilities.ContiniousZoomSupports = true);
			Capabilities.HomePositionSupports = true;
			Capabilities.SupportedContiniousMoveDirections = (PanTiltDirection.MoveLeft | PanTiltDirection.MoveRight | PanTiltDirection.MoveUp | PanTiltDirection.MoveDown);
			Authenticate();
		}

		private void Authenticate()
		{
			RequestSettings a = new RequestSettings(ConnectionParams, "/auth/validate");
			// Login and password are URL-encoded into a form body sent to /auth/validate, and only
			// the response headers are read.
			WebRequestData b = new WebRequestData("username=" + WebUtility.UrlEncode(ConnectionParams.Login) + "&password=" + WebUtility.UrlEncode(ConnectionParams.Password));
			WebRequest r = WebRequestFactory.CreateGetRequest(a);
			Dictionary<string, string> dictionary = HttpHelper.PostAndGetHeaders(r, b);
			// A response without Set-Cookie makes Initialize throw, and no session is kept.
			if (!dictionary.ContainsKey("Set-Cookie"))
			{
				throw new NoNullAllowedException(sessionCookie);
			}
			sessionCookie = dictionary["Set-Cookie"];
		}

		public override string[] GetPresetNames()
		{
			// Names are fixed, not read from the camera. Index 0 is "Preset 1" and index 98 is
			// "Preset 99", which lines up with BuildPresetCommand, where index i runs script
			// PRESET(i+1).
			string[] array = new string[99];
			for (int i = 0; i < 99; i++)
			{
				array[i] = "Preset " + (i + 1).ToString();
			}
			return array;
		}

		protected override void ZoomIn(int a)
		{
			// The speed argument a is not passed on; only the direction reaches the command.
			string text = BuildLensCommand(BasicPtzEnums.PtzAction.ZoomTeleContinios);
			SendCommand("/control/LensControl-1", text);
		}

		protected override void ZoomOut(int a)
		{
			string text = BuildLensCommand(BasicPtzEnums.PtzAction.ZoomWideContinios);
			SendCommand("/control/LensControl-1", text);
		}

		public override void Stop()
		{
			// Calling Stop before any move, zoom or focus command leaves nothing to send, so it
			// returns.
			if (stopPath == null)
			{
				return;
			}
			SendCommand(stopPath, stopCommand);
		}

		protected override void FocusNear(int a)
		{
			string text = BuildLensCommand(BasicPtzEnums.PtzAction.FocusNearContinios);
			SendCommand("/control/LensControl-1", text);
		}

		protected override void FocusFar(int a)
		{
			string text = BuildLensCommand(BasicPtzEnums.PtzAction.FocusFarContinios);
			SendCommand("/control/LensControl-1", text);
		}

		protected override void Move(int a, int b)
		{
			// The pan and tilt values are reduced to one direction. Left and right send the pan
			// value a, up and down send the tilt value b, and any other direction sends nothing.
			BasicPtzEnums.PtzMoveDirection a2 = PtzDirectionHelper.GetDirection(a, b);
			switch (a2)
			{
			case BasicPtzEnums.PtzMoveDirection.Left:
				SendMove(BasicPtzEnums.PtzAction.MoveLeft, a);
				break;
			case BasicPtzEnums.PtzMoveDirection.Right:
				SendMove(BasicPtzEnums.PtzAction.MoveRight, a);
				break;
			case BasicPtzEnums.PtzMoveDirection.Up:
				SendMove(BasicPtzEnums.PtzAction.MoveUp, b);
				break;
			default:
				if (a2 == BasicPtzEnums.PtzMoveDirection.Down)
				{
					SendMove(BasicPtzEnums.PtzAction.MoveDown, b);
				}
				break;
			}
		}

		private void SendMove(BasicPtzEnums.PtzAction a, int b)
		{
			string text = BuildMoveCommand(a, b);
			SendCommand("/control/PositioningControl-1", text);
		}

		public override void RecallPreset(int a)
		{
			string text = BuildPresetCommand(a);
			SendCommand("/control/ScriptControl-1", text);
		}

		public override void GoHome()
		{
			// Home is preset index 29, which BuildPresetCommand sends as script PRESET30.
			RecallPreset(29);
		}

		private void SendCommand(string a, string b)
		{
			RequestSettings cgiRequest = new RequestSettings(ConnectionParams, a);
			// Every command carries the session cookie and is posted as text/xml.
			cgiRequest.SetCookie(sessionCookie);
			RequestSettings w = cgiRequest;
			WebRequestData q = new WebRequestData(b);
			q.SetContentType("text/xml");
			WebRequestData r = q;
			CameraUrlBuilder.Execute(HttpHelper, w, r);
		}

		private string BuildLensCommand(BasicPtzEnums.PtzAction a)
		{
			string b = "";
			string c = "";
			int r = 0;
			if (a == BasicPtzEnums.PtzAction.ZoomWideContinios || a == BasicPtzEnums.PtzAction.ZoomTeleContinios)
			{
				b = "Zoom";
				c = "inOut";
				// Zoom wide is 1 and tele is 2; focus near is 1 and far is 2. The 0 form is the
				// one stored for Stop.
				r = ((a == BasicPtzEnums.PtzAction.ZoomWideContinios) ? 1 : 2);
			}
			else if (a == BasicPtzEnums.PtzAction.FocusNearContinios || a == BasicPtzEnums.PtzAction.FocusFarContinios)
			{
				b = "Focus";
				c = "nearFar";
				r = ((a == BasicPtzEnums.PtzAction.FocusNearContinios) ? 1 : 2);
			}
			// An action other than the four zoom and focus ones would leave the element names
			// empty; only those four are passed here.
			XDocument a2 = CreateLensDocument(b, c, r);
			// The same request with value 0 is remembered as the stop envelope, together with the
			// lens path.
			stopCommand = ToXmlString(CreateLensDocument(b, c, 0));
			stopPath = "/control/LensControl-1";
			return ToXmlString(a2);
		}

		private string BuildMoveCommand(BasicPtzEnums.PtzAction a, int b)
		{
			string b2 = "";
			int a2;
			if (a == BasicPtzEnums.PtzAction.MoveLeft || a == BasicPtzEnums.PtzAction.MoveRight)
			{
				// The mapped value, not the raw 0 to 100 input, becomes the rotation element's
				// content.
				a2 = panSpeedMapper.Map(b);
			}
			else
			{
				a2 = tiltSpeedMapper.Map(b);
			}
			if (a == BasicPtzEnums.PtzAction.MoveLeft || a == BasicPtzEnums.PtzAction.MoveRight)
			{
				b2 = "x";
			}
			else if (a == BasicPtzEnums.PtzAction.MoveDown || a == BasicPtzEnums.PtzAction.MoveUp)
			{
				b2 = "y";
			}
			// Left and right set rotation on x, and up and down set it on y.
			XDocument b3 = CreateVelocityDocument(b2, a2);
			// A zero-velocity envelope on the same axis is saved as the stop command.
			stopCommand = ToXmlString(CreateVelocityDocument(b2, 0));
			stopPath = "/control/PositioningControl-1";
			return ToXmlString(b3);
		}

		private string BuildPresetCommand(int a)
		{
			XDocument a2 = CreateScriptDocument(a);
			return ToXmlString(a2);
		}

		private static XDocument CreateLensDocument(string a, string b, int c)
		{
			XNamespace xNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
			XNamespace xNamespace2 = "urn:schemas-pelco-com:service:LensControl:1";
			// Builds Envelope/Body/{service}:{a}/{b} holding c, and declares the prefixes s and
			// ns1 on the envelope so the serialized text uses them.
			return new XDocument(new object[1]
			{
				new XElement(xNamespace + "Envelope", new object[3]
				{
					new XAttribute(XNamespace.Xmlns + "s", "http://schemas.xmlsoap.org/soap/envelope/"),
					new XAttribute(XNamespace.Xmlns + "ns1", "urn:schemas-pelco-com:service:LensControl:1"),
					new XElement(xNamespace + "Body", new XElement(xNamespace2 + a, new XElement(b, c)))
				})
			});
		}

		/// <summary>
		/// The envelope has the same shape with a body of SetVelocity/velocity/rotation/{axis}
		/// holding the speed; the inner elements have no namespace.
		/// </summary>
		private static XDocument CreateVelocityDocument(string a, int b)
		{
			XNamespace xNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
			XNamespace xNamespace2 = "urn:schemas-pelco-com:service:PositioningControl:1";
			return new XDocument(new object[1]
			{
				new XElement(xNamespace + "Envelope", new object[3]
				{
					new XAttribute(XNamespace.Xmlns + "s", "http://schemas.xmlsoap.org/soap/envelope/"),
					new XAttribute(XNamespace.Xmlns + "ns1", "urn:schemas-pelco-com:service:PositioningControl:1"),
					new XElement(xNamespace + "Body", new XElement(xNamespace2 + "SetVelocity", new XElement("velocity", new XElement("rotation", new XElement(a, b)))))
				})
			});
		}

		private static XDocument CreateScriptDocument(int a)
		{
			XNamespace xNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
			XNamespace xNamespace2 = "urn:schemas-pelco-com:service:ScriptControl:1";
			// Preset index a becomes the script name PRESET followed by a+1, so index 0 runs
			// PRESET1.
			return new XDocument(new object[1]
			{
				new XElement(xNamespace + "Envelope", new object[3]
				{
					new XAttribute(XNamespace.Xmlns + "s", "http://schemas.xmlsoap.org/soap/envelope/"),
					new XAttribute(XNamespace.Xmlns + "ns1", "urn:schemas-pelco-com:service:ScriptControl:1"),
					new XElement(xNamespace + "Body", new XElement(xNamespace2 + "ExecuteScript", new XElement("scriptName", "PRESET" + (a + 1))))
				})
			});
		}

		private static string ToXmlString(XDocument a)
		{
			StringBuilder stringBuilder = new StringBuilder();
			// Output has no XML declaration and no indentation, so the request body is the bare
			// envelope; the Encoding setting has no effect on a StringBuilder target.
			XmlWriterSettings settings = new XmlWriterSettings
			{
				Encoding = Encoding.UTF8,
				Indent = false,
				OmitXmlDeclaration = true
			};
			XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, settings);
			a.WriteTo(xmlWriter);
			// Closing flushes the writer; reading the builder before this could return partial
			// text.
			xmlWriter.Close();
			return stringBuilder.ToString();
		}
	}
}
