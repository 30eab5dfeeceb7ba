using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issue 24), part dev24k (session 17): JpegStreamProviderBase on the built HttpStreamSourceBase (the HTTP
    // GET of ContentBase, its response stream cut between the JPEG markers) against part dev24j's stand-in camera on
    // 127.0.0.1, sending JPEG pictures one after another.
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class Dev24kTests
    {
        // A camera of the base as its derived cameras make it: the picture address set in the constructor.
        private class ImageCamera : JpegStreamProviderBase
        {
            public ImageCamera(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
            {
                ContentBase = "http://" + conParams.Address + "/image";
            }
        }

        [Fact]
        public void JpegStreamProviderStreamsEachPictureOfTheHttpStreamAsAFrame()
        {
            var picture = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = Dev24jTests.Camera(requests, "image/jpeg", picture, new[] { "GET /image HTTP/1.1" });
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev24k-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new ImageCamera(conParams, new SubStreamParameters(StreamTypes.Main));
                var frames = new List<RawMJPEGFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add((RawMJPEGFrame)args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (frames)
                {
                    var data = frames[1].UndecodedRefData;
                    Assert.Equal(picture, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.Equal("GET /image HTTP/1.1", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
