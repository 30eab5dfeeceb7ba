/*
 * Builds decoded-video distributors for a raw frame source, either over shared memory for CPU
 * consumers or on the GPU video card. Each create call makes a new subscriber Guid, builds an
 * async distributor through one of two DistributorsCreator instances and wraps it, then registers
 * a matching ChannelSubscriber with the DxvaBalancer from the decoder factory. Per-distributor
 * handler objects are hooked to the distributor's events: on disposal they remove that same
 * ChannelSubscriber from the balancer, and on a decode error they forward the subscriber id to one
 * ThrottledNotifier shared by the whole factory.
 */
using Gardalor;
using Gardalor.Config;
using QuabeTec.DecodingServer.Common.Serializing.Commands;
using QuabeTec.PlatformInvoke;
using Gardalor.IpDevices;
using System;
using System.Runtime.InteropServices;

internal sealed class ThrottledNotifier : INotifier
{
    private const int NotifyIntervalMs = 20000;

    private readonly object _syncRoot = new object();

    /// <summary>
    /// Environment.TickCount of the last notification let through; it starts at zero.
    /// </summary>
    private int _lastNotifyTick;

    public event Action<Guid> Notified;

    public void Notify(Guid subscriberId)
    {
        // Checking the interval and updating the tick under one lock stops two callers on
        // different threads from both passing within the same interval.
        lock (_syncRoot)
        {
            if (!FrameRateHelper.IsIntervalElapsed(_lastNotifyTick, 20000.0))
            {
                return;
            }
            _lastNotifyTick = Environment.TickCount;
        }
        // Copying the event to a local means an unsubscribe between the null check and the call
        // cannot cause a null reference, and the handlers run outside the lock.
        Action<Guid> notified = Notified;
        if (notified == null)
        {
            return;
        }
        notified(subscriberId);
    }
}

internal sealed class VideoDistributorFactory : IDisposable, IVideoDistributorFactory
{
    /// <summary>
    /// Holds one shared-memory distributor's state for its event handlers, so OnDistributorFinished
    /// removes exactly the ChannelSubscriber that was added for it.
    /// </summary>
    private sealed class SharedMemoryHandlers
    {
        public Guid SubscriberId;

        public DxvaBalancer DecodingSystem;

        public ChannelSubscriber FrameProvider;

        public VideoDistributorFactory Owner;

        internal void OnFrameDecodedWithError()
        {
            Owner._notifier.Notify(SubscriberId);
        }

        internal void OnDistributorFinished()
        {
            DecodingSystem.RemoveCpuSubscriber(FrameProvider);
        }
    }

    /// <summary>
    /// The GPU counterpart reaches the owner and the frame provider through a SharedMemoryState
    /// instead of holding them directly.
    /// </summary>
    private sealed class GpuHandlers
    {
        public Guid SubscriberId;

        public DxvaBalancer DecodingSystem;

        public SharedMemoryState SharedMemory;

        internal void OnGpuFrameDecodedWithError()
        {
            SharedMemory.Owner._notifier.Notify(SubscriberId);
        }

        internal void OnGpuDistributorFinished()
        {
            DecodingSystem.RemoveGpuSubscriber(SharedMemory.FrameProvider);
        }
    }

    private sealed class SharedMemoryState
    {
        public ChannelSubscriber FrameProvider;

        public VideoDistributorFactory Owner;
    }

    private readonly IDecoderFactory _decoderFactory;

    private readonly DistributorsCreator _distributorsCreator;

    private readonly SharedMemoryDecodingSystemFactory _sharedMemoryDecodingSystemFactory;

    /// <summary>
    /// Built over the shared-memory decoding system factory and used only by the shared-memory
    /// path; the GPU path uses _distributorsCreator.
    /// </summary>
    private readonly DistributorsCreator _sharedMemoryDistributorsCreator;

    private readonly VideoRenderParams _videoRenderParams;

    /// <summary>
    /// Serializes GPU distributor creation only; the shared-memory path takes no lock.
    /// </summary>
    private readonly object _gpuLock = new object();

