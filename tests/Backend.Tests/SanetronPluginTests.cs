using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.SeeCom.Models.SNP.Alarm;
using Xunit;

namespace Backend.Tests
{
    // The Sanetron plug-in loaded by the server's plug-in host: the PTZ controller of a Sanetron channel made from the
    // server's registry, as its camera service hands it, driving a stand-in web camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class SanetronPluginTests
    {
        // PtzController5 (the Sanetron channel's PTZ, as its camera service hands it): a move goes as the action of its
        // direction with the faster axis' speed, a preset as action 11 with the camera's number (the server's plus one),
        // the stop as action 0, each a GET of the camera's PTZCTRL group.
        [Fact]
        public void SanetronPtzSendsTheMovePresetAndStopActions()
        {
            const string group = "/cgi-bin/control.cgi?action=update&group=PTZCTRL&channel=0&PTZCTRL.action=";
            var paths = new[] { group + "6&PTZCTRL.speed=5", group + "11&PTZCTRL.no=1", group + "0" };
            var requests = new List<string>();
            var web = StandInCameras.WebCamera(paths.ToDictionary(path => path, path => "OK"), requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ptz", DevTypeId = new Guid(SanetronPlugin.DeviceTypeGuidString), IsPTZ = true,
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main)
                };
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var ptz = ((CameraStreamProvider)cameraService).GetPtzController();
                Assert.IsType<PtzController5>(ptz);
                ptz.Reinitialization();
                ptz.ContiniousMove(-3, 5);
                ptz.SetPresetPosition(0);
                ptz.Stop();
                lock (requests) Assert.Equal(paths.Select(path => "GET " + path), requests);
            }
            finally
            {
                web.Stop();
            }
        }
    }
}
