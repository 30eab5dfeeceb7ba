using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The iTech PRO, Divitec and Umbrella plug-ins (ITechPlugin.cs) loaded by the server's plug-in host; channels of
    // the iTech IP-x type made through the registry as the server makes them: its main stream
    // (VideoFormatStreamProvider, the VDG HTTP stream) and inputs (Brinevan_AlarmSubStream) against a stand-in web
    // camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class ITechPluginTests
    {
        private static readonly Guid IpX = new Guid("4D630AFB-25D5-4C25-A19B-FD3ECA4C7A28");

        private static readonly byte[] AnnexB =
        {
            0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10,
        };

        // One VDG packet (as VdgStreamTests): the 20-byte header (sync "3297", the channel id at 5, the payload length from
        // byte 12) and the payload.
        private static byte[] VdgPacket(byte channel, byte[] payload)
        {
            var packet = new byte[20 + payload.Length];
            new byte[] { 51, 50, 57, 55 }.CopyTo(packet, 0);
            packet[5] = channel;
            packet[12] = (byte)((payload.Length & 0x7F) << 1);
            packet[13] = (byte)(payload.Length >> 7);
            packet[14] = (byte)(payload.Length >> 15);
            payload.CopyTo(packet, 20);
            return packet;
        }

        private static ICameraServiceProvider Channel(IPEndPoint camera, bool io)
        {
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "itech", DevTypeId = IpX, Ip = "127.0.0.1:" + camera.Port, Login = "admin", Password = "secret",
                IsIOProcessingOn = io, MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
        }

        // The host registers the file's four types; an IP-x channel's main stream reads /GetStream.cgi?Video=0 with the Basic
        // login and hands on the video packet (channel 1) as an H.264 key frame, the sound packet (5) passed over.
        [Fact]
        public void ITechChannelStreamsTheVideoPacketsOfTheCamerasVdgStream()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("iTech PRO IP-x", types[IpX].DevTypeBrandName + " " + types[IpX].DevTypeModelName);
            Assert.Equal("iTech PRO IPe-x", types[new Guid("5040F24E-52DA-4105-8661-F634570BE7F1")].DevTypeBrandName + " " + types[new Guid("5040F24E-52DA-4105-8661-F634570BE7F1")].DevTypeModelName);
            Assert.Equal("Divitec DT-iDVR04100", types[new Guid("8CBE089D-348E-4A89-8522-A798FB3C48E4")].DevTypeBrandName + " " + types[new Guid("8CBE089D-348E-4A89-8522-A798FB3C48E4")].DevTypeModelName);
            Assert.Equal("Umbrella X, N, P - Series", types[new Guid("774804FD-F63C-4E90-AB48-FD6705A18959")].DevTypeBrandName + " " + types[new Guid("774804FD-F63C-4E90-AB48-FD6705A18959")].DevTypeModelName);

            var requests = new List<string>();
            var stream = VdgPacket(5, new byte[] { 1, 2, 3 }).Concat(VdgPacket(1, AnnexB)).ToArray();
            var camera = StandInCameras.HttpCamera(path => stream, requests);
            try
            {
                var cameraService = Channel((IPEndPoint)camera.LocalEndpoint, false);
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
                Gardalor.Frames.RawFrame first;
                lock (frames) first = frames[0].Frame;
                var data = Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(first).UndecodedRefData;
                Assert.Equal(AnnexB, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests)
                {
                    Assert.StartsWith("GET /GetStream.cgi?Video=0 ", requests[0]);
                    Assert.Contains("\r\nAuthorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")) + "\r\n", requests[0]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The IP-x type's inputs stream polls the camera's /GetGPIO.cgi and raises the input whose Input<n>Trig changes.
        [Fact]
        public void ITechInputsStreamRaisesTheInputTheCameraChanges()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => { lock (requests) return requests.Count < 2 ? "Input1Trig=0\r\n" : "Input1Trig=1\r\n"; }, requests);
            try
            {
                var cameraService = Channel((IPEndPoint)camera.LocalEndpoint, true);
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
                    Assert.IsType<MideDor.DevCon.Brinevan.IO.Brinevan_AlarmSubStream>(stream);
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
    }
}
