using System;
using System.Collections.Generic;
using System.Diagnostics;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.DecodingSystem;
using Gardalor.PlatformDependent.Daemon.Exceptions;
using QuabeTec.DecodingServer.ClientSide.VideoProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")] // the decoding server opens its command channel under one name for the process, as the main server does
    public class DecodingDaemonTests
    {
        // The server's start asks for the state of the platform daemon's service (ServerHost.TryUpDaemonService: the
        // session's ServiceManager, 095's DaemonControllerFactory, under the session's service names); a service that
        // cannot be asked about ends in DaemonNotFoundException with the cause inside, which the start reports.
        [Fact]
        public void StateOfAServiceNotInstalledEndsInDaemonNotFound()
        {
            var session = new ArchiveDatabaseSession();
            var serviceName = session.GetServiceSettings().GetServiceName();

            var error = Assert.Throws<DaemonNotFoundException>(() => session.GetServiceManager().GetStatus(serviceName));
            Assert.Equal(string.Empty, error.Message);
            Assert.NotNull(error.InnerException);
        }

        // The platform services' network side as the UPnP device and the network adapters request read it
        // (DaemonConnectionInfo.GetNetworkService: 095's NetworkAdapterService over WMI). Where WMI cannot be asked,
        // as here, the reading is logged and gives no adapters; setting an adapter fails with the cause inside.
        [Fact]
        public void NetworkAdaptersWithoutWmiAreNoneAndSettingOneFails()
        {
            var network = new ArchiveDatabaseSession().GetNetworkService();

            Assert.Empty(network.GetNetworkAdapters());
            var error = Assert.Throws<Gardalor.PlatformDependent.Network.Exceptions.SetNetworkAdapterParametersException>(() =>
                network.SetAdapterParameters("eth0", null, true, null, null, null, null));
            Assert.NotNull(error.InnerException);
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

        // Decoding clients that share a video card tell each other their load (DxvaUsageSynchronizer over the shared
        // list in SharedMemoryBuffer): each learns the sum of the others' load on its card, not its own, and its own
        // entry is replaced, not added again.
        [Fact]
        public void DecodingClientsOnOneCardLearnEachOthersLoad()
        {
            var card = Guid.NewGuid();
            var first = new DxvaUsageSynchronizer(card);
            var second = new DxvaUsageSynchronizer(card);

            first.SyncClientsInfo(1.5, 2, out var megapixels, out var channels);
            Assert.Equal(0.0, megapixels);
            Assert.Equal(0, channels);
            second.SyncClientsInfo(2.0, 1, out megapixels, out channels);
            Assert.Equal(1.5, megapixels);
            Assert.Equal(2, channels);
            first.SyncClientsInfo(1.0, 3, out megapixels, out channels);
            Assert.Equal(2.0, megapixels);
            Assert.Equal(1, channels);
            new DxvaUsageSynchronizer(Guid.NewGuid()).SyncClientsInfo(4.0, 4, out megapixels, out channels);
            Assert.Equal(0, channels);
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

        // The platform services' clock (PlatformServicesProvider.SystemClock, 095's SystemClockController) puts the
        // computer's name to synchronise with into the net command line, so a name with anything but letters, digits,
        // '.', '-' and '_' is refused before any program is started.
        [Fact]
        public void ClockRefusesToSynchroniseWithAComputerNameThatIsNotSafe()
        {
            var clock = new PlatformServicesProvider().SystemClock;

            var error = Assert.Throws<Gardalor.PlatformDependent.SystemClock.Exceptions.SynchronizeSystemTimeException>(() =>
                clock.SynchronizeTime("server & shutdown"));
            Assert.Null(error.InnerException);
            Assert.Contains("server & shutdown", error.Message);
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
