using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using GardalorServer;
using Xunit;

namespace Backend.Tests
{
    // A live H.264 channel recorded by the server's archive reads back decodable. The camera (RTSP over TCP on
    // loopback) sends its parameter sets (SPS, PPS) as units of their own before each key slice; the camera layer's
    // frame builder keeps them as the key frame's SpecInitData, and the archive keeps a frame's bytes only. An HEVC key
    // frame in the archive's frame layout reads back with its parameter sets and decodes too.
    [Collection("LogFacade.LogManager")]
    public class ArchiveH264Tests : IDisposable
    {
        // A key frame of 32 x 32 as libavcodec's x264 encoder writes it (dark left half, bright right half): SPS, PPS,
        // then the IDR slice (CpuDecodingTests' key frame).
        static readonly byte[] KeyFrame = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");

        static readonly byte[] Sps = KeyFrame.Skip(4).Take(21).ToArray();

        static readonly byte[] Pps = KeyFrame.Skip(29).Take(4).ToArray();

        static readonly byte[] Idr = KeyFrame.Skip(36).ToArray();

        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-h264-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        static byte[] Rtp(ushort seq, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
        }

        static string ReadRequest(Stream stream)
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

        // An H.264 camera's RTSP server on loopback: after PLAY, SPS, PPS and the key slice every 50 ms.
        static TcpListener RtspCamera(out int port, CancellationToken stop)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int p = ((IPEndPoint)listener.LocalEndpoint).Port;
            port = p;
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        string request;
                        while ((request = ReadRequest(stream)) != null)
                        {
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                            {
                                string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";
                                answer = head + "Content-Base: rtsp://127.0.0.1:" + p + "/PSIA/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            }
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY") && !stop.IsCancellationRequested && seq < 600; seq += 3)
                            {
                                bytes = Rtp(seq, false, Sps).Concat(Rtp((ushort)(seq + 1), false, Pps)).Concat(Rtp((ushort)(seq + 2), true, Idr)).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // The driver hung up or the test ended first.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The PSIA H.264 driver as a plug-in registers it for the channel's main stream; Last is the running one.
        class H264Stream : PsiaH264Stream
        {
            public static H264Stream Last;

            public H264Stream(ConnectionParameters conParams, SubStreamParameters subParams)
                : base(conParams, subParams)
            {
                Last = this;
            }
        }

        sealed class Taker : Gardalor.Archiving.FrameCallback
        {
            public readonly List<ArchiveFramesMessage> Batches = new List<ArchiveFramesMessage>();
            public readonly ManualResetEvent Completed = new ManualResetEvent(false);

            public void SendMessage(ArchiveFramesMessage message)
            {
                lock (Batches)
                    Batches.Add(message.GetCopy());
            }

            public void SetCompleted(bool completed) { Completed.Set(); }

            public bool CanAcceptFrames() { return true; }
        }

        // Hands the decoding service the frame read back from the archive, as a channel hands it its frames.
        sealed class ReadBack : IRawFramesProvider
        {
            public IQueueWriter<FrameRef> Queue;

            public Guid SourceId { get; } = Guid.NewGuid();

            public void AttachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId, IQueueWriter<FrameRef> queue) { Queue = queue; }

            public void DetachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId) { Queue = null; }
        }

        [Fact]
        public void RecordedH264KeyFrameReadsBackWithItsParameterSetsAndDecodes()
        {
            Guid driveId = Guid.NewGuid();
            var baseDir = Path.Combine(_dir, "drive1");
            Directory.CreateDirectory(baseDir);
            new ArchiveLogicDriveConfig(Path.Combine(baseDir, "ArchiveLogicDrive.xml"), driveId, ArchiveManager2.ServerSourceId, baseDir).Serialize();
            var config = new ArchiveConfig(Path.Combine(_dir, "archive.xml"));
            var drives = new List<ArchiveDriveSettings>
            {
                new ArchiveDriveSettings { DriveName = _dir, Path = "drive1", DriveStatus = ArchiveDriveStatus.Correct, DriveId = driveId, MinFreeSpace = 1000, MaxArchiveSize = 1000, EnableArchiveOnDrive = true },
            };
            var stopCamera = new CancellationTokenSource();
            int port;
            var camera = RtspCamera(out port, stopCamera.Token);
            // The camera log is not under _dir: the plug-in keeps its log manager (static) for the tests after this one.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "backend-tests-log"), "Cameras")));

            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            ArchiveManager2 archive = null;
            RealTimeChannelManager channels = null;
            SecChannel channel = null;
            H264Stream.Last = null;
            try
            {
                // As ArchiveRecordingTests: with no licence key the start fails while its services come up.
                var state = ServerRuns.WaitForStart(run);
                for (var i = 0; i < 100 && !IpDevicesCommon.SystemStarted; i++)
                    Thread.Sleep(100);
                IpDevicesCommon.SystemStarted = true;

                ServerContext.ServerSettings.archiveDrivesList.AddRange(drives);
                var configController = run.Services.Resolve<ICommonConfigController>();
                var binding = run.Services.Resolve<IChannelBindingSource>();
                archive = new ArchiveManager2(config, false, new ArchiveDrivesService(), binding, configController);
                archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
                ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(archive.CommonConfigReader, config), drives, drives, new List<Guid>(), new List<string>(), config, ArchiveManager2.ServerSourceId);

                var devType = new DevType_RegInfo { DeviceTypeGuid = Guid.NewGuid() };
                devType.GetCameraService = (conParams, subParams) =>
                {
                    var service = new CameraService(conParams, subParams);
                    service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(H264Stream);
                    return service;
                };
                PluginFactory.GetDeviceRegistry().RegisterDevType(devType);
                channel = new SecChannel
                {
                    Name = "cam", DevTypeId = devType.DeviceTypeGuid, Ip = "127.0.0.1:" + port, ArchiveEnabled = true,
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(554, false) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                };
                var common = configController.GetCommonConfig();
                common.ChannelsConfig.AddChannel(common.ChannelsConfig.RootSecObject, channel);
                Assert.True(archive.RegisterArchiveChannel(ArchiveManager2.ServerSourceId, channel.Id, channel.Name, ArchiveChannelType.Main, ThinningPlan.GetThinningsPlanForChannel(channel, new ArchiveQueue(true))));
                archive.Init();

                run.Services.Resolve<IAnalyserHost>().InitializeAnalysersFabric(archive, archive, new ClusterReplicationService(null, null, null, null, null, null));
                channels = (RealTimeChannelManager)run.Services.Resolve<IRtChannelsController>();
                channels.AddChannelInServer(channel.Id, ChannelInServerType.Default);
                var start = DateTime.UtcNow;
                channels.StartRtChannel(channel.Id);

                var request = new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Video, channel.Id);
                List<RecordFragment> fragments = null;
                var deadline = DateTime.UtcNow.AddSeconds(60);
                do
                {
                    Thread.Sleep(200);
                    using (var reader = archive.GetMediaReader(request))
                        fragments = reader.FindFragments(start.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
                }
                while ((fragments.Count == 0 || fragments[0].ToTimeUtc - fragments[0].FromTimeUtc < TimeSpan.FromMilliseconds(300)) && DateTime.UtcNow < deadline);
                LiveStreamStop.Await(() => channels.StopRtChannel(channel.Id), H264Stream.Last);
                var fragment = Assert.Single(fragments);

                // The key frame at the stretch's start, read back through the server's archive frames service.
                var registry = new ServiceRegistry2();
                new ArchiveModule().RegisterServices(registry, new ExecutionContext(null));
                registry.RegisterInstance<ArchiveReader>(archive);
                var link = new FrameLink(channel.Id, fragment.FromTimeUtc, null);
                var p = new ArchiveFramesReceiverParams(Guid.NewGuid(), channel.Id, link, null, Guid.NewGuid(), false, 1, false, false, false, true, SearchTypes.Nearest, false);
                var taker = new Taker();
                var receiver = registry.Resolve<ArchiveFramesReceiverFabric>().GetFramesReceiver(p, taker, 1);
                receiver.Run();
                Assert.True(taker.Completed.WaitOne(10000));
                receiver.Stop();
                var frame = Assert.Single(taker.Batches, m => m.frame != null).frame;
                var key = Assert.IsType<RawH264IFrame>(frame.FrameWrapper.Frame);
                Assert.Equal(new byte[] { 0, 0, 0, 1 }.Concat(Sps).Concat(new byte[] { 0, 0, 0, 1 }).Concat(Pps), key.SpecInitData);

                // The server's decoding service decodes it (a synchronous request, as the motion collector asks).
                var source = new ReadBack();
                var subscriber = new IFrameSubscriber(Guid.NewGuid(), VideoRequiredTypes.Motion | VideoRequiredTypes.Scene, 5);
                using (var decoder = binding.CreateCpuSyncDistributor(source, ChannelStreamTypes.SubStreamA, subscriber))
                {
                    source.Queue.Enqueue(frame);
                    IDecodedFrame decoded = null;
                    var watch = Stopwatch.StartNew();
                    while ((decoded = decoder.DecodeNext(true)) == null && watch.ElapsedMilliseconds < 3000)
                        Thread.Sleep(10);
                    var image = Assert.IsType<ReferencedVideoFrame>(decoded).GetImageData();
                    Assert.Equal(32, image.Width);
                    Assert.Equal(32, image.Height);
                    Assert.InRange(image.Data[(16 * 32 + 2) * 3], 20, 60);
                    Assert.InRange(image.Data[(16 * 32 + 29) * 3], 180, 230);
                    ((IDisposable)decoded).Dispose();
                }
            }
            finally
            {
                stopCamera.Cancel();
                if (channels != null && channel != null)
                    channels.RemoveRtChannel(channel.Id);
                if (channel != null)
                    run.Services.Resolve<ICommonConfigController>().GetCommonConfig().ChannelsConfig.RemoveSecChannel(channel.Id);
                if (archive != null)
                    archive.Shutdown();
                foreach (var drive in drives)
                    ServerContext.ServerSettings.archiveDrivesList.Remove(drive);
                run.Terminator.Terminate(0, "test");
                run.Stop();
                camera.Stop();
            }
        }

