using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Gardalor.RealTimeFrameProviding;
using MideDor.OnvifPtz;

/// <summary>
/// An ONVIF PTZ session of a camera (OnvifPtzController's): the device's service addresses and its first media profile
/// (with its video source) are read once, then presets, home, continuous pan/tilt and zoom go to the PTZ service and
/// focus to the imaging service, as SOAP 1.2 requests with the channel's credentials (WS-Security UsernameToken).
/// Speeds are percentages, sent as -1..1 velocities.
/// </summary>
internal class PtzSession : OnvifCameraBase
{
    private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
    private static readonly XNamespace Tt = "http://www.onvif.org/ver10/schema";
    private const string Tds = "http://www.onvif.org/ver10/device/wsdl";
    private const string Trt = "http://www.onvif.org/ver10/media/wsdl";
    private const string Tptz = "http://www.onvif.org/ver20/ptz/wsdl";
    private const string Timg = "http://www.onvif.org/ver20/imaging/wsdl";

    private string _profileToken;
    private string _videoSourceToken;

    public bool ManualFocusSupports { get; private set; }
    public bool AutoFocusSupports { get; private set; }
    public bool AutoFocusIsEnabled { get; private set; }

    public PtzSession(ConnectionParameters conParams, SubStreamParameters[] subParams, bool isAlternativeStream, bool isUsingOnlyExternalPort)
        : base(conParams, subParams, isAlternativeStream, isUsingOnlyExternalPort)
    {
    }

    /// <summary>
    /// Starts the session: the PTZ, imaging and media service paths from the device's capabilities, the first media
    /// profile, and the focus support as OnvifPtzFrameProvider tells it (manual focus: a default focus speed and a
    /// continuous speed range; autofocus: both focus limits).
    /// </summary>
    public void SubscribeOnPtzEvents()
    {
        var caps = Call(Addresses.DeviceEndpoint.Uri, Tds, "GetCapabilities", new XElement(XName.Get("Category", Tds), "All"));
        Addresses.MediaPath = ServicePath(caps, "Media");
        Addresses.PtzPath = ServicePath(caps, "PTZ");
        Addresses.ImagingPath = ServicePath(caps, "Imaging");
        var profile = Call(Addresses.MediaEndpoint.Uri, Trt, "GetProfiles").Descendants(XName.Get("Profiles", Trt)).First();
        _profileToken = (string)profile.Attribute("token");
        _videoSourceToken = profile.Descendants(Tt + "SourceToken").Select(x => x.Value).FirstOrDefault();
        if (Addresses.ImagingPath == null || _videoSourceToken == null) return;
        var focus = Call(Addresses.ImagingEndpoint.Uri, Timg, "GetImagingSettings", Token("VideoSourceToken", Timg)).Descendants(Tt + "Focus").FirstOrDefault();
        if (focus == null) return;
        var moveOptions = Call(Addresses.ImagingEndpoint.Uri, Timg, "GetMoveOptions", Token("VideoSourceToken", Timg));
        ManualFocusSupports = focus.Element(Tt + "DefaultSpeed") != null
                              && moveOptions.Descendants(Tt + "Continuous").Elements(Tt + "Speed").Any();
        AutoFocusSupports = focus.Element(Tt + "NearLimit") != null && focus.Element(Tt + "FarLimit") != null;
        AutoFocusIsEnabled = (string)focus.Element(Tt + "AutoFocusMode") == "AUTO";
    }

    public PTZPreset[] GetPresets()
    {
        return Call(Addresses.PtzEndpoint.Uri, Tptz, "GetPresets", Token("ProfileToken", Tptz))
            .Descendants(XName.Get("Preset", Tptz))
            .Select(x => new PTZPreset { token = (string)x.Attribute("token"), Name = (string)x.Element(Tt + "Name") })
            .ToArray();
    }

    public void GoToPreset(string presetToken)
    {
        Call(Addresses.PtzEndpoint.Uri, Tptz, "GotoPreset", Token("ProfileToken", Tptz), new XElement(XName.Get("PresetToken", Tptz), presetToken));
    }

    public void GoToHomePosition()
    {
        Call(Addresses.PtzEndpoint.Uri, Tptz, "GotoHomePosition", Token("ProfileToken", Tptz));
    }

    /// <summary>Zooms in (or out) at full speed.</summary>
    public void SetContentZoom(bool zoomIn, bool zoomOut)
    {
        Zoom(zoomIn ? 100 : zoomOut ? -100 : 0);
    }

