using System;
using System.Collections.Generic;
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
    // The Toshiba plug-in of 006 (MideDor.9.cs, ToshibaPlugin), registered by the server's plug-in host: a channel of its
    // IK-WB0X type started as the server starts it against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class ToshibaPluginTests
    {
        // A camera's HTTP page on loopback: after the request it sends a JPEG picture (between its SOI and EOI markers)
        // every 50 ms until the driver hangs up.
        private static TcpListener JpegCamera(byte[] jpeg, List<string> requests)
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
                        var request = new byte[4096];
                        int read = stream.Read(request, 0, request.Length);
                        lock (requests) requests.Add(Encoding.ASCII.GetString(request, 0, read));
                        var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        while (true)
                        {
                            stream.Write(jpeg, 0, jpeg.Length);
                            Thread.Sleep(50);
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The Toshiba IK-WB0X type (MideDor.9.cs, ToshibaPlugin) streams its MJPEG extra stream with MjpegStream5
        // (GenericMJpegStream.cs): GET /GetData.cgi with the channel's resolution, the pictures cut at their markers.
        [Fact]
        public void ToshibaChannelStreamsTheMjpegPicturesOfGetDataCgi()
        {
            var typeId = new Guid("61D0DDC3-8D6C-4dea-BDF0-EFBBD77F543F");
            Assert.Equal("Toshiba", PluginFactory.GetDeviceRegistry().DevTypes[typeId].DevTypeBrandName);
            var jpeg = new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = JpegCamera(jpeg, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = typeId, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }, UseAlternativeStream = true,
                    AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra)
                    {
                        StreamFormat = VideoStreamFormats.MJPEG, VideoResolution = new System.Drawing.Size(640, 480),
                        IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true
                    }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamB);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.ExtraStream);
                try
                {
                    Assert.IsType<MjpegStream5>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamB, frames[0].StreamType);
                        var data = frames[0].Frame.UndecodedRefData;
                        Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                    }
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (requests) Assert.StartsWith("GET /GetData.cgi?Resolution=640x480 ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
