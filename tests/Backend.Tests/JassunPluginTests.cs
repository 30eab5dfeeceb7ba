using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The JassunJSI H.264 provider, made as its plug-in makes it, against a stand-in camera on 127.0.0.1 that serves
    // /api/video over plain HTTP; its stream is cut by the drivers' parsers: ChunkParser (the parser hook's return
    // type) joined to 003's ParserParameters, BorderPatternMatcher to PatternParser3, read by PatternParser2.
    [Collection("LogFacade.LogManager")]
    public class JassunPluginTests
    {
        internal static readonly byte[] StartCode = { 0, 0, 0, 1 };

        internal static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x80 };

        internal static readonly byte[] Pps = { 0x68, 0xC0 };

        internal static readonly byte[] Idr = { 0x65, 0x88, 0x84, 0x21, 0x10 }; // first_mb 0, I slice

        // As the camera server starts a channel: the plug-in host gives the drivers their memory manager and log.
        private static CameraStreamBase CreateStream(string typeName, string address, StreamTypes streamType)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "jassun-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            return (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams,
                new SubStreamParameters(streamType));
        }

        internal static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !bytes.Skip(bytes.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        private static List<Gardalor.Frames.Video.RawVideoFrame> Play(TcpListener camera, StreamTypes streamType)
        {
            var frames = new List<Gardalor.Frames.Video.RawVideoFrame>();
            var driver = CreateStream("IpDevices.JassunJSI.H264FrameProvider", "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, streamType);
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add((Gardalor.Frames.Video.RawVideoFrame)args.Frame); };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
            }
            return frames;
        }

        // The main stream asks for h264(1); the stream, cut at each start code, comes out as key frames holding the
        // parameter sets and the slice.
        [Fact]
        public void JassunH264ProviderStreamsKeyFramesOfTheIndexedRequest()
        {
            var requests = new List<string>();
            var camera = StandInCameras.Camera(requests, "GET /api/video?encode=h264(1) HTTP/1.1");
            try
            {
                var frames = Play(camera, StreamTypes.Main);
                Gardalor.Frames.Video.RawVideoFrame first;
                lock (frames) first = frames[0];
                var frame = Assert.IsType<RawH264IFrame>(first);
                var expected = StartCode.Concat(Sps).Concat(StartCode).Concat(Pps).Concat(StartCode).Concat(Idr).ToArray();
                var data = frame.UndecodedRefData;
                Assert.Equal(expected, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests) Assert.Equal("GET /api/video?encode=h264(1) HTTP/1.1", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // A camera refusing the indexed request (a sub-stream asks for h264(2)) is asked again, on a new connection,
        // without the index.
        [Fact]
        public void JassunH264ProviderFallsBackToTheRequestWithoutAnIndex()
        {
            var requests = new List<string>();
            var camera = StandInCameras.Camera(requests, "GET /api/video?encode=h264 HTTP/1.1");
            try
            {
                Assert.IsType<RawH264IFrame>(Play(camera, StreamTypes.Sub)[0]);
                lock (requests)
                {
                    Assert.Equal("GET /api/video?encode=h264(2) HTTP/1.1", requests[0]);
                    Assert.Equal("GET /api/video?encode=h264 HTTP/1.1", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