    public void StopZoom()
    {
        Call(Addresses.PtzEndpoint.Uri, Tptz, "Stop", Token("ProfileToken", Tptz),
             new XElement(XName.Get("PanTilt", Tptz), "false"), new XElement(XName.Get("Zoom", Tptz), "true"));
    }

    public void MoveTo(int x, int y)
    {
        Velocity(new XElement(Tt + "PanTilt", new XAttribute("x", Speed(x)), new XAttribute("y", Speed(y))));
    }

    public void Zoom(int speed)
    {
        Velocity(new XElement(Tt + "Zoom", new XAttribute("x", Speed(speed))));
    }

    public void SetAutoFocus(bool value)
    {
        Call(Addresses.ImagingEndpoint.Uri, Timg, "SetImagingSettings", Token("VideoSourceToken", Timg),
             new XElement(XName.Get("ImagingSettings", Timg), new XElement(Tt + "Focus", new XElement(Tt + "AutoFocusMode", value ? "AUTO" : "MANUAL"))),
             new XElement(XName.Get("ForcePersistence", Timg), "false"));
    }

    public void FocusNearOrFar(int speed)
    {
        Call(Addresses.ImagingEndpoint.Uri, Timg, "Move", Token("VideoSourceToken", Timg),
             new XElement(XName.Get("Focus", Timg), new XElement(Tt + "Continuous", new XElement(Tt + "Speed", Speed(speed)))));
    }

    private void Velocity(XElement axis)
    {
        Call(Addresses.PtzEndpoint.Uri, Tptz, "ContinuousMove", Token("ProfileToken", Tptz), new XElement(XName.Get("Velocity", Tptz), axis));
    }

    private XElement Token(string name, string ns)
    {
        return new XElement(XName.Get(name, ns), name == "ProfileToken" ? _profileToken : _videoSourceToken);
    }

    private static string Speed(int percent)
    {
        return (Math.Max(-100, Math.Min(100, percent)) / 100.0).ToString(CultureInfo.InvariantCulture);
    }

    private static string ServicePath(XElement capabilities, string service)
    {
        var xAddr = capabilities.Descendants(Tt + service).Elements(Tt + "XAddr").Select(x => x.Value).FirstOrDefault();
        return string.IsNullOrEmpty(xAddr) ? null : new Uri(xAddr).PathAndQuery;
    }

    /// <summary>Posts one SOAP 1.2 request to a service and gives the response's body; a SOAP fault throws.</summary>
    private XElement Call(Uri service, string ns, string operation, params object[] content)
    {
        var envelope = new XElement(Soap + "Envelope", new XElement(Soap + "Header", SecurityHeader()),
                                    new XElement(Soap + "Body", new XElement(XName.Get(operation, ns), content)));
        var request = (HttpWebRequest)WebRequest.Create(service);
        request.Method = "POST";
        request.ContentType = "application/soap+xml; charset=utf-8; action=\"" + ns + "/" + operation + "\"";
        request.Credentials = ConnectionParametersExtensions.GetCredential(ConParams);
        byte[] body = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
        using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
        using (var response = request.GetResponse())
        using (var reader = new StreamReader(response.GetResponseStream()))
        {
            return XElement.Parse(reader.ReadToEnd()).Element(Soap + "Body");
        }
    }

    /// <summary>The WS-Security UsernameToken with the password digest: Base64(SHA1(nonce + created + password)).</summary>
    private XElement SecurityHeader()
    {
        XNamespace wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        XNamespace wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        var credential = ConnectionParametersExtensions.GetCredential(ConParams);
        var nonce = new byte[16];
        using (var random = RandomNumberGenerator.Create()) random.GetBytes(nonce);
        string created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        byte[] digest;
        using (var sha1 = SHA1.Create())
            digest = sha1.ComputeHash(nonce.Concat(Encoding.UTF8.GetBytes(created + credential.Password)).ToArray());
        return new XElement(wsse + "Security",
                            new XElement(wsse + "UsernameToken",
                                         new XElement(wsse + "Username", credential.UserName),
                                         new XElement(wsse + "Password", new XAttribute("Type", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest"), Convert.ToBase64String(digest)),
                                         new XElement(wsse + "Nonce", Convert.ToBase64String(nonce)),
                                         new XElement(wsu + "Created", created)));
    }
}

namespace MideDor.OnvifPtz
{
    /// <summary>An ONVIF PTZ preset (tt:PTZPreset): its token and name.</summary>
    public class PTZPreset
    {
        public string token { get; set; }
        public string Name { get; set; }
    }
}
