using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Basic.Device.Analysts.ThermalAlarm;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    // Session 31 (part camanalyst31): a camera analyst switched on in the channel's settings (CameraBuiltInAnalystSettingsJson,
    // as 065's SecChannelSettingsAdapter writes it) comes into the channel's ConnectionParameters (SecChannel.ExtractConnectionParameters)
    // and runs while the channel processes events: RealTimeCameraChannel.StartEventsProcessing starts it on the camera service
    // (CameraStreamProvider.StartCameraBuiltInAnalyst), its event comes out with the service's stream events, and
    // StopEventsProcessing stops it. The Melnonex IPC Firmware 2.800+ type (DevPlug106Tests) and Dev24xTests' stand-in camera.
    [Collection("LogFacade.LogManager")]
    public class Camanalyst31Tests
    {
        private static readonly Guid IpcFirmware2800 = new Guid("3ABD8929-CD0E-4FF2-A40C-AC1A2153B28A");

        [Fact]
        public void EnabledCameraAnalystOfTheChannelRunsWhileTheChannelProcessesEvents()
        {
            var thermal = new TemperatureReceivingAnalystDescription().Id;
            var other = Guid.NewGuid();
            const string hotSpot = "Code=HotSpotWarning;action=Start;index=0;data={\"AlarmCondition\":\"Above\",\"HotSpotValue\":45.5,\"Point\":[4096,2048],\"TemperatureUnit\":\"Centigrade\"}\r\n";
            var requests = new List<string>();
            var camera = Dev24xTests.Camera(requests, "-", "", "/cgi-bin/eventManager.cgi?action=attach&codes=[All]", new[] { "text/plain", hotSpot });
            var chDef = new SecChannel
            {
                Name = "cam", DevTypeId = IpcFirmware2800, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "admin",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                CameraBuiltInAnalystSettingsJson = JsonConvert.SerializeObject(new CameraBuiltInAnalystSettingsHolder
                {
                    CameraBuiltInAnalystsSettings = new List<CameraBuiltInAnalystSettings>
                    {
                        new ThermalMeasurementSettings { Id = thermal, IsAnalystEnabled = true, CameraMaxFaceTemperatureDegreesCelsiusSetting = 38 },
                        new CameraBuiltInAnalystSettings { Id = other, IsAnalystEnabled = false }
                    }
                }, Formatting.Indented, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto })
            };
            var conParams = chDef.ExtractConnectionParameters();
            Assert.True(conParams.IsCameraBuiltInAnalystEnabled(thermal));
            Assert.False(conParams.IsCameraBuiltInAnalystEnabled(other));

            IpDevicesCommon.SystemStarted = true;
            var service = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var alarms = new List<CameraBuiltInThermalAlarmEvent>();
            service.NewRawEvent += (sender, e) => { lock (alarms) if (e.Event is CameraBuiltInThermalAlarmEvent alarm) alarms.Add(alarm); };
            var channel = new RealTimeCameraChannel(true) { CameraService = service, ChDef = chDef, ChannelId = chDef.Id };
            channel.StartEventsProcessing();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (alarms) return alarms.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                channel.StopEventsProcessing();
                channel.Dispose();
                camera.Stop();
            }
            lock (alarms) Assert.Equal(45.5, alarms[0].Temperature);
            lock (requests) Assert.StartsWith("GET /cgi-bin/eventManager.cgi?action=attach&codes=", requests[0]);
        }
    }
}
