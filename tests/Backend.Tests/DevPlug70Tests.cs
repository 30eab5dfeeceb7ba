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
    // Issues 24, 29-31 (part devPlug70, session 23): the BRINEVAN plug-in (006 MacroscopPlugin24.cs) loaded by the
    // server's plug-in host; its ABR type's MJPEG main stream (MjpegCameraSource, the VDG HTTP stream) from
    // Dev5moTests' web camera on 127.0.0.1: the codec asked of /GetMultimedia.cgi, then the VDG packets of /GetStream.cgi.
    [Collection("LogFacade.LogManager")]
    public class DevPlug70Tests
    {
        private static readonly Guid Abr = new Guid("2D21B065-BB0C-4BFF-8096-25FEB89D5093");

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
        public void BrinevanAbrChannelStreamsThePicturesOfTheCamerasVdgStream()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("BRINEVAN ABR", types[Abr].DevTypeBrandName + " " + types[Abr].DevTypeModelName);
            Assert.Equal("ABC-i(2xx,4xx,6xx)(P,VP,VRP)", types[new Guid("D5D62EBA-A314-4FD0-A9C4-B29AE7D0F356")].DevTypeModelName);
            Assert.Equal("ABC-i(31x,41x,61x)(FR,FP,VP,VRP)", types[new Guid("EBE511C5-31FD-48D9-BD0D-00A0EF22A9E2")].DevTypeModelName);

            var requests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xDB, 1, 2, 3, 0xFF, 0xD9 };
            var stream = VdgPacket(1, new byte[] { 7 }).Concat(VdgPacket(4, jpeg)).ToArray();
            var camera = Dev5moTests.HttpCamera(path => path.StartsWith("/GetMultimedia.cgi") ? Encoding.ASCII.GetBytes("Mode=MJPEG<br>") : stream, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "abr", DevTypeId = Abr, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<MjpegCameraSource>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                Gardalor.Frames.RawFrame first;
                lock (frames) first = frames[0].Frame;
                var data = Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(first).UndecodedRefData;
                Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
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
    }
}
