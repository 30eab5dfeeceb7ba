using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Threading;
using Basic.Device.Storage.SD;
using Basic.Parsing.ContentLevel.Wav;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the SDP parsers log through the host's log manager
    public class Basic8Tests
    {
        // The 44 header bytes Python's wave module writes for 8000 Hz, mono, 16-bit PCM with 1600 samples.
        private static readonly byte[] PythonWaveHeader =
        {
            0x52, 0x49, 0x46, 0x46, 0xa4, 0x0c, 0x00, 0x00, 0x57, 0x41, 0x56, 0x45, 0x66, 0x6d, 0x74, 0x20,
            0x10, 0x00, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0x40, 0x1f, 0x00, 0x00, 0x80, 0x3e, 0x00, 0x00,
            0x02, 0x00, 0x10, 0x00, 0x64, 0x61, 0x74, 0x61, 0x80, 0x0c, 0x00, 0x00,
        };

        [Fact]
        public void WavHeaderIsReadFromAWaveFilesStartAndAnotherRiffFormIsRefused()
        {
            var file = new MemoryStream();
            file.Write(PythonWaveHeader, 0, PythonWaveHeader.Length);
            file.Write(new byte[3200], 0, 3200);
            file.Position = 0;

            var header = new WavHeader();
            header.Parse(file);

            Assert.Equal(44, file.Position);
            Assert.Equal("RIFF", header.ChunkId);
            Assert.Equal(3236u, header.ChunkSize);
            Assert.Equal((ushort)1, header.AudioFormat);
            Assert.Equal((ushort)1, header.ChannelCount);
            Assert.Equal(8000u, header.SampleRate);
            Assert.Equal(16000u, header.ByteRate);
            Assert.Equal((ushort)2, header.BlockAlign);
            Assert.Equal((ushort)16, header.BitsPerSample);
            Assert.Equal("data", header.DataId);
            Assert.Equal(3200u, header.DataSize);

            var avi = (byte[])PythonWaveHeader.Clone();
            avi[8] = (byte)'A'; avi[9] = (byte)'V'; avi[10] = (byte)'I'; avi[11] = (byte)' ';
            Assert.Throws<WAVFormatException>(() => new WavHeader().Parse(avi));
        }

        // A camera's DESCRIBE answer with an H.265 video track: VideoStreamInfo picks the codec from the rtpmap line
        // itself, whatever format the channel was set to.
        [Fact]
        public void VideoStreamInfoPicksTheCodecOfTheCamerasVideoTrackFromItsRtpmap()
        {
            const string describe =
                "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1:554/stream1/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\nb=AS:4096\r\na=rtpmap:96 H265/90000\r\na=control:trackID=1\r\n" +
                "m=audio 0 RTP/AVP 0\r\na=rtpmap:0 PCMU/8000\r\na=control:trackID=2\r\n";

            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "basic8-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var info = new VideoStreamInfo { RequestedStreamType = NetworkStreamType.VideoOnly };
            Assert.True(info.ConfigureStreams(describe, false));

            Assert.IsType<HevcVideoCodec>(info.SetupState);
            Assert.Equal(96, info.VideoPayloadType);
            Assert.Equal(4096, info.VideoBitrate);
            Assert.Equal(NetworkStreamType.VideoOnly, info.ResolvedStreamType);

            var unknown = new VideoStreamInfo { RequestedStreamType = NetworkStreamType.VideoOnly };
            Assert.False(unknown.ConfigureStreams(describe.Replace("H265/90000", "VP8/90000"), false));
        }

        // A Modbus TCP unit on loopback with eight coils from address 16: it answers read coils (1), write single
        // coil (5) and read discrete inputs (2, the second input closed) as the protocol says, and an illegal data
        // address (exception 2) for a coil past the eighth.
        private static Thread ModbusUnit(TcpListener listener, List<byte[]> requests)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var coils = new bool[8];
                        while (true)
                        {
                            var header = new byte[7];
                            for (int got = 0; got < 7; )
                            {
                                int n = stream.Read(header, got, 7 - got);
                                if (n <= 0) return;
                                got += n;
                            }
                            var pdu = new byte[((header[4] << 8) | header[5]) - 1];
                            for (int got = 0; got < pdu.Length; got += stream.Read(pdu, got, pdu.Length - got)) { }
                            var request = new byte[7 + pdu.Length];
                            Buffer.BlockCopy(header, 0, request, 0, 7);
                            Buffer.BlockCopy(pdu, 0, request, 7, pdu.Length);
                            lock (requests) requests.Add(request);
                            int address = ((pdu[1] << 8) | pdu[2]) - 16;
                            byte[] answer;
                            if (pdu[0] == 5 && address >= 0 && address < 8)
                            {
                                coils[address] = pdu[3] == 0xFF;
                                answer = pdu;
                            }
                            else if (pdu[0] == 2)
                            {
                                answer = new byte[] { 2, 1, 0x02 }; // of the inputs asked for, the second is closed
                            }
                            else if (pdu[0] == 1)
                            {
                                int bits = 0;
                                for (int i = 0; i < ((pdu[3] << 8) | pdu[4]); i++)
                                    if (coils[address + i]) bits |= 1 << i;
                                answer = new byte[] { 1, 1, (byte)bits };
                            }
                            else
                            {
                                answer = new byte[] { (byte)(pdu[0] | 0x80), 2 };
                            }
                            var reply = new byte[7 + answer.Length];
                            Buffer.BlockCopy(header, 0, reply, 0, 4);
                            reply[5] = (byte)(answer.Length + 1);
                            reply[6] = header[6];
                            Buffer.BlockCopy(answer, 0, reply, 7, answer.Length);
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { } // the connection was closed or the listener stopped
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        [Fact]
        public void ModbusOutputsControllerSwitchesACoilReadsTheCoilsBackAndReportsTheUnitsException()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<byte[]>();
            var unit = ModbusUnit(listener, requests);
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                "", "", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo> { { 502, new ExternalNetworkPortInfo(port, false) } },
                null, null, null, false, false, false);
            var info = new ModbusDeviceInfo(1, 8, 0, 4, 16);
            var connection = new ModbusTcpConnection(conParams, info, new StandardTcpClientFactory(), new BytesMemoryManager(1 << 20, 4096));
            try
            {
                connection.Connect();
                var outputs = new ModbusDigitalOutputsController(connection, conParams, info);

                outputs.SetOutput(2, 1);
                var states = outputs.GetOutputsStates();

                Assert.Equal(new[] { 0, 0, 1, 0 }, states.ConvertAll(p => p.Value));
                Assert.Equal(new[] { 0, 1, 2, 3 }, states.ConvertAll(p => p.Index));
                // write coil 18 on, then read 4 coils from 16; each with its transaction id, protocol 0 and length 6
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 6, 1, 5, 0, 18, 0xFF, 0 }, requests[0]);
                Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 6, 1, 1, 0, 16, 0, 4 }, requests[1]);

                var refused = Assert.Throws<ModbusException>(() => outputs.SetOutput(9, 1));
                Assert.Contains("недоступен", refused.Message);
            }
            finally
            {
                connection.Dispose();
                listener.Stop();
                unit.Join(5000);
            }
            Assert.False(unit.IsAlive);
        }

        // A camera's SD card over HTTP: the downloader lists the recordings after a time and fetches each file.
        private class SdCardDownloader : FileDownloadPipeline
        {
            private readonly string _baseUrl;
            private readonly List<RemoteFileInfo> _files;

            public SdCardDownloader(string baseUrl, List<RemoteFileInfo> files)
            {
                _baseUrl = baseUrl;
                _files = files;
            }

            protected override int GetChunkCount() => 1; // megabytes (the first-commit downloaders give 60)

            protected override WebResponse OpenDownload(RemoteFileInfo fileInfo) => WebRequest.Create(_baseUrl + fileInfo.FileName).GetResponse();

            protected override List<RemoteFileInfo> GetFilesSince(DateTime since) => _files.Where(f => f.StartTime >= since).ToList();
        }

        [Fact]
        public void ArchiveDownloadPipelineHandsOutTheCardsFilesInOrderAndThenSaysNoMoreFiles()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "basic8-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var card = new HttpListener();
            card.Prefixes.Add("http://127.0.0.1:" + port + "/");
            card.Start();
            var served = new List<string>();
            var server = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = card.GetContext();
                        lock (served) served.Add(context.Request.Url.AbsolutePath);
                        var body = System.Text.Encoding.ASCII.GetBytes("recording " + context.Request.Url.AbsolutePath);
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { } // the listener was stopped
            });
            server.IsBackground = true;
            server.Start();
            var start = new DateTime(2024, 5, 1, 10, 0, 0);
            var downloader = new SdCardDownloader("http://127.0.0.1:" + port + "/sd/", new List<RemoteFileInfo>
            {
                new RemoteFileInfo(start, start.AddMinutes(1), "0001.mp4"),
                new RemoteFileInfo(start.AddMinutes(1), start.AddMinutes(2), "0002.mp4", 18),
            });
            try
            {
                downloader.Start(start);
                var contents = new List<string>();
                DownloadedFile file;
                while (downloader.GetNextFile(10000, out file) == DownloadStatus.Success)
                {
                    using (file)
                        contents.Add(file.Info.FileName + ": " + System.Text.Encoding.ASCII.GetString(file.Content.Buffer, file.Content.Offset, file.Content.Length));
                }

                Assert.Equal(new[] { "0001.mp4: recording /sd/0001.mp4", "0002.mp4: recording /sd/0002.mp4" }, contents);
                Assert.Equal(new[] { "/sd/0001.mp4", "/sd/0002.mp4" }, served);
            }
            finally
            {
                downloader.Stop();
                card.Stop();
                server.Join(5000);
            }
            Assert.False(server.IsAlive);
        }

        // An I/O module's alarm channel: the server's plug-in sets the stream going, and the module's unit number
        // and port counts are known.
        private class IoModuleAlarmStream : Basic.Protocols.Modbus.ModbusAlarmInputSubStream
        {
            public IoModuleAlarmStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
            {
            }

            protected override ModbusDeviceInfo GetModbusDeviceInfomation() => new ModbusDeviceInfo(1, 4, 0, 4, 16);
        }

        [Fact]
        public void ModbusAlarmStreamPollsTheUnitsInputsReportsTheClosedOneAndSendsItsPlaceholderPicture()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "basic8-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<byte[]>();
            var unit = ModbusUnit(listener, requests);
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                "", "", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo> { { 502, new ExternalNetworkPortInfo(((IPEndPoint)listener.LocalEndpoint).Port, false) } },
                null, null, null, false, false, false);
            Gardalor.IpDevices.IpDevicesCommon.SystemStarted = true;
            var stream = new IoModuleAlarmStream(conParams, new SubStreamParameters(StreamTypes.Main));
            var inputs = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            var frames = new List<Gardalor.Frames.RawFrame>();
            stream.EventReceived += (sender, e) =>
            {
                var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (inputs) inputs.Add(input);
            };
            stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            stream.SwitchToFastRetry();
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count >= 3; }, 20000));
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 5000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                listener.Stop();
                unit.Join(5000);
            }

            lock (requests)
                Assert.All(requests, r => Assert.Equal(new byte[] { 0, 6, 1, 2, 0, 0, 0, 4 }, r.Skip(4).ToArray())); // read 4 inputs from 0
            lock (inputs) // the first poll gives every input's level; the same levels polled again give nothing
                Assert.Equal(new[] { "1=0", "2=1", "3=0", "4=0" }, inputs.Select(i => i.InputNumber + "=" + i.Level).OrderBy(t => t));
            lock (frames)
            {
                var picture = frames[0].UndecodedRefData;
                Assert.Equal(FrameKinds.MockMjpegPayload, picture.Buffer.Skip(picture.Offset).Take(picture.Length).ToArray());
            }
        }
    }
}
