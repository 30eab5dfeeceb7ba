using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Basic.Parsing.ContentLevel;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Archiving.ArchiveExport;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors.ArchiveExport;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using GardalorServer;
using Xunit;
using ArchiveChannelInfo = Gardalor.Archiving.ArchiveExport.ArchiveChannelInfo;

namespace Backend.Tests
{
    // The archive's export: the export engine (ArchiveExportProcessor: a channel's archive frames into an MP4 file) run
    // on the archive of the running server, and 081's requests answered by the running main server (no licence key) as
    // a client sends them over HTTP: "downloadarchivefile" (DownloadArchiveFileProcessor, ConnectionModule) and
    // "exportarchive" (ExportArchiveProcessor in ExternalCommands/_ext.cs, registered by ConnectionModule).
    [Collection("Environment.ExitCode")]
    public class ArchiveExportTests
    {
        static readonly DateTime Start = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);

        // The archive's frames of a channel as the server's receivers hand them over: a key frame with SPS/PPS, then
        // P frames 40 ms apart, then the end notice.
        sealed class Receiver : ArchiveFramesReceiverBase
        {
            public Receiver(ArchiveFramesReceiverParams p, Gardalor.Archiving.FrameCallback d, int max) : base(p, d, max) { }

            protected override void ExecuteReceiving(object state)
            {
                var p = (ArchiveFramesReceiverParams)state;
                for (int i = 0; i < 5; i++)
                {
                    var frame = new RawFrameWrapper(i == 0
                        ? (RawFrame)new RawH264IFrame(new ByteArrayReference(new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0, 0x1E, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84 }))
                        : new RawH264PFrame(new ByteArrayReference(new byte[] { 0, 0, 0, 1, 0x41, 0x9A, (byte)i })));
                    frame.TimeStamp = Start.AddMilliseconds(40 * i);
                    using (var m = new ArchiveFramesMessage(p.SessionId, FrameTypes.Video, new FrameRef(frame, p.ChannelId), p.VideoLink))
                        FramesDistributor.SendMessage(m);
                }
                FramesDistributor.SendMessage(new ArchiveFramesMessage(p.SessionId, FrameTypes.Video, null, null, true));
                FramesDistributor.SetCompleted(true);
            }
        }

        sealed class Fabric : ArchiveFramesReceiverFabric
        {
            public ArchiveFramesReceiverBase GetFramesReceiver(ArchiveFramesReceiverParams receiverParams, Gardalor.Archiving.FrameCallback framesDistributor,
                int maxBufferedVideoFrames, User user = null, string forceServerUrl = null)
            {
                return new Receiver(receiverParams, framesDistributor, maxBufferedVideoFrames);
            }
        }

        // Runs one export as ArchiveFileExporter does; the error type, or null when it completed.
        static ExportArchiveErrorType? Export(string path, DateTime from, DateTime to)
        {
            ExportArchiveErrorType? error = null;
            var done = new ManualResetEvent(false);
            var channel = new ArchiveChannelInfo(Guid.NewGuid(), "cam", false, RotationModes.None, Guid.Empty, false);
            IArchiveExportProcessor processor = new ArchiveExportProcessor(null, c => done.Set(), e => { error = e; done.Set(); },
                (f, id, n, key) => { }, id => { }, id => { }, new ArchiveChannelContext(new Fabric(), null, null, null));
            using (processor)
            {
                processor.StartExport(new ArchiveExportRequest(new List<ArchiveChannelInfo> { channel }, false, from, to,
                    ExportType.VideoAsFirstChannel, new List<string> { path }, 25, ChannelFilterFactory.Create(), CameraFilterFactory.Create(), false, true, true));
                Assert.True(done.WaitOne(10000));
            }
            return error;
        }

        static byte[] Bytes(TimedChunk frame) => frame.Chunk.Buffer.Skip(frame.Chunk.BeginOffset).Take(frame.Chunk.Length).ToArray();

        // With the server running, H.264 frames written into its archive (a drive loaded as the server loads it) are
        // exported through the server's archive frames receivers as an MP4 file that the archive's MP4 reader reads
        // back: the key frame with its SPS and PPS, then the P frames 40 ms apart; frames past the end are left out.
        [Fact]
        public void ExportReadsTheFramesTheServersArchiveKeeps()
        {
            var dir = Path.Combine(Path.GetTempPath(), "archive-export-" + Guid.NewGuid().ToString("N"));
            var driveId = Guid.NewGuid();
            var baseDir = Path.Combine(dir, "drive1");
            Directory.CreateDirectory(baseDir);
            new ArchiveLogicDriveConfig(Path.Combine(baseDir, "ArchiveLogicDrive.xml"), driveId, ArchiveManager2.ServerSourceId, baseDir).Serialize();
            var config = new ArchiveConfig(Path.Combine(dir, "archive.xml"));
            var drives = new List<ArchiveDriveSettings>
            {
                new ArchiveDriveSettings { DriveName = dir, Path = "drive1", DriveStatus = ArchiveDriveStatus.Correct, DriveId = driveId, MinFreeSpace = 1000, MaxArchiveSize = 1000, EnableArchiveOnDrive = true },
            };
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            ArchiveManager2 archive = null;
            var path = Path.Combine(dir, "out.mp4");
            try
            {
                ServerRuns.WaitForStart(run);
                ServerContext.ServerSettings.archiveDrivesList.AddRange(drives);
                var configController = run.Services.Resolve<ICommonConfigController>();
                archive = new ArchiveManager2(config, false, new ArchiveDrivesService(), run.Services.Resolve<IChannelBindingSource>(), configController);
                archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
                ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(archive.CommonConfigReader, config), drives, drives, new List<Guid>(), new List<string>(), config, ArchiveManager2.ServerSourceId);
                var channelId = Guid.NewGuid();
                Assert.True(archive.RegisterArchiveChannel(ArchiveManager2.ServerSourceId, channelId, "cam", ArchiveChannelType.Main, ThinningPlan.GetThinningsPlanForChannel(new SecChannel { Name = "cam" }, new ArchiveQueue(true))));
                archive.Init();
                // The archive takes frames once its worker has found the drive enabled for archive.
                for (var i = 0; i < 100 && archive.LastWorkTickCount == 0; i++)
                    Thread.Sleep(100);

                var writer = archive.CreateFramesWriterStream(ArchiveTypes.Video, channelId);
                var seq = Guid.NewGuid();
                var start = DateTime.UtcNow.AddSeconds(-10);
                start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerMillisecond));
                for (int i = 0; i < 10; i++)
                {
                    var frame = new RawFrameWrapper(i == 0
                        ? (RawFrame)new RawH264IFrame(new ByteArrayReference(new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0, 0x1E, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84 }))
                        : new RawH264PFrame(new ByteArrayReference(new byte[] { 0, 0, 0, 1, 0x41, 0x9A, (byte)i })));
                    frame.Id = new FrameId { SeqId = seq, NumInSeq = i };
                    if (i > 0)
                    {
                        frame.PrevFrameId = new FrameId { SeqId = seq, NumInSeq = i - 1 };
                        frame.DependenciesCount = i;
                    }
                    frame.TimeStamp = start.AddMilliseconds(40 * i);
                    Assert.True(writer.TryWriteAsync(frame));
                }
                var request = new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Video, channelId);
                List<RecordFragment> fragments = null;
                for (var deadline = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < deadline; Thread.Sleep(200))
                {
                    using (var reader = archive.GetMediaReader(request))
                        fragments = reader.FindFragments(start.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
                    if (fragments.Count > 0 && fragments[0].ToTimeUtc >= start.AddMilliseconds(360))
                        break;
                }
                Assert.NotEmpty(fragments);

                var registry = new ServiceRegistry2();
                new ArchiveModule().RegisterServices(registry, new global::ExecutionContext(null));
                registry.RegisterInstance<ArchiveReader>(archive);
                ExportArchiveErrorType? error = null;
                var done = new ManualResetEvent(false);
                IArchiveExportProcessor processor = new ArchiveExportProcessor(null, c => done.Set(), e => { error = e; done.Set(); },
                    (f, id, n, key) => { }, id => { }, id => { }, new ArchiveChannelContext(registry.Resolve<ArchiveFramesReceiverFabric>(), null, null, null));
                using (processor)
                {
                    processor.StartExport(new ArchiveExportRequest(new List<ArchiveChannelInfo> { new ArchiveChannelInfo(channelId, "cam", false, RotationModes.None, Guid.Empty, false) },
                        false, start, start.AddMilliseconds(200), ExportType.VideoAsFirstChannel, new List<string> { path }, 25,
                        ChannelFilterFactory.Create(), CameraFilterFactory.Create(), false, true, true));
                    Assert.True(done.WaitOne(30000));
                }
                Assert.Null(error);
                using (var reader = ReaderFactory.Create(new MemoryStream(File.ReadAllBytes(path))))
                {
                    TimedChunk frame;
                    Assert.Equal(ReadFrameStatus.Success, reader.ReadFrame(out frame));
                    Assert.Equal(new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0, 0x1E, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84 }, Bytes(frame));
                    for (int i = 1; i <= 5; i++)
                    {
                        Assert.Equal(ReadFrameStatus.Success, reader.ReadFrame(out frame));
                        Assert.Equal(new byte[] { 0, 0, 0, 1, 0x41, 0x9A, (byte)i }, Bytes(frame));
                        Assert.Equal(TimeSpan.FromMilliseconds(40 * i), frame.Duration);
                    }
                    Assert.Equal(ReadFrameStatus.EndOfFile, reader.ReadFrame(out frame));
                }
            }
            finally
            {
                if (archive != null)
                    archive.Shutdown();
                foreach (var drive in drives)
                    ServerContext.ServerSettings.archiveDrivesList.Remove(drive);
                run.Terminator.Terminate(0, "test");
                run.Stop();
                try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        // A stretch with no frames is the exporter's error, and nothing is written; a file in a folder that is not
        // there is the destination folder's error.
        [Fact]
        public void ExportOfAnEmptyStretchOrIntoAMissingFolderFails()
        {
            var path = Path.Combine(Path.GetTempPath(), "archive-export-" + Guid.NewGuid().ToString("N") + ".mp4");
            Assert.Equal(ExportArchiveErrorType.ExporterError, Export(path, Start.AddHours(-2), Start.AddHours(-1)));
            Assert.False(File.Exists(path));
            Assert.Equal(ExportArchiveErrorType.DestinationDirectoryError,
                Export(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "x.mp4"), Start, Start.AddSeconds(1)));
        }

        // "downloadarchivefile" is behind the integration's licence: without a key the running server answers 400 with
        // the processor's message, whatever the camera and times. The processor reads the server's settings as the
        // server last read them from its store: on a fresh machine the first start only writes them, so the request is
        // tried on the start after it.
        [Fact]
        public void DownloadArchiveFileWithoutTheLicenceIsRefused()
        {
            ServerUpdateTests.WithServer((url, services) => { });
            ServerUpdateTests.WithServer((url, services) =>
            {
                var request = (HttpWebRequest)WebRequest.Create(url + "downloadarchivefile?cameraid=" + Guid.NewGuid() +
                    "&fromdatetime=2026-01-01T10:00:00&todatetime=2026-01-01T10:01:00");
                request.Timeout = 10000;
                request.ReadWriteTimeout = 10000;
                request.KeepAlive = false;
                var e = Assert.Throws<WebException>(() => request.GetResponse().Dispose());
                var answer = (HttpWebResponse)e.Response;
                string text;
                using (var body = new StreamReader(answer.GetResponseStream()))
                    text = body.ReadToEnd();
                Assert.True(HttpStatusCode.BadRequest == answer.StatusCode, answer.StatusCode + " " + text);
                Assert.Contains("Dortevik integration is not enabled in server settings", text);
            });
        }

        static HttpWebResponse Send(string url, string user)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 10000;
            request.ReadWriteTimeout = 10000;
            request.KeepAlive = false;
            if (user != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
                    System.Text.Encoding.UTF8.GetBytes(user + ":" + MD5Helper.MD5Hash("pass").ToLowerInvariant()));
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        static string Refusal(string url, string user, HttpStatusCode expected)
        {
            using (var answer = Send(url, user))
            using (var body = new StreamReader(answer.GetResponseStream()))
            {
                var text = body.ReadToEnd();
                Assert.True(expected == answer.StatusCode, answer.StatusCode + " " + text);
                return text;
            }
        }

        // A signed-in user's "exportarchive" needs both times in the HTTP API's format: a missing or unreadable
        // "fromtime" is answered 400 with the reason before any archive is read; without credentials the server asks
        // for them (401). No licence gates the request in the code.
        [Fact]
        public void ExportArchiveRefusesAMissingOrBadFromTime()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                var channel = "exportarchive?channelid=" + Guid.NewGuid();
                Assert.Equal("Parameter \"fromtime\" should be determined in URL query",
                    Refusal(url + channel + "&totime=01.01.2026%2010:01:00", "admin", HttpStatusCode.BadRequest));
                Assert.Equal("Parsing \"fromtime\" parameter has failed",
                    Refusal(url + channel + "&fromtime=2026-01-01T10:00:00&totime=01.01.2026%2010:01:00", "admin", HttpStatusCode.BadRequest));
                Refusal(url + channel + "&fromtime=01.01.2026%2010:00:00&totime=01.01.2026%2010:01:00", null, HttpStatusCode.Unauthorized);
            });
        }

        // The interval's rules (ValidateInterval): "totime" must come after "fromtime", and the stretch may be one hour
        // at most; both are refused 400 before the archive is asked.
        [Fact]
        public void ExportArchiveRefusesABackwardOrTooLongInterval()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                var channel = "exportarchive?channelid=" + Guid.NewGuid();
                Assert.Equal("Parameter \"totime\" must be greater than parameter \"fromtime\"",
                    Refusal(url + channel + "&fromtime=01.01.2026%2010:00:00&totime=01.01.2026%2010:00:00", "viewer", HttpStatusCode.BadRequest));
                Assert.Equal("The time interval should not exceed 3600 seconds",
                    Refusal(url + channel + "&fromtime=01.01.2026%2010:00:00&totime=01.01.2026%2011:00:01", "viewer", HttpStatusCode.BadRequest));
            });
        }
    }
}
