using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Network;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")]
    public class Xcam38Tests
    {
        // The client decodes nothing here: its start sends a request only.
        sealed class NoDecoding : FrameDecodingService
        {
            public Gardalor.RealTimeFrameProviding.RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData) { throw new NotSupportedException(); }
            public DecodedAsyncDistributor CreateCpuAsyncDistributor(Gardalor.RealTimeFrameProviding.IRawFramesProvider rawFramesProvider, Gardalor.IpDevices.ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber) { throw new NotSupportedException(); }
            public ISoundConverter CreateSoundConverter() { throw new NotSupportedException(); }
            public Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric() { throw new NotSupportedException(); }
            public IAudioDecoder CreateSoundDecoder(bool option = false) { throw new NotSupportedException(); }
        }

        // A client's cross-camera tracking step (065's IndexatorPatternSearchStep over CrossCameraSearchBase,
        // GroupFrameSearcher and ChannelSearcher) sends its CrossCameraTrackingProcessStepRequest to the running server
        // its configuration binds the channel to; without a licence the server refuses it (403) before its step
        // processor runs, and the client's search ends with nothing found.
        [Fact]
        public void ClientsTrackingStepIsSentToTheRunningServerAndEndsOnItsRefusal()
        {
            var previousContext = SynchronizationContext.Current;
            var previousConfig = RuntimeContext.Config;
            ClientServerProcsTests.WithServer((url, services) =>
            {
                try
                {
                    var port = new Uri(url).Port;
                    var config = new CommonConfig();
                    var server = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                    config.AddServer(server);
                    var door = new SecChannel { Id = Guid.NewGuid(), Name = "door", IsIndexatorEnabled = true };
                    config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, door);
                    config.ChannelsBindings[door.Id] = new ChannelBindings { ServerId = server.Id };
                    RuntimeContext.Config = config;
                    NetworkProtocolProvider.SetClientInitArgs(new ClientInitArgs("127.0.0.1", port, NetworkProtocol.Http, ClientServerProcsTests.Viewer, Guid.NewGuid()));
                    SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

                    var seen = DateTime.UtcNow.AddMinutes(-5);
                    var pattern = new IndexatorPattern(new byte[] { 1, 2, 3 }) { ChannelId = door.Id, TimeStamp = seen };
                    var step = new IndexatorPatternSearchStep(services.Resolve<AnalyseFabric>(), pattern, new DecodedBitmap(door.Id, seen), new IndexatorChannelMapper());
                    var ended = new ManualResetEventSlim();
                    var found = new List<ExcludedObject>();
                    bool? result = null;
                    step.AddPartFoundHandler((part, index) => found.Add(part));
                    step.AddStatusHandler(hit => { result = hit; ended.Set(); });

                    Assert.True(step.StartInteractiveSearch(CrossCameraTrackingStepSearchDirection.NextPart, new List<ExcludedObject> { step.CreateFrameWrapper() }, new List<Guid> { door.Id }));
                    Assert.True(ended.Wait(TimeSpan.FromSeconds(60)), "the search did not end");
                    Assert.False(result);
                    Assert.Empty(found);
                    Assert.False(step.HasResult);

                    // The step's own request, as the searcher sends it, is what the server refuses for want of a licence.
                    var search = new InteractiveSearchParams
                    {
                        ChannelParams = new List<InteractiveSearchChannelParams> { new InteractiveSearchChannelParams { Channel = door.Id, FromTime = seen.AddMinutes(-1), ToTime = seen } },
                        IndexatorParams = new IndexatorSearchParams { ObjectPatterns = { pattern }, IsInterCameraSearch = true }
                    };
                    var request = new CrossCameraTrackingSearchStep(search, Guid.NewGuid()).CreateRequest(url, ClientServerProcsTests.Viewer);
                    Assert.IsType<CrossCameraTrackingProcessStepRequest>(request);
                    Assert.Equal(HttpStatusCode.Forbidden, ClientServerProcsTests.Refusal(request));
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(previousContext);
                    NetworkProtocolProvider.SetClientInitArgs(null);
                    RuntimeContext.Config = previousConfig;
                }
            });
        }

        // The client's start of a tracking (CrossCameraTrackingClient.StartTracking) sends its
        // CrossCameraTrackingStartRequest, which names no server, to its channel's server in the configuration; a server
        // that does not answer is reported to the handler as a connection error, on the caller's context.
        [Fact]
        public void TrackingStartToAServerThatDoesNotAnswerIsReportedAsAConnectionError()
        {
            var previousContext = SynchronizationContext.Current;
            var previousConfig = RuntimeContext.Config;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            try
            {
                var config = new CommonConfig();
                var server = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                config.AddServer(server);
                var door = new SecChannel { Id = Guid.NewGuid(), Name = "door", IsIndexatorEnabled = true };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, door);
                config.ChannelsBindings[door.Id] = new ChannelBindings { ServerId = server.Id };
                RuntimeContext.Config = config;
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

                var client = new CrossCameraTrackingClient(new AnalysisServiceFactory(), new NoDecoding(), ClientServerProcsTests.Viewer);
                var answered = new ManualResetEventSlim();
                TrackingResult result = null;
                var seen = DateTime.UtcNow.AddMinutes(-1);
                Assert.True(client.StartTracking(door.Id, seen, CrossCameraTrackingStartSearchDirection.Backward, true, r => { result = r; answered.Set(); }));
                Assert.True(answered.Wait(TimeSpan.FromSeconds(60)), "the start was not reported");
                Assert.True(result.IsConnectionError);
                Assert.False(result.IsServerIncompatible);
                Assert.Null(result.FrameParts);
                Assert.Equal(seen, result.OriginalFrameUtcTime);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
                RuntimeContext.Config = previousConfig;
            }
        }
    }
}
