using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issue 24), part dev24n (session 18): the Axis audio receive (AxisAudioReceiver on AxisAudioStreamReaderBase,
    // its SoundFrameAssembler = 003's AudioFrameDispatcher, its multipart parser = HttpBodyChunkParser) against part
    // dev24j's stand-in camera on 127.0.0.1 sending /axis-cgi/audio/receive.cgi's multipart sound.
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class Dev24nTests
    {
        private static byte[] Part(string contentType, byte[] sound)
        {
            return Encoding.ASCII.GetBytes("\r\n--myboundary\r\nContent-Type: " + contentType + "\r\nContent-Length: " + sound.Length + "\r\n\r\n")
                .Concat(sound).ToArray();
        }

        // Each part's own content type picks its codec: a G.711 part comes out as one mu-law frame of its bytes, a G.726
        // part as a G.726 frame.
        [Fact]
        public void AxisAudioReceiverDeliversEachPartAsASoundFrameOfItsCodec()
        {
            var g711 = Enumerable.Range(0, 320).Select(i => (byte)i).ToArray();
            var g726 = Enumerable.Range(0, 120).Select(i => (byte)(255 - i)).ToArray();
            var requests = new List<string>();
            var camera = Dev24jTests.Camera(requests, "multipart/x-mixed-replace; boundary=--myboundary",
                Part("audio/basic", g711).Concat(Part("audio/G726-32", g726)).ToArray(),
                new[] { "GET /axis-cgi/audio/receive.cgi?httptype=multipart HTTP/1.1" });
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev24n-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(AxisAudioReceiver), conParams, new SubStreamParameters(StreamTypes.Main));
                var frames = new List<RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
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
                    var data = Assert.IsType<RawG711UFrameEx>(frames[0]).UndecodedRefData;
                    Assert.Equal(g711, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                    data = Assert.IsType<RawG726Frame>(frames[1]).UndecodedRefData;
                    Assert.Equal(g726, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.Equal("GET /axis-cgi/audio/receive.cgi?httptype=multipart HTTP/1.1", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
