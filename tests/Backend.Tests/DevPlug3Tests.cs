using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Dynacolor/ProxisCctv plug-ins' ONVIF PTZ controller (006 OnvifPtzController.3.cs on OnvifPtzFrameProvider, part onvif29),
    // part devPlug3 (issues 29-31, 24, session 17), against a stand-in ONVIF camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug3Tests
    {
        // A stand-in ONVIF camera: notes "path operation body" of each SOAP request (one a connection) and answers the
        // operation from a table ({0} = its own address), an empty response otherwise.
        internal static TcpListener Camera(List<string> requests, Dictionary<string, string> answers)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string self = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var c = listener.AcceptTcpClient())
                        using (var s = c.GetStream())
                        {
                            c.ReceiveTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = s.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            var length = Regex.Match(head.ToString(), "Content-Length: (\\d+)", RegexOptions.IgnoreCase);
                            var body = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                            for (int n = 0; n < body.Length; ) n += s.Read(body, n, body.Length - n);
                            string text = Encoding.UTF8.GetString(body);
                            string operation = Regex.Match(text, "<(?:\\w+:)?Body[^>]*><(?:\\w+:)?(\\w+)").Groups[1].Value;
                            lock (requests) requests.Add(head.ToString().Split(' ')[1] + " " + operation + " " + Regex.Match(text, "<(?:\\w+:)?Body[^>]*>(.*)</(?:\\w+:)?Body>").Groups[1].Value);
                            string answer;
                            answers.TryGetValue(operation, out answer);
                            byte[] reply = Encoding.UTF8.GetBytes(
                                "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:tt=\"http://www.onvif.org/ver10/schema\"><s:Body>"
                                + string.Format(answer ?? "<{1}Response/>", self, operation) + "</s:Body></s:Envelope>");
                            byte[] headers = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/soap+xml\r\nContent-Length: "
                                + reply.Length + "\r\nConnection: close\r\n\r\n");
                            s.Write(headers, 0, headers.Length);
                            s.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static readonly Dictionary<string, string> Answers = new Dictionary<string, string>
        {
            { "GetCapabilities", "<GetCapabilitiesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Capabilities>"
                + "<tt:Imaging><tt:XAddr>{0}/onvif/imaging</tt:XAddr></tt:Imaging><tt:Media><tt:XAddr>{0}/onvif/media</tt:XAddr></tt:Media>"
                + "<tt:PTZ><tt:XAddr>{0}/onvif/ptz</tt:XAddr></tt:PTZ></Capabilities></GetCapabilitiesResponse>" },
            { "GetProfiles", "<GetProfilesResponse xmlns=\"http://www.onvif.org/ver10/media/wsdl\"><Profiles token=\"prof1\">"
                + "<tt:VideoSourceConfiguration token=\"vsc\"><tt:SourceToken>vs1</tt:SourceToken></tt:VideoSourceConfiguration></Profiles>"
                + "<Profiles token=\"prof2\"/></GetProfilesResponse>" },
            { "GetImagingSettings", "<GetImagingSettingsResponse xmlns=\"http://www.onvif.org/ver20/imaging/wsdl\"><ImagingSettings>"
                + "<tt:Focus><tt:AutoFocusMode>AUTO</tt:AutoFocusMode><tt:DefaultSpeed>1</tt:DefaultSpeed><tt:NearLimit>0</tt:NearLimit>"
                + "<tt:FarLimit>1</tt:FarLimit></tt:Focus></ImagingSettings></GetImagingSettingsResponse>" },
            { "GetMoveOptions", "<GetMoveOptionsResponse xmlns=\"http://www.onvif.org/ver20/imaging/wsdl\"><MoveOptions>"
                + "<tt:Continuous><tt:Speed><tt:Min>-1</tt:Min><tt:Max>1</tt:Max></tt:Speed></tt:Continuous></MoveOptions></GetMoveOptionsResponse>" },
            { "GetPresets", "<GetPresetsResponse xmlns=\"http://www.onvif.org/ver20/ptz/wsdl\"><Preset token=\"p1\"><tt:Name>Gate</tt:Name></Preset>"
                + "<Preset token=\"p2\"/><Preset><tt:Name>no token</tt:Name></Preset></GetPresetsResponse>" },
        };

        private static IPtzController Controller(TcpListener camera)
        {
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            // As the Dynacolor EVC-DN registration makes it for a channel (the camera API accessor).
            return (IPtzController)Activator.CreateInstance(
                typeof(PtzControllerBase).Assembly.GetType("OnvifPtzController", true), conParams, false);
        }

        // The controller's start reads the camera's clock, service addresses, its first profile (no PTZ configuration
        // there; the camera lists none either) and its focus support (manual and auto, autofocus on); presets are named by
        // name or token (one without a token left out), a preset and home go to the profile; a continuous zoom is a
        // ContinuousMove of the zoom axis at speed/100, the stop a PTZ Stop of the zoom only; the first manual focus
        // switches autofocus off (settings read again and written back), then moves the focus (near +, far -).
        [Fact]
        public void OnvifPtzControllerSendsItsOnvifCallsToTheCamera()
        {
            var requests = new List<string>();
            var camera = Camera(requests, Answers);
            try
            {
                var ptz = Controller(camera);
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().ManualFocusSupports);
                Assert.True(ptz.GetCapabilities().AutoFocusSupports);
                Assert.Equal(new[] { "Gate", "p2" }, ptz.GetPresetsNames());
                ptz.SetPresetPosition(1);
                ptz.MoveToHome();
                ptz.ContiniousZoomIn(50);
                ptz.Stop();
                ptz.ContiniousFocusFar(30);
                ptz.ContiniousFocusNear(30);

                Assert.Equal(new[] { "/onvif/device_service GetSystemDateAndTime", "/onvif/device_service GetCapabilities", "/onvif/media GetProfiles",
                    "/onvif/ptz GetConfigurations", "/onvif/imaging GetImagingSettings",
                    "/onvif/imaging GetMoveOptions", "/onvif/ptz GetPresets", "/onvif/ptz GotoPreset", "/onvif/ptz GotoHomePosition",
                    "/onvif/ptz ContinuousMove", "/onvif/ptz Stop", "/onvif/imaging GetImagingSettings", "/onvif/imaging SetImagingSettings",
                    "/onvif/imaging Move", "/onvif/imaging Move" }, requests.ConvertAll(r => string.Join(" ", r.Split(' '), 0, 2)));
                Assert.Contains("<PresetToken>p2</PresetToken>", requests[7]);
                Assert.Contains("<ProfileToken>prof1</ProfileToken>", requests[8]);
                Assert.Matches("<Zoom [^>]*x=\"0.5\"", requests[9]);
                Assert.Matches("<PanTilt>false</PanTilt><Zoom>true</Zoom>", requests[10]);
                Assert.Contains(">MANUAL<", requests[12]);
                Assert.Contains(">-0.3<", requests[13]);
                Assert.Contains(">0.3<", requests[14]);
                Assert.Contains("<VideoSourceToken>vs1</VideoSourceToken>", requests[14]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