    private readonly ThrottledNotifier _notifier = new ThrottledNotifier();

    public VideoDistributorFactory(VideoRenderParams videoRenderParams, IDecoderFactory decodersFactory, Gardalor.Config.IChannelsConfigReader channelsConfigReader)
    {
        _videoRenderParams = videoRenderParams;
        _decoderFactory = decodersFactory;
        DecodingSystemFactory distributorFactory = new DecodingSystemFactory(decodersFactory, channelsConfigReader);
        _distributorsCreator = new DistributorsCreator(distributorFactory);
        _sharedMemoryDecodingSystemFactory = new SharedMemoryDecodingSystemFactory();
        _sharedMemoryDistributorsCreator = new DistributorsCreator(_sharedMemoryDecodingSystemFactory);
    }

    /// <summary>
    /// Only the shared-memory decoding system factory is disposed here; distributors already handed
    /// out are not touched.
    /// </summary>
    public void Dispose()
    {
        _sharedMemoryDecodingSystemFactory.Dispose();
    }

    public INotifier Notifier
    {
        get
        {
            return _notifier;
        }
    }

    public Gardalor.DecodingProviding.IDecodedVideoDistributor<IDecodedFrameResult> CreateSharedMemoryVideoDistributor(Gardalor.RealTimeFrameProviding.IRawFramesProvider rawFramesProvider, Gardalor.Int32Size renderSize, Gardalor.StreamTypes requestStreamType, Gardalor.Config.RotationModes rotationMode, Gardalor.DecodingProviding.AdditionalDecodingInfo additionalDecodingInfo, Gardalor.IppScaleQuality scaleQuality)
    {
        SharedMemoryHandlers handlers = new SharedMemoryHandlers();
        handlers.Owner = this;
        // The same Guid goes to the async distributor and its wrapper; later steps read it back
        // through distributor.SubscriberId.
        Guid subscriberId = Guid.NewGuid();
        Gardalor.VideoRequiredTypes videoRequiredTypes = Gardalor.VideoRequiredTypes.SharedMemory;
        QuabeTec.DecodingServer.ClientSide.VideoProviding.DecodedVideoDistributor<IDecodedFrameResult> distributor = new QuabeTec.DecodingServer.ClientSide.VideoProviding.DecodedVideoDistributor<IDecodedFrameResult>(CreateAsyncDistributor(_sharedMemoryDistributorsCreator, rawFramesProvider, subscriberId, renderSize, requestStreamType, rotationMode, additionalDecodingInfo, videoRequiredTypes, scaleQuality), subscriberId);
        // The ChannelSubscriber is keyed by source, stream type, render size and the distributor's
        // subscriber id, so it must be built after the distributor exists.
        handlers.FrameProvider = CreateChannelSubscriber(rawFramesProvider.SourceId, renderSize, requestStreamType, distributor.SubscriberId);
        handlers.DecodingSystem = _decoderFactory.GetDxvaBalancer();
        handlers.DecodingSystem.AddCpuSubscriber(handlers.FrameProvider);
        handlers.SubscriberId = distributor.SubscriberId;
        // Events are attached after the subscriber is added to the balancer, so the Disposed
        // handler always has a registered subscriber to remove.
        distributor.FrameDecodedWithError += handlers.OnFrameDecodedWithError;
        distributor.Disposed += handlers.OnDistributorFinished;
        return distributor;
    }

