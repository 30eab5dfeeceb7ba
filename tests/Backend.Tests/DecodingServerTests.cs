using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.PlatformDependent.Daemon.Exceptions;
using Gardalor.RealTimeFrameProviding;
using QuabeTec.DecodingServer.ClientSide.VideoProviding;
using Xunit;

namespace Backend.Tests
{
    // The decoding server program as its start composes it (ServerStartup, ServerServicesModule, DecodingModule): its
    // start and stop, and the clients it serves through its shared-memory command channel, in this process.
    [Collection("Environment.ExitCode")]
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
            DecodingServerTests.UseANewCommandChannelName();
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
            DecodingServerTests.UseANewCommandChannelName();
            var decoding = new Distributors();
            var memory = new SharedMemoryClientPlatform();
            using (var server = new RawFrameProviderService(decoding).CreateLocalProvider())
            using (var client = Connect(memory))
            {
                DecodingServerTests.WaitUntilTheServerAnswers(client);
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

        // The decoding server program as its start composes it (ServerServicesModule: DecodingModule's decoding
        // service FrameServiceFactory over DecoderFactory): with its command channel open, a client attaches a
        // subscriber to a channel and is answered with the frames' slot of its size, and is removed again.
        [Fact]
        public void DecodingServerProgramAttachesAClientThroughItsOwnDecodingService()
        {
            UseANewCommandChannelName();
            var run = CameraServiceFactory.RunService<ServerServicesModule>(new EmbeddedServerWatchdog(), new CommandLineOptions(new string[0], false));
            run.Start();
            try
            {
                Assert.IsType<FrameServiceFactory>(run.Services.Resolve<FrameDecodingService>());
                var memory = new SharedMemoryClientPlatform();
                CommandExecutor client = null;
                var waited = Stopwatch.StartNew();
                while (client == null)
                {
                    try
                    {
                        client = new CommandExecutor(ServerConstants.ProtocolId, TimeSpan.FromSeconds(5), memory);
                    }
                    catch (Exception) when (waited.ElapsedMilliseconds < 10000)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
                using (client)
                {
                    WaitUntilTheServerAnswers(client);
                    Guid clientId = Guid.NewGuid(), channelId = Guid.NewGuid(), subscriberId = Guid.NewGuid();
                    var subscriber = new IFrameSubscriber(subscriberId, VideoRequiredTypes.Frame, 0);
                    subscriber.SubscriberParams.PostDecodingParameters =
                        new VideoConvertorParameters(32, 16, IppScaleQuality.Linear, McPixelFormats.Bgr24, RotationModes.Default, 2);
                    var attach = new DecodingSession(Guid.NewGuid(), clientId,
                        new DecodingChannel(ChannelStreamTypes.Primary, channelId, RotationModes.Default, subscriber));

                    var attached = Assert.IsType<ParentedItem>(client.Execute(attach));
                    Assert.Equal(attach.Id, attached.Id);
                    Assert.Equal(4 + System.Runtime.InteropServices.Marshal.SizeOf<VideoFrameHeader>() + 16 * 32 * 4, attached.Order);

                    var remove = new ChannelStreamDescriptor(Guid.NewGuid(), clientId, ChannelStreamTypes.Primary, channelId, subscriberId);
                    Assert.Equal(subscriberId, Assert.IsType<GroupedItem>(client.Execute(remove)).GroupId);
                }
            }
            finally
            {
                run.Stop();
            }
        }

        // A stopped decoding server closes its command channel in the background (SharedMemoryCommandsListener), and
        // closing it marks the channel's memory as closed for whoever has it open under that name then; a main server
        // of another test opens one too. Each decoding test's server and clients take the channel's name from
        // ServerConstants.ProtocolId when they are made: a new id gives the test a channel of its own.
        internal static void UseANewCommandChannelName()
        {
            ServerConstants.ProtocolId = Guid.NewGuid();
        }

        // The server makes its command channel's memory before it marks the slots free: a client that opens it in between
        // reads an empty answer or loses its command. Waits (at most 15 s) until a keep-alive of another client is answered.
        internal static void WaitUntilTheServerAnswers(CommandExecutor client)
        {
            var waited = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    client.Execute(new ClientSession(Guid.NewGuid(), Guid.NewGuid()));
                    return;
                }
                catch (QuabeTec.DecodingServer.ClientSide.DecodingClient.CommandExecuting.CommandExecutorException) when (waited.ElapsedMilliseconds < 15000)
                {
                }
            }
        }

        // The H.264 key frame of DecoderFactoryTests (32x32, left half red, right half blue; parameter sets: 31 bytes).
        private static readonly byte[] RedBlueH264 = Convert.FromBase64String(
            "AAABZ0LACtyWhAAAAwAEAAADAMo8SJ4AAAFozgI8gAAAAWWIhDoRigACMbHAAEIuOAAI7kRigACKbHAAEoqOAAJGNdPg");

        // The channel's raw frames as a client hands them to the server (through the shared memory RawFramesReader
        // reads in DecodingExchangeTests; here straight to the decoding).
        sealed class HandedFrames : IRawFramesProvider
        {
            public Guid SourceId { get; } = Guid.NewGuid();
            public IQueueWriter<FrameRef> Queue;

            public void AttachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId, IQueueWriter<FrameRef> queue)
            {
                Queue = queue;
            }

