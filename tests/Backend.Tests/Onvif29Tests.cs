using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part onvif29 (issues 29-31, session 29): the ONVIF PTZ session 006 OnvifPtzFrameProvider.cs (first commit, now the
    // session of the built OnvifPtzController.3.cs) over the WCF PTZ/imaging clients of OnvifClients.cs, against
    // DevPlug3Tests' stand-in ONVIF camera on 127.0.0.1 (port 0).
    [Collection("LogFacade.LogManager")]
    public class Onvif29Tests
    {
        // No profile carries a PTZ configuration, so the session takes the camera's first one and attaches it to the first
        // profile (media AddPTZConfiguration); its velocity space and timeout go with a continuous pan/tilt move (a
        // timeout of 10 s or more is kept), its default speed with a preset call.
        [Fact]
        public void OnvifPtzSessionAttachesTheCamerasPtzConfigurationAndMovesInItsSpace()
        {
            var answers = new Dictionary<string, string>(DevPlug3Tests.Answers)
            {
                { "GetConfigurations", "<GetConfigurationsResponse xmlns=\"http://www.onvif.org/ver20/ptz/wsdl\"><PTZConfiguration token=\"ptz7\">"
                    + "<tt:Name>ptz</tt:Name><tt:DefaultContinuousPanTiltVelocitySpace>http://127.0.0.1/own-space</tt:DefaultContinuousPanTiltVelocitySpace>"
                    + "<tt:DefaultPTZSpeed><tt:PanTilt x=\"0.25\" y=\"0.75\"/></tt:DefaultPTZSpeed><tt:DefaultPTZTimeout>PT30S</tt:DefaultPTZTimeout>"
                    + "</PTZConfiguration></GetConfigurationsResponse>" },
            };
            var requests = new List<string>();
            var camera = DevPlug3Tests.Camera(requests, answers);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, true, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var ptz = (IPtzController)Activator.CreateInstance(
                    typeof(PtzControllerBase).Assembly.GetType("OnvifPtzController", true), conParams, false);
                ptz.Reinitialization();
                ptz.GetPresetsNames();
                ptz.SetPresetPosition(0);
                ptz.ContiniousMove(40, -60);

                string[] seen;
                lock (requests) seen = requests.ToArray();
                string Request(string operation) => seen.FirstOrDefault(r => r.Split(' ')[1] == operation) ?? string.Join(" | ", seen);
                Assert.Contains("<ConfigurationToken>ptz7</ConfigurationToken>", Request("AddPTZConfiguration"));
                Assert.Contains("<ProfileToken>prof1</ProfileToken>", Request("AddPTZConfiguration"));
                Assert.Matches("<PanTilt [^>]*x=\"0.25\"", Request("GotoPreset"));
                string move = Request("ContinuousMove");
                Assert.Matches("<PanTilt [^>]*x=\"0.4\"", move);
                Assert.Matches("<PanTilt [^>]*y=\"-0.6\"", move);
                Assert.Contains("space=\"http://127.0.0.1/own-space\"", move);
                Assert.Contains(">PT30S<", move);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
