using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GUISDK;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // 033's local archive player (a WPF program: its window is never made here): the services its module registers
    // as its constructor takes them, and the archive (ArchiveManager2 as the player opens it) over archive files taken
    // in from the user's folders, as MainWindow's LoadOldArchive and its channel pick read it.
    [Collection("Environment.ExitCode")]
    public class ArchivePlayerTests
    {
        private sealed class ConstructorProbe : IChannelEvents
        {
            public IServiceLocator Services;
            public ApplicationTerminator Terminator;

            public void Construct(IServiceLocator serviceLocator)
            {
                Services = serviceLocator;
            }

            public void Run(ApplicationTerminator appTerminator)
            {
                Terminator = appTerminator;
            }

            public void Release()
            {
            }
        }

        [Fact]
        public void ThePlayersModuleGivesWhatItsConstructorResolves()
        {
            var probe = new ConstructorProbe();
            var run = CameraServiceFactory.RunService<SelvoTra.SelvoTraModule>(probe, new CommandLineOptions(new string[0], false));
            try
            {
                run.Start();
                var services = probe.Services;
                // Frames are read from the opened archive (the local fabric), the configuration is kept in memory only.
                Assert.IsType<ArchivePlayer.LocalArchiveFramesReceiverFabric>(services.Resolve<ArchiveFramesReceiverFabric>());
                var commonConfigReader = services.Resolve<ICommonConfigReader>();
                Assert.IsType<VirtualCommonConfigReader>(commonConfigReader);
                Assert.Same(commonConfigReader.GetCommonConfig(), services.Resolve<ICommonConfigReader>().GetCommonConfig());
                Assert.NotNull(services.Resolve<IFrameDecodingService>());
                Assert.NotNull(services.Resolve<IChannelsConfigReader>());
                Assert.NotNull(services.Resolve<IMultiServerConfigReader>());
                Assert.NotNull(services.Resolve<Gardalor.GUI.IArchiveIntervalsProvider>());
                Assert.NotNull(services.Resolve<IUserInteractiveService>());
                Assert.Same(services, services.Resolve<ServiceRegistry2>());
                Assert.NotNull(services.Resolve<IDecodedVideoProviderCreator>().Provide());
                Assert.Same(run.Terminator, probe.Terminator);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        private static ArchiveStore MakeFile(string folder, Guid channel, DateTime from, DateTime to)
        {
            var fileId = Guid.NewGuid();
            var store = new ArchiveStore(fileId, fileId.ToString("N"), folder, 1024 * 1024, false);
            store.Header = new ArchiveFileHeader(fileId, Guid.NewGuid());
            store.Header.UpdateHeaderInfo(channel, new FrameId { SeqId = Guid.NewGuid(), NumInSeq = 0 }, 0, from, true, "Cam", FrameTypes.Image, ArchiveChannelType.Main);
            store.Header.UpdateHeaderInfo(channel, new FrameId { SeqId = Guid.NewGuid(), NumInSeq = 1 }, 100, to, true, "Cam", FrameTypes.Image, ArchiveChannelType.Main);
            return store;
        }

        // The player's decoding (nothing is decoded here): the archive engine takes it as its frame decoding service.
        sealed class PlayerDecoding : ArchiveEngineTests.NoDecoding, IFrameDecodingService
        {
            public void Dispose() { }
            public void EnqueueFrame(FrameRef frame) { throw new NotSupportedException(); }
            public int GetQueueSize() { return 0; }
            public DecodedAsyncDistributor Subscribe(IFrameSubscriber subscriber) { throw new NotSupportedException(); }
            public FrameDecoder GetStatistics(IFrameSubscriber subscriber) { throw new NotSupportedException(); }
        }

        [Fact]
        public void TheOpenedArchiveFindsAChannelsFirstTimeAndTheFileHoldingAMoment()
        {
            var folder = Path.Combine(Path.GetTempPath(), "archive-player-" + Guid.NewGuid().ToString("N"));
            var archive = new ArchiveManager2(new ArchiveConfig("", Guid.NewGuid()), false, folder, new PlayerDecoding(), new CommonConfigHolder(new CommonConfig("")));
            var channel = Guid.NewGuid();
            var t0 = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
            var early = MakeFile(folder, channel, t0, t0.AddMinutes(10));
            var late = MakeFile(folder, channel, t0.AddHours(1), t0.AddHours(1).AddMinutes(10));
            var ring = ArchiveManager2.MainArchiveRingId;
            foreach (var file in new[] { late, early })
            {
                archive.InitializeFirstPreArchiveFile(file.Id.ToString("N"), file.GetCurMediaFile(), ring, file.Header.LogicDriveId);
                archive.ArchiveInfoHolder.GetArchiveFileInfo(file.GetCurMediaFile()).Header = file.Header;
            }
            archive.ArchiveInfoHolder.SubscribeToChannel(channel, "Cam", ArchiveChannelType.Main);
            archive.ArchiveInfoHolder.SetDateCache(channel, t0.AddHours(1).AddMinutes(10), late.Id, FrameTypes.Video);
            archive.ArchiveInfoHolder.SetDateCache(channel, t0.AddMinutes(10), early.Id, FrameTypes.Video);

            Assert.True(archive.ArchiveInfoHolder.ContainsArchiveFileInfo(ring, early.Id));
            Assert.Equal(new List<Guid> { channel }, archive.ArchiveInfoHolder.GetChannels(ArchiveChannelType.Main));
            Assert.Empty(archive.ArchiveInfoHolder.GetChannels(ArchiveChannelType.Reserve));
            // The player asks Video; the files' headers keep the video frames as Image.
            Assert.Equal(t0, archive.ArchiveInfoHolder.FindMinDate(ring, channel, FrameTypes.Video));
            Assert.Equal(t0.AddHours(1).AddMinutes(10), archive.ArchiveInfoHolder.GetLastFrameTime(channel, FrameTypes.Video));
            Assert.Same(late, archive.ArchiveInfoHolder.FindArchiveFile(ring, channel, t0.AddHours(1).AddMinutes(5), true, FrameTypes.Video));
            // Between the files: the next one going forward, the previous one going back; none for another channel.
            Assert.Same(late, archive.ArchiveInfoHolder.FindArchiveFile(ring, channel, t0.AddMinutes(30), true, FrameTypes.Video));
            Assert.Same(early, archive.ArchiveInfoHolder.FindArchiveFile(ring, channel, t0.AddMinutes(30), false, FrameTypes.Video));
            Assert.Null(archive.ArchiveInfoHolder.FindArchiveFile(ring, Guid.NewGuid(), t0, true, FrameTypes.Video));
            Assert.Equal(Path.Combine(folder, early.Id.ToString("N")), archive.ArchiveInfoHolder.GetArchiveFilePath(early));
        }
    }
}
