using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The IRZ VKVR plug-in (MacroscopPlugin12.cs, 576827DC-...) loaded by the server's plug-in host: its channel, made
    // through the registry as the server makes it, plays its UDP stream (UdpVideoStream) from a stand-in camera on
    // 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class IrzPluginTests
    {
        // The VKVR channel asks the camera over HTTP to play to the stream's UDP port, sends the play command to the camera's
        // port it named, and hands on the JPEG of each "HRKontur" packet (sequence number and length checked at its tail).
        [Fact]
        public void IrzChannelPlaysTheCamerasUdpPacketsAsJpegFrames()
        {
            Assert.Equal("IRZ VKVR(-01)", PluginFactory.GetDeviceRegistry().DevTypes[new Guid("8F432755-CB1A-4583-AD6B-4B69DA2613A3")].DevTypeBrandName + " " +
                PluginFactory.GetDeviceRegistry().DevTypes[new Guid("8F432755-CB1A-4583-AD6B-4B69DA2613A3")].DevTypeModelName);
            byte[] jpeg = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var commands = new List<byte[]>();
            UdpClient camera = null;
            var web = StandInCameras.HttpCamera(path =>
            {
                if (!path.Contains("cmd=play"))
                    return "OK";
                camera = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(path.Split('=', '&')[1])));
                new Thread(() =>
                {
                    var client = new IPEndPoint(IPAddress.Any, 0);
                    lock (commands) commands.Add(camera.Receive(ref client));
                    foreach (byte sequence in new byte[] { 1, 2 })
                    {
                        var packet = new List<byte>(System.Text.Encoding.ASCII.GetBytes("HRKontur")) { 0, 0, 0, sequence };
                        packet.AddRange(jpeg);
                        packet.AddRange(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, sequence, 0, 0, 0, (byte)jpeg.Length });
                        camera.Send(packet.ToArray(), packet.Count, client);
                    }
                }) { IsBackground = true }.Start();
                return "OK";
            }, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "vkvr", DevTypeId = new Guid("8F432755-CB1A-4583-AD6B-4B69DA2613A3"), Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret", MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<UdpVideoStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames) Assert.Equal(jpeg, frames[0].Frame.UndecodedRefData.Buffer.Skip(frames[0].Frame.UndecodedRefData.Offset).Take(frames[0].Frame.UndecodedRefData.Length).ToArray());
                lock (requests) Assert.Matches("^GET /udpvideo.cgi\\?sport=\\d+&cport=\\d+&cmd=play&ch=1 ", requests[0]);
                lock (commands) Assert.Equal("UDPVIDEOPLAY", System.Text.Encoding.ASCII.GetString(commands[0], 0, 12));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                web.Stop();
                camera?.Close();
            }
        }
    }
}
