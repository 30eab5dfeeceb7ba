using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The ViDigi plug-in (ViDigiPlugin.cs) loaded by the server's plug-in host; an IPC channel made through the registry
    // as the server makes it: its main stream (the VDG HTTP stream), its PTZ controller (HCvs11_stripped.cs's
    // PtzCameraControl2) and its inputs stream (GpioInputMonitor) against a stand-in web camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class ViDigiPluginTests
    {
        private static readonly Guid Ipc = new Guid("CB2995CD-B15F-407a-8240-9F5F3E6214AA");

        private static readonly byte[] AnnexB =
        {
            0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10,
        };

        // One VDG packet as ITechPluginTests builds it (the channel id at 5, the payload length from byte 12).
        internal static byte[] VdgPacket(byte channel, byte[] payload)
        {
            var packet = new byte[20 + payload.Length];
            new byte[] { 51, 50, 57, 55 }.CopyTo(packet, 0);
            packet[5] = channel;
            packet[12] = (byte)((payload.Length & 0x7F) << 1);
            payload.CopyTo(packet, 20);
            return packet;
        }

        private static ICameraServiceProvider Channel(TcpListener camera, bool io)
        {
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "vidigi", DevTypeId = Ipc, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsIOProcessingOn = io,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
        }

        // The host registers the plug-in's three types; an IPC channel's main stream reads the camera's VDG stream and hands
        // on the video packet as an H.264 key frame.
        [Fact]
        public void ViDigiIpcChannelStreamsTheCamerasVdgVideo()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("ViDigi IPC-(xxx, Pxx, Mxx)", types[Ipc].DevTypeBrandName + " " + types[Ipc].DevTypeModelName);
            Assert.Equal("IP-4830, S-series", types[new Guid("A51B651D-D965-4558-9826-142CED06DBEB")].DevTypeModelName);
            Assert.Equal("S-3001, S-2101, S-2103f", types[new Guid("E3DC9B9F-C225-4176-B3C1-76B2F31EDB44")].DevTypeModelName);

            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => VdgPacket(1, AnnexB), requests);
            try
            {
                var cameraService = Channel(camera, false);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<VideoFormatStreamProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) Assert.StartsWith("GET /GetStream.cgi?Video=0 ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The IPC type's PTZ controller reads the preset names from the camera's /GetPTZ.cgi page (its PName<n> lines) and
        // goes to a preset by its index and name on /SetPTZ.cgi.
        [Fact]
        public void ViDigiIpcPtzLoadsThePresetNamesAndGoesToAPreset()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path == "/GetPTZ.cgi" ? "PName1=pr1<br>\r\nPName2=pr2<br>\r\n" : "OK", requests);
            try
            {
                var ptz = ((CameraStreamProvider)Channel(camera, false)).PtzController;
                Assert.Equal("PtzCameraControl2", ptz.GetType().Name);
                ptz.Reinitialization();
                Assert.Equal(new[] { "pr1", "pr2" }, ptz.GetPresetsNames());
                ptz.SetPresetPosition(1);
                lock (requests)
                {
                    Assert.StartsWith("GET /GetPTZ.cgi ", requests[0]);
                    Assert.StartsWith("GET /SetPTZ.cgi?Dir=Point1pr2 ", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The IPC type's inputs stream polls /GetGPIO.cgi and raises the input whose Input<n>Trig changes (trigger 0 is
        // level 0, any other level 1).
        [Fact]
        public void ViDigiIpcInputsStreamRaisesTheInputTheCameraChanges()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => { lock (requests) return requests.Count < 3 ? "Input1Trig=0<br>" : "Input1Trig=1<br>"; }, requests);
            try
            {
                var cameraService = Channel(camera, true);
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
                    Assert.IsType<GpioInputMonitor>(stream);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.Level == 1); }, 10000), string.Join("|", requests.ToArray()));
                    lock (requests) Assert.StartsWith("GET /GetGPIO.cgi ", requests[0]);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The S-series outputs (VidigiControlStreamProvider): a reload after the camera lists fewer output ports asks the
        // state of the listed ones only.
        [Fact]
        public void ViDigiOutputsReloadKeepsOnlyTheOutputPortsTheCameraListsNow()
        {
            var requests = new List<string>();
            int lists = 0, port;
            var listener = AxisPluginTests.CgiCamera(requests, line => line.Contains("action=list")
                ? (++lists == 1 ? "root.IOPort.I1.Direction=output\r\nroot.IOPort.I2.Direction=output\r\n" : "root.IOPort.I1.Direction=output\r\n")
                : "port1=1\r\n", out port);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var outputs = new VidigiControlStreamProvider(conParams);

                outputs.Reinitialization();
                outputs.Reinitialization();
                outputs.GetOutputsStates();

                lock (requests) Assert.Equal("/cgi-bin?check=1", requests.Last());
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
