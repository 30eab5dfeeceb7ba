using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")] // the decoding server opens its command channel under one name for the process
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

        // A client's subscriber (DecodingSubscriberFactory) and its decoding system over the decoding server (SharedMemoryDecodingSystemFactory: SharedMemoryFrameWriter
        // and its connector, BackgroundUpdatingOfSubscription) with the server running in this process, as the decoding
        // server program holds its mutex: subscribing attaches the subscriber on the server through the command channel
        // (the server reads the channel's raw frames from the source it made for the client), what the server's
        // distributor hands the subscriber reaches the client's listener through the shared memory, and disposing the
        // system removes the subscriber from the server.
        [Fact]
        public void ClientsDecodingSystemAttachesToTheServerAndGetsWhatItsSubscriberIsHanded()
        {
            DecodingDaemonTests.UseANewCommandChannelName();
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
    }
}