            public void DetachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId)
            {
                Queue = null;
            }
        }

        // The decoding server program as its start composes it (ServerServicesModule: DecodingModule's FrameServiceFactory
        // over DecoderFactory) decodes an H.264 key frame for a client's subscriber (DecodingSubscriberFactory: RGB32 at
        // the render size; the picture, RawBitmap, as the client names the kind it needs), attached as the server's
        // subscription service attaches it (CreateCpuAsyncDistributor): the frame goes through the decoding system's
        // queue to FFmpeg's decoder and the picture comes back to the distributor's handler.
        [Fact]
        public void DecodingServerProgramDecodesAFrameForAClientsSubscriber()
        {
            DecodingServerTests.UseANewCommandChannelName();
            var run = CameraServiceFactory.RunService<ServerServicesModule>(new EmbeddedServerWatchdog(), new CommandLineOptions(new string[0], false));
            run.Start();
            try
            {
                var service = run.Services.Resolve<FrameDecodingService>();
                var source = new HandedFrames();
                var subscriber = DecodingSubscriberFactory.GetDecodingSystemSubscriber(new VideoRenderParams(), Guid.NewGuid(),
                    new Int32Size(32, 32), RotationModes.Default, IppScaleQuality.Linear, VideoRequiredTypes.RawBitmap);
                var decoded = new BlockingCollection<Tuple<DecodedFrameStatus, IDecodedFrame>>();
                using (var distributor = service.CreateCpuAsyncDistributor(source, ChannelStreamTypes.Primary, subscriber))
                {
                    // The distributor keeps no frame: a handler takes its own copy (as the server's DecodingSubscriber
                    // writes the frame to the client's memory before it returns).
                    distributor.AddFrameDecodedHandler((status, frame) =>
                        decoded.Add(Tuple.Create(status, (frame as SharedFrameView)?.CloneAsInterface() ?? frame)));
                    Assert.NotNull(source.Queue);

                    var raw = service.CreateRawFrame(FrameTypes.Video, FrameEncodingFormats.H264I, new ReusableArray<byte>(RedBlueH264));
                    raw.Frame.SpecInitData = RedBlueH264.Take(31).ToArray();
                    raw.Id = new FrameId { SeqId = Guid.NewGuid(), NumInSeq = 1 };
                    source.Queue.Enqueue(new FrameRef(raw, source.SourceId));

                    Assert.True(decoded.TryTake(out var result, 5000));
                    Assert.Equal(DecodedFrameStatus.Decoded, result.Item1);
                    using (var picture = Assert.IsType<SharedFrameView>(result.Item2))
                    {
                        Assert.Equal(32, picture.Width);
                        Assert.Equal(32, picture.Height);
                        // Four bytes a pixel (blue, green, red first): red on the left, blue on the right.
                        var pixels = picture.Data;
                        Assert.Equal(32 * 32 * 4, pixels.Length);
                        int left = (5 * 32 + 4) * 4, right = (5 * 32 + 28) * 4;
                        Assert.True(pixels[left + 2] > 150 && pixels[left] < 100, "left pixel not red");
                        Assert.True(pixels[right] > 150 && pixels[right + 2] < 100, "right pixel not blue");
                    }
                }
            }
            finally
            {
                run.Stop();
            }
        }

        // A damaged key frame (bytes with no H.264 unit in them) is reported to the client's subscriber as not decoded, with no
        // picture, and the decoding system goes on: the next whole key frame of the channel decodes.
        [Fact]
        public void DamagedFrameIsReportedNotDecodedAndTheNextKeyFrameDecodes()
        {
            DecodingServerTests.UseANewCommandChannelName();
            var run = CameraServiceFactory.RunService<ServerServicesModule>(new EmbeddedServerWatchdog(), new CommandLineOptions(new string[0], false));
            run.Start();
            try
            {
                var service = run.Services.Resolve<FrameDecodingService>();
                var source = new HandedFrames();
                var subscriber = DecodingSubscriberFactory.GetDecodingSystemSubscriber(new VideoRenderParams(), Guid.NewGuid(),
                    new Int32Size(32, 32), RotationModes.Default, IppScaleQuality.Linear, VideoRequiredTypes.RawBitmap);
                var decoded = new BlockingCollection<Tuple<DecodedFrameStatus, IDecodedFrame>>();
                var sequence = Guid.NewGuid();
                using (var distributor = service.CreateCpuAsyncDistributor(source, ChannelStreamTypes.Primary, subscriber))
                {
                    distributor.AddFrameDecodedHandler((status, frame) =>
                        decoded.Add(Tuple.Create(status, (frame as SharedFrameView)?.CloneAsInterface() ?? frame)));
                    var damaged = Enumerable.Repeat((byte)0xFF, 48).ToArray();
                    foreach (var (bytes, number) in new[] { (damaged, 1L), (RedBlueH264, 2L) })
                    {
                        var raw = service.CreateRawFrame(FrameTypes.Video, FrameEncodingFormats.H264I, new ReusableArray<byte>(bytes));
                        raw.Frame.SpecInitData = RedBlueH264.Take(31).ToArray();
                        raw.Id = new FrameId { SeqId = sequence, NumInSeq = number };
                        source.Queue.Enqueue(new FrameRef(raw, source.SourceId));
                    }

                    Assert.True(decoded.TryTake(out var first, 5000));
                    Assert.Equal(DecodedFrameStatus.NotDecoded, first.Item1);
                    Assert.Null(first.Item2);
                    Assert.True(decoded.TryTake(out var second, 5000));
                    Assert.Equal(DecodedFrameStatus.Decoded, second.Item1);
                    using (var picture = Assert.IsType<SharedFrameView>(second.Item2))
                    {
                        Assert.Equal(32, picture.Width);
                    }
                }
            }
            finally
            {
                run.Stop();
            }
        }
    }
}