    public Gardalor.DecodingProviding.IDecodedVideoDistributor<IDisplayableFrame> CreateGpuVideoDistributor(Gardalor.RealTimeFrameProviding.IRawFramesProvider rawFramesProvider, Gardalor.Int32Size renderSize, Gardalor.StreamTypes requestStreamType, Gardalor.Config.RotationModes rotationMode, Gardalor.DecodingProviding.AdditionalDecodingInfo additionalDecodingInfo, Gardalor.IppScaleQuality scaleQuality)
    {
        SharedMemoryState state = new SharedMemoryState();
        state.Owner = this;
        QuabeTec.DecodingServer.ClientSide.VideoProviding.DecodedVideoDistributor<IDisplayableFrame> distributor;
        lock (_gpuLock)
        {
            GpuHandlers handlers = new GpuHandlers();
            handlers.SharedMemory = state;
            Guid subscriberId = Guid.NewGuid();
            Gardalor.VideoRequiredTypes videoRequiredTypes = Gardalor.VideoRequiredTypes.GpuVideoCard;
            distributor = new QuabeTec.DecodingServer.ClientSide.VideoProviding.DecodedVideoDistributor<IDisplayableFrame>(CreateAsyncDistributor(_distributorsCreator, rawFramesProvider, subscriberId, renderSize, requestStreamType, rotationMode, additionalDecodingInfo, videoRequiredTypes, scaleQuality), subscriberId);
            // As in the shared-memory path, but the subscriber is registered with the balancer as
            // a GPU subscriber and removed with RemoveGpuSubscriber.
            handlers.SharedMemory.FrameProvider = CreateChannelSubscriber(rawFramesProvider.SourceId, renderSize, requestStreamType, distributor.SubscriberId);
            handlers.DecodingSystem = _decoderFactory.GetDxvaBalancer();
            handlers.DecodingSystem.AddGpuSubscriber(handlers.SharedMemory.FrameProvider);
            handlers.SubscriberId = distributor.SubscriberId;
            distributor.FrameDecodedWithError += handlers.OnGpuFrameDecodedWithError;
            distributor.Disposed += handlers.OnGpuDistributorFinished;
        }
        return distributor;
    }

    public IDecodeSession GetSubscriber(Guid channelId, bool isGpu)
    {
        // Creates a decode session straight on the balancer for the given channel, without
        // building a distributor or attaching any handlers.
        return _decoderFactory.GetDxvaBalancer().CreateChannel(channelId, isGpu);
    }

    private DecodedAsyncDistributor CreateAsyncDistributor(DistributorsCreator distributorsCreator, Gardalor.RealTimeFrameProviding.IRawFramesProvider rawFramesProvider, Guid subscriberId, Gardalor.Int32Size renderSize, Gardalor.StreamTypes requestStreamType, Gardalor.Config.RotationModes rotationMode, Gardalor.DecodingProviding.AdditionalDecodingInfo additionalDecodingInfo, Gardalor.VideoRequiredTypes videoRequiredTypes, Gardalor.IppScaleQuality scaleQuality)
    {
        IFrameSubscriber subscriberInfo = DecodingSubscriberFactory.GetDecodingSystemSubscriber(_videoRenderParams, subscriberId, renderSize, rotationMode, scaleQuality, videoRequiredTypes);
        subscriberInfo.DecodingSettings.AdditionalDecodingInfo = additionalDecodingInfo;
        // The video card decoding flag is set only for GPU requests; shared-memory subscribers
        // keep whatever default the subscriber factory gave them.
        if (videoRequiredTypes == Gardalor.VideoRequiredTypes.GpuVideoCard)
        {
            subscriberInfo.DecodingSettings.IsUseVideoCardDecoding = true;
        }
        // The requested stream type is mapped to the channel stream type that the distributors
        // creator expects.
        ChannelStreamTypes videoChannelStreamType = requestStreamType.ToVideoChannelStreamType();
        return distributorsCreator.CreateAsyncDistributor(rawFramesProvider, videoChannelStreamType, rotationMode, subscriberInfo);
    }

    private static ChannelSubscriber CreateChannelSubscriber(Guid sourceId, Gardalor.Int32Size renderSize, Gardalor.StreamTypes streamType, Guid subscriberId)
    {
        // Combining source and stream type, then render size, gives subscribers of one source and
        // stream at different sizes distinct keys.
        ChannelStreamKey channelKey = new ChannelStreamKey(sourceId, streamType);
        ChannelSizeKey channelSizeKey = new ChannelSizeKey(channelKey, renderSize);
        return new ChannelSubscriber(channelSizeKey, subscriberId);
    }
}