        // An HEVC key frame of 64 x 64 as libavcodec's x265 encoder writes it (dark left half, bright right half): VPS,
        // SPS, PPS, then the IDR slice.
        static readonly byte[] HevcKeyFrame = Convert.FromBase64String(
            "AAAAAUABDAH//wQIAAADAJ+oAAADAAAeugJAAAAAAUIBAQQIAAADAJ+oAAADAAAeoCCBBZbpKTC5oCAAAAMAIAAAAwMhAAAAAUQBwHGBEgAAASgBreDRF//JtchD3Yv9vuA=");

        // An HEVC key frame in the archive's frame layout reads back (the frame made from its bytes by the decoding
        // service, as the archive's read path makes it) with its parameter sets, and the decoding service decodes it.
        [Fact]
        public void ArchivedHevcKeyFrameReadsBackWithItsParameterSetsAndDecodes()
        {
            var registry = new ServiceRegistry2();
            new FrameModule().RegisterServices(registry, null);
            registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
            registry.Register<ICommonConfigReader, CommonConfigHolder>();
            registry.RegisterInstance(new CommonConfig());
            var service = registry.Resolve<FrameDecodingService>();
            var written = RawFrameWrapper.CreateFromRawFrame(new RawHevcIFrame(new ByteArrayReference(HevcKeyFrame), HevcKeyFrame.Take(79).ToArray()) { TimeStamp = DateTime.UtcNow });
            written.Id = new FrameId { SeqId = Guid.NewGuid(), NumInSeq = 1 };
            var file = new MemoryStream();
            new ArchiveFrame(service)
            {
                frame = written,
                Header = new ArchiveFrameHeader { SourceId = Guid.NewGuid(), Time = written.TimeStamp, FrameId = written.Id, FrameType = FrameTypes.Video, EncodingFormat = FrameEncodingFormats.HevcI },
            }.WriteTo(file);
            file.Position = 0;
            var read = new ArchiveFrame(service);
            Assert.True(read.ReadFrom(file) > 0);
            var key = Assert.IsType<RawHevcIFrame>(read.frame.Frame);
            Assert.Equal(HevcKeyFrame.Take(79), key.SpecInitData);

            var source = new ReadBack();
            var subscriber = new IFrameSubscriber(Guid.NewGuid(), VideoRequiredTypes.Motion | VideoRequiredTypes.Scene, 5);
            using (var decoder = registry.Resolve<IChannelBindingSource>().CreateCpuSyncDistributor(source, ChannelStreamTypes.SubStreamA, subscriber))
            {
                source.Queue.Enqueue(new FrameRef(read.frame, source.SourceId));
                IDecodedFrame decoded = null;
                var watch = Stopwatch.StartNew();
                while ((decoded = decoder.DecodeNext(true)) == null && watch.ElapsedMilliseconds < 3000)
                    Thread.Sleep(10);
                var image = Assert.IsType<ReferencedVideoFrame>(decoded).GetImageData();
                Assert.Equal(64, image.Width);
                Assert.InRange(image.Data[(32 * 64 + 4) * 3], 20, 60);
                Assert.InRange(image.Data[(32 * 64 + 60) * 3], 180, 230);
                ((IDisposable)decoded).Dispose();
            }
        }
    }
}
