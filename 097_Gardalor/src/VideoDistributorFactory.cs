/*
 * Builds decoded-video distributors for a raw frame source, delivered either through shared memory
 * or through GPU shared textures, and registers a frame subscription for each one with the decoder
 * service. Both public creation paths follow the same order. Each makes a fresh subscriber id,
 * builds a decoding subscriber and an async distributor through the matching SubscriberCreator,
 * and wraps that in a DecodedVideoDistributor. It then adds a FrameSubscription to the decoder
 * info and hooks a dispose event that removes it again. The GPU path runs under a lock and the
 * shared-memory path does not, and disposing the factory disposes the tracker behind the
 * shared-memory creator.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.DecodingProviding;
using Gardalor.IpDevices;
using Gardalor.Config;
using QuabeTec.DecodingServer.ClientSide.VideoProviding;
using QuabeTec.PlatformInvoke;

internal class VideoDistributorFactory:IDisposable, IDecodingSystemAccess {
    private readonly IDecoderService _decoderService;

    /// <summary>
    /// This is the creator for the GPU path, backed by a HardwareDecodingSystemFactory; the
    /// shared-memory creator is built on the DecodingSystemTracker, which Dispose releases.
    /// </summary>
    private readonly SubscriberCreator _hardwareSubscriberCreator;
    private readonly DecodingSystemTracker _decodingSystemTracker;
    private readonly SubscriberCreator _sharedMemorySubscriberCreator;

    private readonly SocketsEchoTester _echoTester;
    /// <summary>
    /// Serializes whole GPU distributor creations, including their registration with the decoder
    /// info.
    /// </summary>
    private readonly object _gpuLock = new object();

    public VideoDistributorFactory(SocketsEchoTester tester, IDecoderService decoderService) {
        _echoTester = tester;
        _decoderService = decoderService;

        var hardwareFactory = new HardwareDecodingSystemFactory();
        _hardwareSubscriberCreator = new SubscriberCreator(hardwareFactory);
        _decodingSystemTracker = new DecodingSystemTracker();
        _sharedMemorySubscriberCreator = new SubscriberCreator(_decodingSystemTracker);
    }

    public IDecodedVideoDistributor<SharedMemoryFrame> CreateSharedMemoryVideoDistributor(IRawFramesProvider rawFramesProvider,
        FrameSize renderSize, StreamTypes requestStreamType, RotationModes rotationMode,
        AdditionalDecodingInfo additionalDecodingInfo,
        IppScaleQuality scaleQuality) {
        // This one id ties together the decoding subscriber, the wrapping distributor and the
        // frame subscription.
        var subsriberId = Guid.NewGuid();
        VideoRequiredTypes videoRequiredTypes = VideoRequiredTypes.SharedMemory;

        var asyncDistributor = CreateAsyncDistributor(_sharedMemorySubscriberCreator, rawFramesProvider, subsriberId, renderSize, requestStreamType, rotationMode, additionalDecodingInfo, videoRequiredTypes, scaleQuality);

        var distributor = new DecodedVideoDistributor<SharedMemoryFrame>(asyncDistributor, subsriberId);


        var sourceId = rawFramesProvider.SourceId;

        var subscription = CreateFrameSubscription(sourceId, renderSize, requestStreamType, distributor.SubscriberId);

        // The decoder info is fetched once and captured by the handler, so the removal goes to the
        // same object that received the add.
        var decoderInfo = _decoderService.GetDecoderInfo();

        decoderInfo.AddSubscription(subscription);

        Action handleDistributorDisposing = delegate {
            decoderInfo.RemoveSubscription(subscription);
        };

        // The subscription stays registered until the distributor raises Disposed.
        distributor.Disposed += handleDistributorDisposing;


        return distributor;
    }


    public IDecodedVideoDistributor<GpuFrame> CreateGpuVideoDistributor(IRawFramesProvider rawFramesProvider,
        FrameSize renderSize, StreamTypes requestStreamType, RotationModes rotationMode,
        AdditionalDecodingInfo additionalDecodingInfo,
        IppScaleQuality scaleQuality ) {

        lock (_gpuLock) {

            var sourceId = rawFramesProvider.SourceId;

            var subsriberId = Guid.NewGuid();
            VideoRequiredTypes videoRequiredTypes = VideoRequiredTypes.SharedTexture;

            var asyncDistributor = CreateAsyncDistributor(_hardwareSubscriberCreator, rawFramesProvider, subsriberId, renderSize, requestStreamType, rotationMode, additionalDecodingInfo, videoRequiredTypes, scaleQuality);
            var gpuDistributor = new DecodedVideoDistributor<GpuFrame>(asyncDistributor, subsriberId);

            var subscription = CreateFrameSubscription(sourceId, renderSize, requestStreamType, gpuDistributor.SubscriberId);

            var decoderInfo = _decoderService.GetDecoderInfo();
            
            decoderInfo.AddGpuSubscription(subscription);

            // Unlike the shared-memory path, removal here is tied to Disposing rather than
            // Disposed, and it uses the GPU-specific remove that matches AddGpuSubscription.
            gpuDistributor.Disposing += delegate {
                decoderInfo.RemoveGpuSubscription(subscription);
            };


            return gpuDistributor;
        }
    }

    /// <summary>
    /// Fetches the decoder info on each call and passes the arguments straight through.
    /// </summary>
    public IFrameSubscriber CreateSubscriber(Guid sourceId, bool includeProxy) {
        return _decoderService.GetDecoderInfo().CreateSubscriber(sourceId, includeProxy);
    }


    /// <summary>
    /// Both public paths share this method; the creator passed in and videoRequiredTypes decide
    /// between hardware and shared-memory decoding.
    /// </summary>
    private AsyncDistributor CreateAsyncDistributor(SubscriberCreator distributorsCreator, 
        IRawFramesProvider rawFramesProvider,  Guid subsriberId, FrameSize renderSize, StreamTypes requestStreamType, RotationModes rotationMode,
        AdditionalDecodingInfo additionalDecodingInfo, VideoRequiredTypes videoRequiredTypes, IppScaleQuality scaleQuality) {

        var decodingSubscriber = DecodingSubscriberFactory.GetDecodingSystemSubscriber(_echoTester, subsriberId, renderSize, rotationMode, scaleQuality, videoRequiredTypes);

        decodingSubscriber.Settings.AdditionalDecodingInfo = additionalDecodingInfo;
        // Only shared-texture requests switch on video card decoding; shared-memory subscribers
        // keep whatever setting the subscriber factory gave them.
        if (videoRequiredTypes == VideoRequiredTypes.SharedTexture) {
            decodingSubscriber.Settings.IsUseVideoCardDecoding = true;
        }


        // StreamTypes.Full maps to StreamTypeFull, and every other requested type falls through to
        // StreamTypeSecond.
        ChannelStreamTypes realTimeSocketStreamType = requestStreamType == StreamTypes.Full ? ChannelStreamTypes.StreamTypeFull : ChannelStreamTypes.StreamTypeSecond;
        var asyncDistributor = distributorsCreator.CreateAsyncDistributor(rawFramesProvider, realTimeSocketStreamType, rotationMode, decodingSubscriber);

        return asyncDistributor;
    }

   

    /// <summary>
    /// Wraps the source id and stream type in a RawTimeValue, adds the suggested render size, and
    /// binds the result to the subscriber id.
    /// </summary>
    private static FrameSubscription CreateFrameSubscription(Guid sourceId, FrameSize suggestedRenderSize, StreamTypes requestStreamType, Guid subscriberId) {


        var controlMessageData = new RawTimeValue(sourceId, requestStreamType);

        var messageCreateData = new RenderRequestData(controlMessageData, suggestedRenderSize);

        return new FrameSubscription(messageCreateData, subscriberId);
    }

    /// <summary>
    /// Only the tracker is disposed here; distributors that were already handed out are not
    /// touched.
    /// </summary>
    public void Dispose(){
        _decodingSystemTracker.Dispose();
    }

}
