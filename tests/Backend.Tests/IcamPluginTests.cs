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
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The iCAM plug-in (006 IcamDevicePlugin.cs) loaded by the server's plug-in host, and its DVRIP driver streaming
    // from a stand-in camera on 127.0.0.1 through a channel of its type.
    [Collection("LogFacade.LogManager")]
    public class IcamPluginTests
    {
        private const string IcamType = "98C84BE7-8D2C-4111-B6CB-7012355529D7";

        [Fact]
        public void ServersPluginHostRegistersTheIcamType()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[new Guid(IcamType)];
            Assert.Equal("iCAM camera", type.DevTypeBrandName + " " + type.DevTypeModelName);
        }

        // DVRIP: an iCAM channel's main stream is the DVRIP reader (FrameStreamProvider) on the type's 34567 data port:
        // login (1000), keep-alive (1006), the claim (1413) on a second connection, the start (1410) on the first; the
        // media packet's I-frame (00 00 01 FC) is handed on when the next frame (00 00 01 FD) starts.
        [Fact]
        public void IcamChannelStreamsItsMainStreamOverDvrip()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var commands = new List<string>();
            new Thread(() =>
            {
                try
                {
                    using (var control = listener.AcceptTcpClient())
                    {
                        var c = control.GetStream();
                        lock (commands) commands.Add(IptronicPluginTests.DvripRead(c)); IptronicPluginTests.DvripWrite(c, 1001, "{ \"AliveInterval\" : 20, \"Ret\" : 100, \"SessionID\" : \"0x0000000B\" }\n");
                        lock (commands) commands.Add(IptronicPluginTests.DvripRead(c)); IptronicPluginTests.DvripWrite(c, 1007, "{ \"Ret\" : 100 }\n");
                        using (var media = listener.AcceptTcpClient())
                        {
                            var m = media.GetStream();
                            lock (commands) commands.Add(IptronicPluginTests.DvripRead(m)); IptronicPluginTests.DvripWrite(m, 1414, "{ \"Ret\" : 100 }\n");
                            lock (commands) commands.Add(IptronicPluginTests.DvripRead(c)); IptronicPluginTests.DvripWrite(c, 1411, "{ \"Ret\" : 100 }\n");
                            byte[] h264 = { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80,
                                0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
                            var payload = new List<byte> { 0, 0, 1, 0xFC, 0, 0, 40, 30, 0, 0x42, 0, 0, 0, 0, 0, (byte)h264.Length };
                            payload.AddRange(h264);
                            payload.AddRange(new byte[] { 0, 0, 1, 0xFD, 0, 0, 0, 2, 0x41, 0x9A });
                            IptronicPluginTests.DvripPacket(m, 0x1FF, 0, payload.ToArray());
                            m.Read(new byte[1], 0, 1);
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(IcamType), Ip = "127.0.0.1", Login = "admin", Password = "",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 34567, new ExternalNetworkPortInfo(((IPEndPoint)listener.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            CameraStreamBase driver = null;
            try
            {
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", commands.ToArray()));
                Assert.IsType<FrameStreamProvider>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (commands) Assert.Equal(new[] { "1000", "1006", "1413", "1410" }, commands.Select(x => x.Split(' ')[0]));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                listener.Stop();
            }
        }
    }
}
