using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")] // the decoding server opens its command channel under one name for the process, as the main server does
    public class DecodingServerTests
    {
        // The decoding service's part in serving a client: the distributor of a subscriber's decoded frames, over
        // the provider of the channel's raw frames.
        sealed class Distributors : FrameDecodingService
        {
            public IRawFramesProvider Provider;
            public IFrameSubscriber Subscriber;
            public ConcurrentFrameLimiter Distributor;
            public bool DistributorDisposed;

            public RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData)
            {
                throw new NotSupportedException();
            }

            public DecodedAsyncDistributor CreateCpuAsyncDistributor(IRawFramesProvider rawFramesProvider, ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber)
            {
                Provider = rawFramesProvider;
                Subscriber = subscriber;
                Distributor = new ConcurrentFrameLimiter(0);
                Distributor.Disposed += () => DistributorDisposed = true;
                return Distributor;
            }

            public ISoundConverter CreateSoundConverter()
            {
                throw new NotSupportedException();
            }

            public Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric() { throw new NotSupportedException(); }
            public IAudioDecoder CreateSoundDecoder(bool option = false)
            {
                throw new NotSupportedException();
            }
        }

        // The server creates its command channel in the background; a client finds it once it is there.
        static CommandExecutor Connect(ISharedMemoryFactory memory)
        {
            var waited = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    return new CommandExecutor(ServerConstants.ProtocolId, TimeSpan.FromSeconds(5), memory);
                }
                catch (Exception) when (waited.ElapsedMilliseconds < 10000)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        // The program's start (ServerStartup: ServerServicesModule, EmbeddedServerWatchdog): the modules give the
        // watchdog the server's starter, the server opens its command channel, and with no client application running
        // the run ends at once with exit code 0; where a main server another test ran left the embedded server's mutex
        // (its decoding provider is never disposed), the embedded server is the reason. The test registers its own
        // decoding service.
        [Fact]
        public void ProgramStartsTheServerAndStopsWhenNoClientApplicationRuns()
        {
            DecodingDaemonTests.UseANewCommandChannelName();
            var embedded = AppMutexChecker.IsAppRunning("Global\\DecodingServerEmbeddedMutex");
            var run = CameraServiceFactory.RunService<ServerServicesModule>(new EmbeddedServerWatchdog(), new CommandLineOptions(new string[0], false));
            run.Services.RegisterInstance<FrameDecodingService>(new Distributors());
            run.Start();
            try
            {
                using (Connect(new SharedMemoryClientPlatform()))
                {
                }
                Assert.True(run.Terminator.WaitForTermination(0));
                Assert.Equal(0, run.Terminator.ExitCode);
                Assert.Equal(embedded ? "Reason to stop decoding server - we find build-in decoding server."
                    : "Reason to stop decoding server - there no active clients apps.", run.Terminator.Message);
            }
            finally
            {
                run.Stop();
            }
        }

        // A client of the decoding server (as the program starts it, RawFrameProviderService.CreateLocalProvider)
        // subscribes to a channel through the shared-memory command channel: the server answers with the raw frames'
        // source it reads the client's frames from and the subscriber whose decoded frames the client reads; what the
        // distributor hands the subscriber reaches the client; keep-alive and removal are answered in turn.
        [Fact]
        public void ClientSubscribesThroughTheCommandChannelAndReadsWhatTheServerWrites()
        {
            DecodingDaemonTests.UseANewCommandChannelName();
            var decoding = new Distributors();
            var memory = new SharedMemoryClientPlatform();
            using (var server = new RawFrameProviderService(decoding).CreateLocalProvider())
            using (var client = Connect(memory))
            {
                DecodingDaemonTests.WaitUntilTheServerAnswers(client);
                Guid clientId = Guid.NewGuid(), channelId = Guid.NewGuid(), subscriberId = Guid.NewGuid();
                var subscriber = new IFrameSubscriber(subscriberId, VideoRequiredTypes.Frame, 0);
                subscriber.SubscriberParams.PostDecodingParameters =
                    new VideoConvertorParameters(32, 16, IppScaleQuality.Linear, McPixelFormats.Bgr24, RotationModes.Default, 2);
                var attach = new DecodingSession(Guid.NewGuid(), clientId,
                    new DecodingChannel(ChannelStreamTypes.Primary, channelId, RotationModes.Default, subscriber));

                var attached = Assert.IsType<ParentedItem>(client.Execute(attach));
                Assert.Equal(attach.Id, attached.Id);
                Assert.Equal(subscriberId, decoding.Subscriber.SubscriberId);
                Assert.Equal(32, decoding.Subscriber.SubscriberParams.PostDecodingParameters.ScaledWidth);
                // The client's raw frames come through the source the server made for this channel.
                var rawFrames = Assert.IsType<RawFramesReader>(decoding.Provider);
                Assert.Equal(channelId, rawFrames.SourceId);
                Assert.NotEqual(Guid.Empty, attached.ParentId);
                // A slot holds the status, the frame header and 16 rows of 32 pixels at 32 bits.
                Assert.Equal(4 + Marshal.SizeOf<VideoFrameHeader>() + 16 * 32 * 4, attached.Order);

                // The command carries no buffer count: the server keeps ten frames for each subscriber.
                var reader = new DecodedFrameReader(attached.LinkedId, attached.Order, 10, memory);
                try
                {
                    Assert.False(reader.TryReadFrame(out _));
                    decoding.Distributor.OnFrameDecoded(DecodedFrameStatus.CanNotDecode, null);
                    Assert.True(reader.TryReadFrame(out var result));
                    Assert.Equal(DecodedFrameStatus.CanNotDecode, result.Status);
                    Assert.Null(result.Frame);
                }
                finally
                {
                    reader.Close();
                }

                var keepAlive = new ClientSession(Guid.NewGuid(), clientId);
                Assert.Equal(keepAlive.Id, Assert.IsType<KeepAliveItem>(client.Execute(keepAlive)).Id);

                var remove = new ChannelStreamDescriptor(Guid.NewGuid(), clientId, ChannelStreamTypes.Primary, channelId, subscriberId);
                var removed = Assert.IsType<GroupedItem>(client.Execute(remove));
                Assert.Equal(remove.Id, removed.Id);
                Assert.Equal(subscriberId, removed.GroupId);
                Assert.True(decoding.DistributorDisposed);
            }
        }
    }
}
