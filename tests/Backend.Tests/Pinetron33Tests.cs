using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part pinetron33, session 33): the Pinetron plug-in (006 MideDor2017MacroscopSDK.cs, its own plug-in id
    // now, beside the built RtspRtpPlugin) loaded by the server's plug-in host; an X-series channel made through the registry
    // plays the recorder's /monitor.cgi through PinetronCamera, and an XM3xxx channel's archive stream plays /playback.cgi
    // through PinetronXm30ArchivePlaybackProvider, both from DevPlug121Tests' stand-in recorder on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Pinetron33Tests
    {
        private static readonly byte[] AnnexB =
        {
            0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10,
        };

        private static SecChannel Channel(string typeId, System.Net.Sockets.TcpListener recorder)
        {
            return new SecChannel
            {
                Id = Guid.NewGuid(), Name = "pinetron", DevTypeId = new Guid(typeId), Login = "admin", Password = "secret",
                Ip = "127.0.0.1:" + ((System.Net.IPEndPoint)recorder.LocalEndpoint).Port,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
        }

        // The host registers the three Pinetron types and still the RTSP/RTP type of the plug-in whose id this one had; an
        // X-series channel's main stream asks /info.cgi for the camera count (4) and plays every channel (mask F) of
        // /monitor.cgi, handing on the H.264 key frame of its own channel.
        [Fact]
        public void XSeriesChannelPlaysMonitorCgiThroughPinetronCamera()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal(new[] { "Pinetron X-series", "Pinetron XM3xxx", "Pinetron PNC-series" },
                new[] { PinetronDevicePlugin.XSeriesGuid, PinetronDevicePlugin.Xm3xxxGuid, PinetronDevicePlugin.PncSeriesGuid }
                    .Select(g => types[new Guid(g)]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));
            Assert.True(types.ContainsKey(new Guid(RtspRtpPlugin.DeviceTypeGuidText)));

            var requests = new List<string>();
            var packets = Enumerable.Range(0, 4).SelectMany(c => DevPlug121Tests.Packet((byte)c, 1781690400, 0, AnnexB)).ToArray();
            var recorder = DevPlug121Tests.PlaybackRecorder(packets, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(Channel(PinetronDevicePlugin.XSeriesGuid, recorder));
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                Assert.IsType<PinetronCamera>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) Assert.StartsWith("GET /monitor.cgi?Channel=F ", requests.First(r => r.StartsWith("GET /monitor.cgi")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                recorder.Stop();
            }
        }

        // An XM3xxx channel's archive stream, played forward at speed 1 from a time, asks /playback.cgi of that local time
        // for its channel's bit and hands on the frames of the recorded time.
        [Fact]
        public void Xm3xxxArchiveStreamPlaysPlaybackCgiThroughTheXm30Provider()
        {
            var requests = new List<string>();
            var packets = Enumerable.Range(0, 4).SelectMany(c => DevPlug121Tests.Packet((byte)c, 1781690400, 250000, AnnexB)).ToArray();
            var recorder = DevPlug121Tests.PlaybackRecorder(packets, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(Channel(PinetronDevicePlugin.Xm3xxxGuid, recorder));
            var asked = new DateTime(2026, 6, 17, 10, 0, 0, DateTimeKind.Utc);
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                Assert.IsType<PinetronXm30ArchivePlaybackProvider>(driver);
                var recorded = new DateTime(1970, 1, 1).AddSeconds(1781690400).AddMilliseconds(250).ToUniversalTime();
                lock (frames) Assert.Equal(recorded, frames[0].Frame.TimeStamp);
                lock (requests)
                    Assert.Matches("^GET /playback\\.cgi\\?Time=" + asked.ToLocalTime().ToString("yyyyMMddHHmmss") + "000&Speed=1&Channel=[0-9A-F]+ ",
                        requests.First(r => r.StartsWith("GET /playback.cgi")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                recorder.Stop();
            }
        }
    }
}
