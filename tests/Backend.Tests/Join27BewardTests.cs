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
    // Issues 29-31 (part beward27, session 27): the Beward plug-in's BDR recorder type streams through the first commit's
    // own BewardBdr6vProvider (Beward_BDR6V_CapturerCore.cs), from a stand-in recorder on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Join27BewardTests
    {
        // One BDR-6V video packet: signature 40 38, the length (payload + 32) highest byte first at 4, the channel in the
        // upper five bits of byte 14, a 64-byte header, then the payload.
        private static byte[] Bdr6vVideoPacket(int channelIndex, byte[] payload)
        {
            var packet = new byte[64 + payload.Length];
            packet[0] = 0x40;
            packet[1] = 0x38;
            int length = payload.Length + 32;
            packet[4] = (byte)(length >> 24);
            packet[5] = (byte)(length >> 16);
            packet[6] = (byte)(length >> 8);
            packet[7] = (byte)length;
            packet[14] = (byte)(channelIndex << 3);
            payload.CopyTo(packet, 64);
            return packet;
        }

        // BDRxxx (H.264): BewardBdr6vProvider logs in at /auth/login (its THREAD_ID and channel count), asks every channel
        // in one /video.vdo stream, and hands the packets of its own channel (ChannelNum 1 = index 0) to the H.264
        // assembler; channel 3's packets are not this stream's.
        [Fact]
        public void BdrRecorderChannelStreamsItsOwnChannelsPacketsThroughTheFirstCommitsBewardBdr6vProvider()
        {
            byte[] idr = { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF };
            byte[] other = { 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x77, 0x77 };
            byte[] slice = { 0, 0, 0, 1, 0x41, 0x9A, 0x02, 0x03 };
            var video = Bdr6vVideoPacket(2, other).Concat(Bdr6vVideoPacket(0, idr)).Concat(Bdr6vVideoPacket(2, other))
                .Concat(Bdr6vVideoPacket(0, slice)).Concat(Bdr6vVideoPacket(0, slice)).ToArray();
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path =>
                path.StartsWith("/auth/login") ? System.Text.Encoding.ASCII.GetBytes("<html>\r\n<p>ID=[42]</p>\r\n<p>CHANNELS=[6]</p>\r\n</html>")
                : path.StartsWith("/video.vdo") ? video
                : System.Text.Encoding.ASCII.GetBytes("Success"), requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var channel = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "bdr", DevTypeId = new Guid("F6B3849E-46F0-49B6-B9C9-0A4572321D3F"), ChannelNum = 1,
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(channel);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.Equal("BewardBdr6vProvider", driver.GetType().Name);
                    // The same provider serves the type's inputs and motion slots, as the first commit maps them.
                    var slots = ((Gardalor.IpDevices.Registration.CameraService)cameraService).SubStreamTypes;
                    Assert.Equal("BewardBdr6vProvider", slots[ChannelStreamTypes.IO].Name);
                    Assert.Equal("BewardBdr6vProvider", slots[ChannelStreamTypes.MotionDetection].Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    // Its outputs controller (the first commit's GardalorCameraEmulator) switches the relay by POST under
                    // the session's THREAD_ID.
                    var outputs = ((IDigitalOutputsControllerFactory)driver).CreateDigitalOutputsController();
                    outputs.Reinitialization();
                    outputs.SetOutput(0, 1);
                    lock (requests) Assert.Contains(requests, r => r.StartsWith("POST /RelayOut.set?RELAYOUT") && r.Contains("=1&THREAD_ID=42 "));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                var data = Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame).UndecodedRefData;
                var bytes = data.Buffer.Skip(data.Offset).Take(data.Length).ToArray();
                Assert.Equal(new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF }, bytes.Skip(bytes.Length - 6).ToArray());
                lock (requests)
                {
                    Assert.StartsWith("GET /auth/login ", requests[0]);
                    Assert.Contains(requests, r => r.StartsWith("GET /video.vdo?action=live&ch1=1&ch2=1&ch3=1&ch4=1&ch5=1&ch6=1&THREAD_ID=42 "));
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
