using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part devPlug79, session 23): the Apix plug-in (006 ApixDevicePlugin.cs, brand Evidence) loaded
    // by the server's plug-in host; its Dome/M2 type picks its main stream's driver by the channel's format: an H.264
    // channel's main stream (the server's SubStreamA) is the VDG HTTP stream H264CameraSource, read from Dev5moTests' web
    // camera on 127.0.0.1. Part w3 (session 37): the Box/E2 type's sound to the camera is the first-commit UdpAudioUplink.
    [Collection("LogFacade.LogManager")]
    public class DevPlug79Tests
    {
        private static readonly Guid DomeM2 = new Guid("13F585EF-88E7-44A9-9E75-B352006526B4");

        private static readonly byte[] AnnexB =
        {
            0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10,
        };

        // One VDG packet (as Dev24wTests): the 20-byte header (sync "3297", the channel id at 5, the payload length from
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

        [Fact]
        public void ApixDomeM2H264ChannelStreamsTheVideoOfTheCamerasVdgStream()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Evidence Apix-Dome/M2 (Led, Lite)", types[DomeM2].DevTypeBrandName + " " + types[DomeM2].DevTypeModelName);
            Assert.Equal("Apix-(Box/E2, Box/E3)", types[new Guid("ECD00FD8-0B64-4D17-B48E-BD96A985682E")].DevTypeModelName);
            Assert.Equal("Apix-MiniBullet/M4", types[new Guid("63EE90F0-A253-4A58-AE2A-51D7056073EC")].DevTypeModelName);

            var requests = new List<string>();
            var stream = VdgPacket(5, new byte[] { 1, 2, 3 }).Concat(VdgPacket(1, AnnexB)).ToArray();
            var camera = Dev5moTests.HttpCamera(path => path.StartsWith("/GetMultimedia.cgi") ? Encoding.ASCII.GetBytes("Mode=H264<br>") : stream, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "apix", DevTypeId = DomeM2, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<H264CameraSource>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                NewRawFrameEventArgs first;
                lock (frames) first = frames[0];
                Assert.Equal(ChannelStreamTypes.SubStreamA, first.StreamType);
                var data = Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(first.Frame).UndecodedRefData;
                Assert.Equal(AnnexB, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests)
                {
                    Assert.StartsWith("GET /GetMultimedia.cgi?CH=0 ", requests[0]);
                    Assert.StartsWith("GET /GetStream.cgi?Video=0 ", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void ApixBoxE2SoundGoesToTheCamerasAudioPortInDatagramsOfTwoHundredBytes()
        {
            // The type's AudioDirect slot (UdpSoundStreamProvider = the first-commit UdpAudioUplink) sends to the camera's
            // port 5432, fixed by its protocol: the stand-in camera listens on a loopback address of its own, so the port
            // is free.
            var random = new Random();
            var address = new IPAddress(new byte[] { 127, (byte)random.Next(1, 255), (byte)random.Next(1, 255), (byte)random.Next(2, 255) });
            var camera = new UdpClient(new IPEndPoint(address, 5432));
            try
            {
                camera.Client.ReceiveTimeout = 10000;
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "apix-box", DevTypeId = new Guid("ECD00FD8-0B64-4D17-B48E-BD96A985682E"),
                    Ip = address.ToString(), Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main)
                });
                byte[] sound = Enumerable.Range(0, 500).Select(i => (byte)i).ToArray();
                try
                {
                    using (var memory = new BytesMemoryManager(1 << 20, 4096))
                        cameraService.SendSound(new RawG711UFrame(memory.CreateReferencedBytesFrom(sound, 0, sound.Length)));
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    Assert.Equal(sound.Take(200).ToArray(), camera.Receive(ref from));
                    Assert.Equal(sound.Skip(200).Take(200).ToArray(), camera.Receive(ref from));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.AudioDirect));
                }
            }
            finally
            {
                camera.Close();
            }
        }
    }
}
