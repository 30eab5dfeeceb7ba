using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Melradex plug-in (006 MelradexPlugin.cs) loaded by the server's plug-in host; a channel of its STC-(IPC, IPM,
    // IPX) type made through the registry as the server makes it streams MJPEG through MelradexCameraStream: the data
    // port asked over HTTP, then the vendor's B2 session on it. The Neyro series' motion stream and NvcPtzController
    // are made as their plug-ins make them. All against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class MelradexPluginTests
    {
        private static readonly Guid StcIpc = new Guid(MelradexPlugin.StcIpcTypeGuid);

        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x46, 0x49, 0x46, 0x00, 0x01, 0xFF, 0xD9 };

        // A B2 block: the 12-byte header (start code 00 00 01 B2, payload type, channel, header length, version, the
        // block's length low byte first), then the video packet's 32 bytes before its data.
        private static byte[] B2Block(byte payloadType, byte[] data)
        {
            int length = 32 + data.Length;
            var block = new byte[12 + length];
            new byte[] { 0, 0, 1, 0xB2, payloadType, 0, 0, 0, (byte)length, (byte)(length >> 8), 0, 0 }.CopyTo(block, 0);
            data.CopyTo(block, 12 + 32);
            return block;
        }

        // A stand-in B2 camera: takes the 128-byte login, answers 128 bytes, sends the blocks, holds the session open.
        private static TcpListener B2Camera(byte[] blocks, List<string> logins)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var login = new byte[128];
                        for (int read = 0; read < 128;)
                            read += stream.Read(login, read, 128 - read);
                        lock (logins) logins.Add(Encoding.ASCII.GetString(login, 0, 64).TrimEnd('\0') + ":" + Encoding.ASCII.GetString(login, 64, 64).TrimEnd('\0'));
                        stream.Write(new byte[128], 0, 128);
                        stream.Write(blocks, 0, blocks.Length);
                        stream.Read(new byte[1], 0, 1);
                    }
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The plug-in's four types are registered; an STC-(IPC, IPM, IPX) channel's MJPEG stream asks the camera's data
        // port at /cgi-bin/cmd/system?PORT_VIDEO, logs in on it and pushes the JPEG of the MJPEG block (payload type 4),
        // not the MPEG-4 one (type 1) before it.
        [Fact]
        public void StcIpcChannelStreamsTheJpegOfItsB2Session()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Melradex Neyro series", registry.DevTypes[new Guid(MelradexPlugin.NeyroSeriesGuid)].DevTypeBrandName + " " + registry.DevTypes[new Guid(MelradexPlugin.NeyroSeriesGuid)].DevTypeModelName);
            Assert.Equal("STC-IPM3095A", registry.DevTypes[new Guid(MelradexPlugin.Ipm3095aGuid)].DevTypeModelName);
            Assert.True(registry.DevTypes.ContainsKey(new Guid(MelradexPlugin.OptiSeriesGuid)));
            Assert.True(registry.RtfrReferences[StcIpc].ContainsKey(VideoStreamFormats.MJpeg));

            var mpeg4 = new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20 };
            var blocks = B2Block(1, mpeg4).Concat(B2Block(4, Jpeg)).Concat(B2Block(4, Jpeg)).Concat(B2Block(4, Jpeg)).ToArray();
            var logins = new List<string>();
            var b2 = B2Camera(blocks, logins);
            var requests = new List<string>();
            var http = StandInCameras.HttpCamera(path => "PORT_VIDEO='" + ((IPEndPoint)b2.LocalEndpoint).Port + "'", requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = StcIpc, Ip = "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJpeg }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<MelradexCameraStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.ToArray()));
                lock (requests) Assert.StartsWith("GET /cgi-bin/cmd/system?PORT_VIDEO ", requests[0]);
                lock (logins) Assert.Equal(new[] { "admin:secret" }, logins);
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    var frame = Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                    var data = frame.UndecodedRefData;
                    Assert.Equal(Jpeg, data.Buffer.Skip(data.Offset).Take(Jpeg.Length).ToArray());
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                b2.Stop();
                http.Stop();
            }
        }

        // The Neyro series' motion stream (MotionDetectionStream2, the type's motion detection): it turns the camera's TCP
        // event notification on (it was off), reads the detector's zones and the notification port over param.fcgi, and
        // raises a zonebit record of the port as motion in that zone (positions on the camera's 0..9999 grid).
        [Fact]
        public void NeyroMotionStreamRaisesTheZonesOfTheCamerasEventRecord()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var events = new TcpListener(IPAddress.Loopback, 0);
            events.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = events.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var record = Encoding.ASCII.GetBytes("DOOFTENzonebit=1&DOOFTEN");
                        stream.Write(record, 0, record.Length);
                        stream.Read(new byte[1], 0, 1);
                    }
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
            var requests = new List<string>();
            var http = StandInCameras.HttpCamera(path =>
                path.EndsWith("group=Event.Notify.tcp.enable") ? "Event.Notify.tcp.enable=no" :
                path.EndsWith("group=MD") ? "MD.enable=yes\r\nMD.Ch0.nbrofzone=1\r\nMD.Ch0.Z0.enable=yes\r\nMD.Ch0.Z0.position=1000:2000,0:0,5000:8000" :
                path.EndsWith("group=Event.Notify.tcp.listenport") ? "Event.Notify.tcp.listenport=" + ((IPEndPoint)events.LocalEndpoint).Port : "OK", requests);
            IpDevicesCommon.SystemStarted = true;
            var channel = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(MelradexPlugin.NeyroSeriesGuid), Ip = "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port,
                Login = "admin", Password = "secret", MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            var cameraService = (CameraStreamProvider)registry.ConstructCameraService(channel);
            Assert.Equal(typeof(MotionDetectionStream2), cameraService.StreamClasses[ChannelStreamTypes.MotionDetection]);
            var motion = new MotionDetectionStream2(channel.ExtractConnectionParameters(), channel.MainStreamSettings);
            var detected = new List<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>();
            motion.EventReceived += (sender, e) =>
            {
                var ev = e.Event as Gardalor.IpDevices.Events.MotionDetectedDeviceEvent;
                if (ev != null)
                    lock (detected) detected.Add(ev);
            };
            motion.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (detected) return detected.Count > 0; }, 15000), string.Join("|", requests.ToArray()));
                lock (requests)
                    Assert.Contains(requests, r => r.StartsWith("GET /nvc-cgi/admin/param.fcgi?action=update&group=Event.Notify.tcp&enable=yes "));
                lock (detected)
                {
                    var zone = Assert.Single(detected[0].Rects);
                    Assert.Equal(1000 / 9999.0, zone.X, 6);
                    Assert.Equal(2000 / 9999.0, zone.Y, 6);
                    Assert.Equal(4000 / 9999.0, zone.Width, 6);
                    Assert.Equal(6000 / 9999.0, zone.Height, 6);
                }
            }
            finally
            {
                LiveStreamStop.Await(motion.StopSessionInternal, motion);
                events.Stop();
                http.Stop();
            }
        }

        // NvcPtzController: the camera's ptzid read from the ptzinfo query names the device in every ptz2.fcgi command;
        // zoom out is the zoom command with the speed negated.
        [Fact]
        public void NvcPtzControllerSendsCommandsForTheCamerasPtzId()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path.Contains("query=ptzinfo") ? "ptzid=7\r\n" : "OK", requests);
            try
            {
                var ptz = new NvcPtzController(DeviceStreamsTests.CameraWithPorts(camera));
                ptz.Reinitialization();
                Assert.StartsWith("GET /nvc-cgi/ptz/ptz2.fcgi?query=ptzinfo ", MobotixPluginTests.Last(requests));
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                ptz.ContiniousZoomOut(3);
                Assert.StartsWith("POST /nvc-cgi/ptz/ptz2.fcgi ", MobotixPluginTests.Last(requests));
                Assert.EndsWith("ptzid=7&czoommove=-3", MobotixPluginTests.Last(requests));
                ptz.Stop();
                Assert.EndsWith("ptzid=7&cpantiltzoommove=0,0,0", MobotixPluginTests.Last(requests));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
