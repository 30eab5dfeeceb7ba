using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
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
    // The client side of decoding: a client's subscriber, its decoding system over the decoding server (run in this
    // process) and the distributor of one subscriber's frames.
    [Collection("Environment.ExitCode")]
    public class DecodingClientTests
    {
        // The decoding service's part in serving a client: the distributor of a subscriber's decoded frames, over the
        // provider of the channel's raw frames.
        sealed class Distributors : FrameDecodingService
        {
            public volatile IRawFramesProvider Provider;
            public volatile IFrameSubscriber Subscriber;
            public volatile ConcurrentFrameLimiter Distributor;
            public readonly ManualResetEventSlim DistributorDisposed = new ManualResetEventSlim();

            public RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData)
            {
                throw new NotSupportedException();
            }

            public DecodedAsyncDistributor CreateCpuAsyncDistributor(IRawFramesProvider rawFramesProvider, ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber)
            {
                var distributor = new ConcurrentFrameLimiter(0);
                distributor.Disposed += () => DistributorDisposed.Set();
                Provider = rawFramesProvider;
                Subscriber = subscriber;
                Distributor = distributor;
                return distributor;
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

        // A client's subscriber (DecodingSubscriberFactory) and its decoding system over the decoding server
        // (SharedMemoryDecodingSystemFactory: SharedMemoryFrameWriter and its connector,
        // BackgroundUpdatingOfSubscription) with the server running in this process, as the decoding server program
        // holds its mutex: subscribing attaches the subscriber on the server through the command channel (the server
        // reads the channel's raw frames from the source it made for the client), what the server's distributor hands
        // the subscriber reaches the client's listener through the shared memory, and disposing the system removes the
        // subscriber from the server.
        [Fact]
        public void ClientsDecodingSystemAttachesToTheServerAndGetsWhatItsSubscriberIsHanded()
        {
            DecodingServerTests.UseANewCommandChannelName();
            var decoding = new Distributors();
            using (new Mutex(true, ServerConstants.DecodingServerAppMutexName))
            using (new RawFrameProviderService(decoding).CreateLocalProvider())
            using (var factory = new SharedMemoryDecodingSystemFactory())
            {
                Guid channelId = Guid.NewGuid(), subscriberId = Guid.NewGuid();
                var subscriber = DecodingSubscriberFactory.GetDecodingSystemSubscriber(new VideoRenderParams(), subscriberId,
                    new Int32Size(32, 16), RotationModes.Default, IppScaleQuality.Linear);
                var system = factory.CreateDecodingSystem(ChannelStreamTypes.Primary, channelId, 10, RotationModes.Default, subscriber);
                var statuses = new BlockingCollection<Tuple<DecodedFrameStatus, IDecodedFrame>>();
                var listener = system.Subscribe(subscriber);
                listener.AddFrameDecodedHandler((status, frame) => statuses.Add(Tuple.Create(status, frame)));
                try
                {
                    var waited = Stopwatch.StartNew();
                    while (decoding.Distributor == null && waited.ElapsedMilliseconds < 5000)
                        Thread.Sleep(20);
                    Assert.NotNull(decoding.Distributor);
                    Assert.Equal(subscriberId, decoding.Subscriber.SubscriberId);
                    Assert.Equal(channelId, Assert.IsType<RawFramesReader>(decoding.Provider).SourceId);

                    // The server's subscriber takes what the distributor hands once the attach has finished on the
                    // server (the distributor is made first), so the status is handed again until one arrives.
                    Tuple<DecodedFrameStatus, IDecodedFrame> received = null;
                    var sending = Stopwatch.StartNew();
                    while (received == null && sending.ElapsedMilliseconds < 5000)
                    {
                        decoding.Distributor.OnFrameDecoded(DecodedFrameStatus.CanNotDecode, null);
                        statuses.TryTake(out received, 200);
                    }
                    Assert.NotNull(received);
                    Assert.Equal(DecodedFrameStatus.CanNotDecode, received.Item1);
                    Assert.Null(received.Item2);
                }
                finally
                {
                    system.Dispose();
                }
                Assert.True(decoding.DistributorDisposed.Wait(5000));
            }
        }

        // A client's decoding system disposed at once, before its thread has taken a frame: the thread stops and says
        // so, though its queue then holds the null that Dispose puts in to wake it (clearing the queue passes over it).
        [Fact]
        public void ClientsDecodingSystemDisposedAtOnceStops()
        {
            var subscriber = DecodingSubscriberFactory.GetDecodingSystemSubscriber(new VideoRenderParams(), Guid.NewGuid(),
                new Int32Size(32, 16), RotationModes.Default, IppScaleQuality.Linear);
            var system = (SharedMemoryFrameWriter)new SharedMemoryDecodingSystemFactory().CreateDecodingSystem(
                ChannelStreamTypes.Primary, Guid.NewGuid(), 10, RotationModes.Default, subscriber);
            var stopped = new ManualResetEventSlim();
            system.Stopped += (sender, e) => stopped.Set();
            system.Dispose();
            Assert.True(stopped.Wait(5000));
        }

        // A decoding client's distributor of one subscriber's frames (DecodedVideoDistributor over the decoding
        // service's distributor, ConcurrentFrameLimiter): every status reaches the client, with the frame when it is of
        // the client's kind (here the frames read back from shared memory) or none; a frame of another kind is held
        // back; the error notice does not come in the first five seconds; disposing it ends the delivery and disposes
        // the service's distributor.
        [Fact]
        public void ClientsDistributorHandsOnItsKindOfFramesAndEndsWithTheServicesDistributor()
        {
            var serviceDistributor = new ConcurrentFrameLimiter(0);
            var serviceDistributorDisposed = false;
            serviceDistributor.Disposed += () => serviceDistributorDisposed = true;
            var subscriberId = Guid.NewGuid();
            var distributor = new DecodedVideoDistributor<ReferencedFrame2>(serviceDistributor, subscriberId);
            var statuses = new List<DecodedFrameStatus>();
            var notices = 0;
            distributor.FrameDecoded += (status, frame) => { Assert.Null(frame); statuses.Add(status); };
            distributor.FrameDecodedWithError += () => notices++;

            serviceDistributor.OnFrameDecoded(DecodedFrameStatus.CanNotDecode, null);
            var sound = new SoundFrameReference(new Gardalor.Sound.MSADPCMFrame(ByteArrayFactory.Create(new byte[256]), 8000, 1));
            serviceDistributor.OnFrameDecoded(DecodedFrameStatus.Decoded, sound);
            serviceDistributor.OnFrameDecoded(DecodedFrameStatus.GenerationError, null);
            Assert.Equal(new List<DecodedFrameStatus> { DecodedFrameStatus.CanNotDecode, DecodedFrameStatus.GenerationError }, statuses);
            Assert.Equal(0, notices);
            Assert.Equal(subscriberId, distributor.SubscriberId);

            distributor.Dispose();
            Assert.True(serviceDistributorDisposed);
            serviceDistributor.OnFrameDecoded(DecodedFrameStatus.Decoded, null);
            Assert.Equal(2, statuses.Count);
        }

        // A decoding client's subscriber (DecodingSubscriberFactory, from the client's render settings): decoded to
        // RGB32 at the render size; where the client limits MJPEG decoding, the limit applies to MJPEG only, and a
        // limit of 0 keeps the decoding rate.
        [Fact]
        public void ClientsSubscriberLimitsOnlyMjpegDecodingAndOnlyToAPositiveRate()
        {
            var render = new VideoRenderParams { MjpegFrameRateLimited = true, MjpegFrameRateLimit = 5 };
            var limited = DecodingSubscriberFactory.GetDecodingSystemSubscriber(render, Guid.NewGuid(), new Int32Size(320, 240), RotationModes.Default, IppScaleQuality.Linear);
            Assert.True(limited.SubscriberParams.DecodingFpsLimitOnlyForMjpeg);
            Assert.Equal(5.0, limited.SubscriberParams.DecodingFps);
            Assert.Equal(320, limited.SubscriberParams.PostDecodingParameters.ScaledWidth);
            Assert.Equal(McPixelFormats.RGB32, limited.SubscriberParams.PostDecodingParameters.PixelFormat);

            var unlimitedRate = new IFrameSubscriber(Guid.NewGuid(), VideoRequiredTypes.Normal, 1).SubscriberParams.DecodingFps;
            render.MjpegFrameRateLimit = 0;
            var zero = DecodingSubscriberFactory.GetDecodingSystemSubscriber(render, Guid.NewGuid(), new Int32Size(320, 240), RotationModes.Default, IppScaleQuality.Linear);
            Assert.True(zero.SubscriberParams.DecodingFpsLimitOnlyForMjpeg);
            Assert.Equal(unlimitedRate, zero.SubscriberParams.DecodingFps);
            render.MjpegFrameRateLimited = false;
            Assert.False(DecodingSubscriberFactory.GetDecodingSystemSubscriber(render, Guid.NewGuid(), new Int32Size(320, 240), RotationModes.Default, IppScaleQuality.Linear).SubscriberParams.DecodingFpsLimitOnlyForMjpeg);
        }
    }
}
