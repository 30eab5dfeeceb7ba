using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The CCTV Discover camera plug-in (one of 006's top-level files), loaded by the server's plug-in host: a channel
    // of its type made through the registry, its vendor TCP driver (CameraStreamProvider6) streaming from a stand-in
    // camera on 127.0.0.1, and the driver's PTZ (StreamPtzController) on the camera's control port.
    [Collection("LogFacade.LogManager")]
    public class CctvDiscoverPluginTests
    {
        // Vendor TCP: the CCTV Discover type's CameraStreamProvider6 opens the camera's control and data ports (the
        // channel's saved ports 9000 and 9001), logs in as MideDorConnection does (a request on the control port, the
        // stream's sizes back on the data port, the confirmation), then reads the data port's packets (a 16-byte header
        // with the type and the payload's length) and hands the main stream's MPEG-4 pictures to the server's main stream.
        [Fact]
        public void CctvDiscoverChannelStreamsTheVendorTcpCamerasMainStream()
        {
            var control = new TcpListener(IPAddress.Loopback, 0);
            var data = new TcpListener(IPAddress.Loopback, 0);
            control.Start();
            data.Start();
            var commands = new List<byte[]>();
            new Thread(() =>
            {
                try
                {
                    using (var controlClient = control.AcceptTcpClient())
                    using (var dataClient = data.AcceptTcpClient())
                    {
                        var controlStream = controlClient.GetStream();
                        var dataStream = dataClient.GetStream();
                        for (int n = 0; n < 2; n++)
                        {
                            var command = new byte[12];
                            for (int read = 0; read < 12; )
                                read += controlStream.Read(command, read, 12 - read);
                            lock (commands) commands.Add(command);
                            if (n == 0) // the main stream 640 x 480, the alternative one 320 x 240
                                dataStream.Write(new byte[] { 0, 0, 0, 0, 0x80, 2, 0xE0, 1, 0x40, 1, 0xF0, 0, 0, 0, 0, 0 }, 0, 16);
                        }
                        var vop = new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };
                        var packet = new byte[] { 0x80, 0, 0, 0, (byte)vop.Length, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 }.Concat(vop).ToArray();
                        for (;; Thread.Sleep(50))
                            dataStream.Write(packet, 0, packet.Length);
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listeners
            }) { IsBackground = true }.Start();
            var cameraService = DevicePluginChannelTests.Channel(new Guid("281A57C5-77B5-49C0-8607-23D06626053E"), VideoStreamFormats.MPEG4,
                new Dictionary<int, int> { { 9000, ((IPEndPoint)control.LocalEndpoint).Port }, { 9001, ((IPEndPoint)data.LocalEndpoint).Port } });
            CameraStreamBase driver = null;
            try
            {
                var frame = DevicePluginChannelTests.FirstMainFrame(cameraService, out driver);
                Assert.Equal("CameraStreamProvider6", driver.GetType().Name);
                Assert.Equal(ChannelStreamTypes.SubStreamA, frame.StreamType);
                Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frame.Frame);
                lock (commands)
                {
                    Assert.Equal(new byte[] { 1, 0, 34, 0, 0, 0, 12, 0, 3, 0, 0, 0 }, commands[0]);
                    Assert.Equal(new byte[] { 1, 0, 2, 0, 0, 0, 12, 0, 1, 0, 0, 0 }, commands[1]);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                control.Stop();
                data.Stop();
            }
        }

        // The CCTV Discover camera's PTZ (CameraStreamProvider6's StreamPtzController): once the driver has logged in on the
        // control port (its two commands), a move and its stop go there as the vendor's 12-byte commands.
        [Fact]
        public void CctvDiscoverPtzSendsItsCommandsOnTheControlPort()
        {
            var control = new TcpListener(IPAddress.Loopback, 0);
            var data = new TcpListener(IPAddress.Loopback, 0);
            control.Start();
            data.Start();
            var commands = new List<byte[]>();
            new Thread(() =>
            {
                try
                {
                    using (var controlClient = control.AcceptTcpClient())
                    using (var dataClient = data.AcceptTcpClient())
                    {
                        var controlStream = controlClient.GetStream();
                        for (int n = 0; ; n++)
                        {
                            var command = new byte[12];
                            for (int read = 0; read < 12; )
                            {
                                int count = controlStream.Read(command, read, 12 - read);
                                if (count <= 0)
                                    return;
                                read += count;
                            }
                            lock (commands) commands.Add(command);
                            if (n == 0) // the stream sizes
                                dataClient.GetStream().Write(new byte[] { 0, 0, 0, 0, 0x80, 2, 0xE0, 1, 0x40, 1, 0xF0, 0, 0, 0, 0, 0 }, 0, 16);
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listeners
            }) { IsBackground = true }.Start();
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid("281A57C5-77B5-49C0-8607-23D06626053E"), Ip = "127.0.0.1", Login = "admin",
                Password = "secret", MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 },
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>
                {
                    { 9000, new ExternalNetworkPortInfo(((IPEndPoint)control.LocalEndpoint).Port, true) },
                    { 9001, new ExternalNetworkPortInfo(((IPEndPoint)data.LocalEndpoint).Port, true) }
                }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (commands) return commands.Count >= 2; }, 10000));
                var ptz = ((global::IPtzControllerFactory)driver).CreatePtzController();
                ptz.ContiniousMove(50, -30);
                ptz.Stop();
                Assert.True(SpinWait.SpinUntil(() => { lock (commands) return commands.Count >= 4; }, 10000));
                lock (commands)
                {
                    Assert.Equal(new byte[] { 1, 0, 64, 0, 0, 0, 12, 0, 50, 226, 0, 0 }, commands[2]);
                    Assert.Equal(new byte[] { 1, 0, 64, 0, 0, 0, 12, 0, 0, 0, 0, 0 }, commands[3]);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                control.Stop();
                data.Stop();
            }
        }
    }
}
