using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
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
    // A live channel with its archive on, started by the running server, records its frames into the server's archive,
    // which reads them back by time, also after the server's next start.
    [Collection("LogFacade.LogManager")]
    public class ArchiveRecordingTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-recording-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        static byte[] Jpeg(int i)
        {
            return new byte[] { 0xFF, 0xD8, (byte)i, (byte)(i + 1), (byte)(i + 2), 0xFF, 0xD9 };
        }

        // A camera's MJPEG page on loopback: one picture every 50 ms, pictures 0, 1, 2, ... until the test ends.
        static TcpListener MjpegCamera(out int port, CancellationToken stop)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.Read(new byte[4096], 0, 4096);
                        var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=b\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        for (int i = 0; !stop.IsCancellationRequested && i < 200; i++)
                        {
                            var part = new MemoryStream();
                            var partHead = Encoding.ASCII.GetBytes("--b\r\nContent-Type: image/jpeg\r\n\r\n");
                            part.Write(partHead, 0, partHead.Length);
                            part.Write(Jpeg(i), 0, Jpeg(i).Length);
                            part.Write(new byte[] { 0x0D, 0x0A }, 0, 2);
                            stream.Write(part.ToArray(), 0, (int)part.Length);
                            Thread.Sleep(50);
                        }
                    }
                }
                catch (Exception)
                {
                    // The test ended first.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The stream class a device plug-in registers for the channel's main stream (as the drivers do, under the
        // channel stream it serves).
        class MjpegStream : HttpStreamProviderBase
        {
            public static MjpegStream Last;

            public MjpegStream(ConnectionParameters conParams, SubStreamParameters[] subParams)
                : base(conParams, subParams[0])
            {
                Last = this;
            }

            protected override string GetMediaPath() => "/mjpg/video.mjpg";

            protected override void ProcessChunk(Basic.Data.ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
            {
                PushFrame(ChannelStreamTypes.Primary, new RawMJPEGFrame(memoryManager.CreateReferencedBytesFrom(chunk.Buffer, chunk.BeginOffset, chunk.Length)) { TimeStamp = DateTime.UtcNow });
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

        [Fact]
        public void ServerRecordsALiveChannelsFramesAndReadsThemBackByTime()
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
            var camera = MjpegCamera(out port, stopCamera.Token);
            // The camera log is not under _dir: the plug-in keeps its log manager (static) for the tests after this one.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "backend-tests-log"), "Cameras")));

            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            ArchiveManager2 archive = null;
            RealTimeChannelManager channels = null;
            SecChannel channel = null;
            try
            {
                // Without a licence key the start fails (no channel runs), while its services come up: the server's
                // settings are read, and its services' start lets the camera streams run (SystemStarted, cleared
                // while they start). That start can stall on the config store other servers of this machine share:
                // after 10 s the flag is set as the camera tests set it.
                var state = ServerRuns.WaitForStart(run);
                for (var i = 0; i < 100 && !IpDevicesCommon.SystemStarted; i++)
                    Thread.Sleep(100);
                IpDevicesCommon.SystemStarted = true;

                // The server's settings name the drive, with the archive on it.
                ServerContext.ServerSettings.archiveDrivesList.AddRange(drives);
                // As the server's archive start makes it: its ring archive enabled, the drives loaded from disk, Init.
                var configController = run.Services.Resolve<ICommonConfigController>();
                archive = new ArchiveManager2(config, false, new ArchiveDrivesService(), run.Services.Resolve<IChannelBindingSource>(), configController);
                archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
                ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(archive.CommonConfigReader, config), drives, drives, new List<Guid>(), new List<string>(), config, ArchiveManager2.ServerSourceId);

                // The channel: a camera of a device type a plug-in registered, its archive on, in the server's config,
                // registered with the archive with its thinning plan as the server's start registers its channels.
                var devType = new DevType_RegInfo { DeviceTypeGuid = Guid.NewGuid() };
                devType.GetCameraService = (conParams, subParams) =>
                {
                    var service = new CameraService(conParams, subParams);
                    service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(MjpegStream);
                    return service;
                };
                PluginFactory.GetDeviceRegistry().RegisterDevType(devType);
                channel = new SecChannel
                {
                    Name = "cam", DevTypeId = devType.DeviceTypeGuid, Ip = "127.0.0.1:" + port, ArchiveEnabled = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main),
                };
                var common = configController.GetCommonConfig();
                common.ChannelsConfig.AddChannel(common.ChannelsConfig.RootSecObject, channel);
                Assert.True(archive.RegisterArchiveChannel(ArchiveManager2.ServerSourceId, channel.Id, channel.Name, ArchiveChannelType.Main, ThinningPlan.GetThinningsPlanForChannel(channel, new ArchiveQueue(true))));
                archive.Init();

                // As the server starts its channels once its archive runs.
                run.Services.Resolve<IAnalyserHost>().InitializeAnalysersFabric(archive, archive, new ClusterReplicationService(null, null, null, null, null, null));
                channels = (RealTimeChannelManager)run.Services.Resolve<IRtChannelsController>();
                channels.AddChannelInServer(channel.Id, ChannelInServerType.Default);
                var start = DateTime.UtcNow;
                channels.StartRtChannel(channel.Id);

                // The recorded stretch is found by time once the archive has saved its file.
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
                LiveStreamStop.Await(() => channels.StopRtChannel(channel.Id), MjpegStream.Last);

                var fragment = Assert.Single(fragments);
                Assert.True(fragment.FromTimeUtc >= start.AddSeconds(-1));
                Assert.True(fragment.ToTimeUtc - fragment.FromTimeUtc >= TimeSpan.FromMilliseconds(300));

                // The frame at the stretch's start reads back the same as the camera sent it, through the server's
                // archive frames service.
                Action<ArchiveManager2> readsTheStretchsFirstFrame = reading =>
                {
                    var registry = new ServiceRegistry2();
                    new ArchiveModule().RegisterServices(registry, new ExecutionContext(null));
                    registry.RegisterInstance<ArchiveReader>(reading);
                    var link = new FrameLink(channel.Id, fragment.FromTimeUtc, null);
                    var p = new ArchiveFramesReceiverParams(Guid.NewGuid(), channel.Id, link, null, Guid.NewGuid(), false, 1, false, false, false, true, SearchTypes.Nearest, false);
                    var taker = new Taker();
                    var receiver = registry.Resolve<ArchiveFramesReceiverFabric>().GetFramesReceiver(p, taker, 1);
                    receiver.Run();
                    Assert.True(taker.Completed.WaitOne(10000));
                    receiver.Stop();
                    var batch = Assert.Single(taker.Batches, m => m.frame != null);
                    var frame = Assert.IsType<RawMJPEGFrame>(batch.frame.FrameWrapper.Frame);
                    var data = frame.UndecodedRefData;
                    var bytes = data.Buffer.Skip(data.Offset).Take(data.Length).ToArray();
                    Assert.Equal(Jpeg(bytes[2]), bytes);
                    Assert.Equal(fragment.FromTimeUtc, batch.frame.FrameWrapper.TimeStamp);
                };
                readsTheStretchsFirstFrame(archive);

                // Stopped, the archive keeps the whole stretch; the server's next start loads the drive again and
                // finds the same stretch and reads its first frame back.
                archive.Shutdown();
                List<RecordFragment> recorded;
                using (var reader = archive.GetMediaReader(request))
                    recorded = reader.FindFragments(start.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
                var reloaded = new ArchiveManager2(config, false, new ArchiveDrivesService(), run.Services.Resolve<IChannelBindingSource>(), configController);
                reloaded.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
                ArchiveDriveLoader.LoadLogicDrivesFromDisks(reloaded, new ArchiveHoleSizeProvider(reloaded.CommonConfigReader, config), drives, drives, new List<Guid>(), new List<string>(), config, ArchiveManager2.ServerSourceId);
                using (var reader = reloaded.GetMediaReader(request))
                    Assert.Equal(recorded.Select(f => Tuple.Create(f.FromTimeUtc, f.ToTimeUtc)), reader.FindFragments(start.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1)).Select(f => Tuple.Create(f.FromTimeUtc, f.ToTimeUtc)));
                readsTheStretchsFirstFrame(reloaded);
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
    }
}
