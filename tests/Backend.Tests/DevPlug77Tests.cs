using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part devPlug77, session 23): the Tantos plug-in (TantosPlugin) loaded by the server's plug-in host;
    // its TSi-(Be,De,Vn,Dn) type's stream (TantosRealTimeStream, on the built RtspFrameProvider) made through the registry
    // as the server makes it, against DevicePluginChannelTests' stand-in RTSP camera on 127.0.0.1; the multi type's inputs
    // stream (GARVOLIX_IPC43WDN_AlarmSubStream, written) against Dev5moTests' stand-in web camera.
    [Collection("LogFacade.LogManager")]
    public class DevPlug77Tests
    {
        private static readonly Guid BeDeVnDn = new Guid("74F64962-2552-4FC4-A98D-597D667BAA04");
        private static readonly Guid Multi = new Guid("22168566-7B5C-4341-A54F-62128DB55DDD");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The host registers the six Tantos types; a TSi-(Be,De,Vn,Dn) main channel plays "/mode=real&idc=1&ids=2" on the
        // RTSP port its address names and hands on the key frame.
        [Fact]
        public void TantosChannelPlaysTheRealModePathOfItsStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(6, registry.DevTypes.Values.Count(t => t.DevTypeBrandName == "Tantos"));
            Assert.Equal("TSi - (Be,De,Vn,Dn)", registry.DevTypes[BeDeVnDn].DevTypeModelName);

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "tantos", DevTypeId = BeDeVnDn, Ip = "127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<TantosRealTimeStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (rtspRequests) Assert.Contains("/mode=real&idc=1&ids=2 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
            }
        }

        // The multi type's inputs stream polls the camera's alarm info: an "alarmFlag=true ... sourceID=2" entry raises
        // input 2, a later "Not Find AlarmInfo" lets it fall.
        [Fact]
        public void TantosMultiInputsStreamRaisesAndDropsTheInputTheCameraReports()
        {
            var requests = new List<string>();
            var web = Dev5moTests.HttpCamera(path => { lock (requests) return requests.Count < 2 ? "alarmFlag=true alarmType=alarmIO sourceID=2\r\n" : "Not Find AlarmInfo\r\n"; }, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "tantos-io", DevTypeId = Multi, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", IsIOProcessingOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
                ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
                {
                    var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (input != null)
                        lock (events) events.Add(input);
                };
                cameraService.StartStream(ChannelStreamTypes.IO);
                var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
                try
                {
                    Assert.IsType<MideDor.DevCon.GarvoLix.Models.GarvoLix_IPC43WDN.IO.DigitalInputs.GARVOLIX_IPC43WDN_AlarmSubStream>(stream);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.Level == 0); }, 10000), string.Join("|", requests));
                    lock (events) Assert.Equal("2=1,2=0", string.Join(",", events.Select(e => e.InputNumber + "=" + e.Level)));
                    lock (requests) Assert.StartsWith("GET /cgi-bin/alarm.cgi?action=getAlarmInfo ", requests[0]);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
            }
            finally
            {
                web.Stop();
            }
        }
    }
}
