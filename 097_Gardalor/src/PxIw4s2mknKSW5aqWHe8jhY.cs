using Gardalor;
using Gardalor.Config;
using QuabeTec.DecodingServer.Common.Serializing.Commands;
using QuabeTec.PlatformInvoke;
using Gardalor.IpDevices;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wire layout for a start-decoding request: fields are packed with no padding (Pack = 1) in
/// declaration order, so reordering, adding or retyping a field changes the bytes the decoding
/// server reads.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct StartDecodingPacket : IBinaryStructure
{
    /// <summary>
    /// Must stay the first field so the receiver can read the total packet length before the body;
    /// every constructor fills it from Marshal.SizeOf of the struct.
    /// </summary>
    private int _size;
    public readonly ChannelStreamTypes ChannelStreamType;
    public readonly Guid ChannelId;
    public readonly Guid DecoderId;
    public readonly Int32 MaxConcurrentUsedDecodedFrame;
    public readonly Double DecodingFps;
    public readonly Boolean DecodingFpsLimitOnlyForMjpeg;
    public readonly Boolean ForceUseAltVideoDecoder;
    public readonly Int32 ScaledWidth;
    public readonly Int32 ScaledHeight;
    public readonly IppScaleQuality ScalingQuality;
    public readonly McPixelFormats PixelFormat;
    public readonly RotationModes RotationMode;
    public readonly Boolean IsUseFFmpegMpeg4;
    public readonly Boolean IsUseIpp61H264;
    public readonly IppDeinterlacingMethod IppDeinterlacingMethod;

    public int Size
    {
        get
        {
            return _size;
        }
        set
        {
            _size = value;
        }
    }

    public StartDecodingPacket(DecodingChannel channel) : this()
    {
        // Marshal.SizeOf gives the packed unmanaged size, which can differ from the managed size;
        // the value sent must match the bytes actually marshalled.
        Size = Marshal.SizeOf<StartDecodingPacket>();
        ChannelStreamType = channel.StreamType;
        ChannelId = channel.ChannelId;
        DecoderId = channel.DecodingSubscriber.ProviderId;
        MaxConcurrentUsedDecodedFrame = channel.DecodingSubscriber.DecodingSettings.MaxConcurrentUsedDecodedFrame;
        DecodingFps = channel.DecodingSubscriber.DecodingSettings.DecodingFps;
        DecodingFpsLimitOnlyForMjpeg = channel.DecodingSubscriber.DecodingSettings.DecodingFpsLimitOnlyForMjpeg;
        ForceUseAltVideoDecoder = channel.DecodingSubscriber.DecodingSettings.ForceUseAltVideoDecoder;
        ScaledWidth = channel.DecodingSubscriber.DecodingSettings.PostDecodingParameters.ScaledWidth;
        ScaledHeight = channel.DecodingSubscriber.DecodingSettings.PostDecodingParameters.ScaledHeight;
        // PixelFormat is assigned before ScalingQuality while the struct declares them the other
        // way round; order of assignment does not matter, only field declaration order sets the
        // layout.
        PixelFormat = channel.DecodingSubscriber.DecodingSettings.PostDecodingParameters.PixelFormat;
        ScalingQuality = channel.DecodingSubscriber.DecodingSettings.PostDecodingParameters.ScalingQuality;
        RotationMode = channel.RotationMode;
        var additionalDecodingInfo = channel.DecodingSubscriber.DecodingSettings.AdditionalDecodingInfo;
        // Additional decoding info is optional; when it is null the three dependent fields are
        // sent as false, false and the enum default rather than left to chance.
        if (additionalDecodingInfo != null)
        {
            IsUseFFmpegMpeg4 = additionalDecodingInfo.IsUseFFmpegMpeg4;
            IsUseIpp61H264 = additionalDecodingInfo.IsUseIpp61H264;
            IppDeinterlacingMethod = additionalDecodingInfo.IppDeinterlacingMethod;
            // Early return skips the default assignments below, which would otherwise overwrite
            // the values just copied.
            return;
        }
        IsUseFFmpegMpeg4 = false;
        IsUseIpp61H264 = false;
        IppDeinterlacingMethod = default(IppDeinterlacingMethod);
    }
}

/// <summary>
/// Packet naming a channel stream and its provider; same packed layout rule, with the size prefix
/// first.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct ChannelStreamPacket : IBinaryStructure
{
    private int _size;
    public readonly ChannelStreamTypes ChannelStreamType;
    public readonly Guid ChannelId;
    public readonly Guid ProviderId;

    public int Size
    {
        get
        {
            return _size;
        }
        set
        {
            _size = value;
        }
    }

    public ChannelStreamPacket(ChannelStreamTypes channelStreamType, Guid channelId, Guid providerId) : this()
    {
        Size = Marshal.SizeOf<ChannelStreamPacket>();
        ChannelStreamType = channelStreamType;
        ChannelId = channelId;
        ProviderId = providerId;
    }
}

/// <summary>
/// Packet linking a subscriber to a source; Flags is sent as a raw 32-bit value with no meaning
/// applied here.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct SubscriberPacket : IBinaryStructure
{
    private int _size;
    public readonly Guid SourceId;
    public readonly Guid SubscriberId;
    public readonly Int32 Flags;

    public int Size
    {
        get
        {
            return _size;
        }
        set
        {
            _size = value;
        }
    }

    public SubscriberPacket(Guid sourceId, Guid subscriberId, int flags) : this()
    {
        Size = Marshal.SizeOf<SubscriberPacket>();
        SourceId = sourceId;
        SubscriberId = subscriberId;
        Flags = flags;
    }
}

/// <summary>
/// Packet carrying one command for one subscriber; the enum is marshalled at its underlying size.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct CommandPacket : IBinaryStructure
{
    private int _size;
    public readonly Guid SubscriberId;
    public readonly CommandType Command;

    public int Size
    {
        get
        {
            return _size;
        }
        set
        {
            _size = value;
        }
    }

    public CommandPacket(Guid subscriberId, CommandType command) : this()
    {
        Size = Marshal.SizeOf<CommandPacket>();
        SubscriberId = subscriberId;
        Command = command;
    }
}

/// <summary>
/// Smallest packet: size prefix followed by a single subscriber id.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct IdPacket : IBinaryStructure
{
    private int _size;
    public readonly Guid SubscriberId;

    public int Size
    {
        get
        {
            return _size;
        }
        set
        {
            _size = value;
        }
    }

    public IdPacket(Guid subscriberId) : this()
    {
        Size = Marshal.SizeOf<IdPacket>();
        SubscriberId = subscriberId;
    }
}

/// <summary>
/// Passes decoding-error notices on at most once per 20-second window, shared across all
/// subscribers, so a notice for one subscriber can suppress another's within the same window.
/// </summary>
internal sealed class ThrottledNotifier : INotifier
{
    /// <summary>
    /// 20000 ms; the check below passes the literal 20000.0, so both must be changed together.
    /// </summary>
    private const int NotifyIntervalMs = 20000;

    private readonly object _syncRoot = new object();

    /// <summary>
    /// Starts at zero, so whether the first call fires depends on how the interval check treats a
    /// tick count far from zero.
    /// </summary>
    private int _lastNotifyTick;

    public event Action<Guid> Notified;

    public void Notify(Guid subscriberId)
    {
        // Check and update of the tick happen under one lock so two threads cannot both pass the
        // interval test and both notify.
        lock (_syncRoot)
        {
            if (!FrameRateHelper.IsIntervalElapsed(_lastNotifyTick, 20000.0))
            {
                return;
            }
            // Environment.TickCount wraps about every 24.9 days and can be negative; the interval
            // check is what has to cope with that.
            _lastNotifyTick = Environment.TickCount;
        }
        // The handler is copied to a local and invoked outside the lock, so a slow subscriber
        // never holds up other callers and a concurrent unsubscribe cannot null it between the
        // check and the call.
        Action<Guid> notified = Notified;
        if (notified == null)
        {
            return;
        }
        notified(subscriberId);
    }
}

/// <summary>
/// Builds decoded-video distributors, registers each one's channel subscription with the DXVA
/// balancer, and removes that registration when the distributor is disposed.
/// </summary>
internal sealed class VideoDistributorFactory : IDisposable, IVideoDistributorFactory
{
    /// <summary>
    /// Closure state for a shared-memory distributor; its handlers keep the balancer and
    /// subscription alive as long as the distributor holds the event delegates.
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
            // Undoes the AddCpuSubscriber call; the removal must use the same ChannelSubscriber
            // instance that was added.
            DecodingSystem.RemoveCpuSubscriber(FrameProvider);
        }
    }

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
            // Undoes the AddGpuSubscriber call for the matching subscription.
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

    private readonly DistributorsCreator _sharedMemoryDistributorsCreator;

    private readonly VideoRenderParams _videoRenderParams;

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
    /// Only the shared-memory decoding system factory is released here; distributors already handed
    /// out are not disposed by this.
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
        Guid subscriberId = Guid.NewGuid();
        Gardalor.VideoRequiredTypes videoRequiredTypes = Gardalor.VideoRequiredTypes.SharedMemory;
        // The same subscriber id goes to the async distributor and to the wrapper, so decoding
        // settings and balancer registration refer to one subscriber.
        QuabeTec.DecodingServer.ClientSide.VideoProviding.DecodedVideoDistributor<IDecodedFrameResult> distributor = new QuabeTec.DecodingServer.ClientSide.VideoProviding.DecodedVideoDistributor<IDecodedFrameResult>(CreateAsyncDistributor(_sharedMemoryDistributorsCreator, rawFramesProvider, subscriberId, renderSize, requestStreamType, rotationMode, additionalDecodingInfo, videoRequiredTypes, scaleQuality), subscriberId);
        handlers.FrameProvider = CreateChannelSubscriber(rawFramesProvider.SourceId, renderSize, requestStreamType, distributor.SubscriberId);
        handlers.DecodingSystem = _decoderFactory.GetDxvaBalancer();
        // Registration happens before the Disposed handler is attached; if anything between here
        // and the handler line throws, the subscription stays registered.
        handlers.DecodingSystem.AddCpuSubscriber(handlers.FrameProvider);
        handlers.SubscriberId = distributor.SubscriberId;
        distributor.FrameDecodedWithError += handlers.OnFrameDecodedWithError;
        distributor.Disposed += handlers.OnDistributorFinished;
        return distributor;
    }

    public Gardalor.DecodingProviding.IDecodedVideoDistributor<IDisplayableFrame> CreateGpuVideoDistributor(Gardalor.RealTimeFrameProviding.IRawFramesProvider rawFramesProvider, Gardalor.Int32Size renderSize, Gardalor.StreamTypes requestStreamType, Gardalor.Config.RotationModes rotationMode, Gardalor.DecodingProviding.AdditionalDecodingInfo additionalDecodingInfo, Gardalor.IppScaleQuality scaleQuality)
    {
        SharedMemoryState state = new SharedMemoryState();
        state.Owner = this;
        QuabeTec.DecodingServer.ClientSide.VideoProviding.DecodedVideoDistributor<IDisplayableFrame> distributor;
        // GPU distributor creation and balancer registration are serialized; the shared-memory
        // path takes no lock.
        lock (_gpuLock)
        {
            GpuHandlers handlers = new GpuHandlers();
            handlers.SharedMemory = state;
            Guid subscriberId = Guid.NewGuid();
            Gardalor.VideoRequiredTypes videoRequiredTypes = Gardalor.VideoRequiredTypes.GpuVideoCard;
            distributor = new QuabeTec.DecodingServer.ClientSide.VideoProviding.DecodedVideoDistributor<IDisplayableFrame>(CreateAsyncDistributor(_distributorsCreator, rawFramesProvider, subscriberId, renderSize, requestStreamType, rotationMode, additionalDecodingInfo, videoRequiredTypes, scaleQuality), subscriberId);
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
        // Each call opens a new channel session on the balancer; the caller owns the returned
        // session.
        return _decoderFactory.GetDxvaBalancer().CreateChannel(channelId, isGpu);
    }

    private DecodedAsyncDistributor CreateAsyncDistributor(DistributorsCreator distributorsCreator, Gardalor.RealTimeFrameProviding.IRawFramesProvider rawFramesProvider, Guid subscriberId, Gardalor.Int32Size renderSize, Gardalor.StreamTypes requestStreamType, Gardalor.Config.RotationModes rotationMode, Gardalor.DecodingProviding.AdditionalDecodingInfo additionalDecodingInfo, Gardalor.VideoRequiredTypes videoRequiredTypes, Gardalor.IppScaleQuality scaleQuality)
    {
        IFrameSubscriber subscriberInfo = DecodingSubscriberFactory.GetDecodingSystemSubscriber(_videoRenderParams, subscriberId, renderSize, rotationMode, scaleQuality, videoRequiredTypes);
        subscriberInfo.DecodingSettings.AdditionalDecodingInfo = additionalDecodingInfo;
        // Only GPU video-card requests turn on video-card decoding; shared-memory requests keep
        // whatever the subscriber factory set.
        if (videoRequiredTypes == Gardalor.VideoRequiredTypes.GpuVideoCard)
        {
            subscriberInfo.DecodingSettings.IsUseVideoCardDecoding = true;
        }
        ChannelStreamTypes videoChannelStreamType = requestStreamType.ToVideoChannelStreamType();
        return distributorsCreator.CreateAsyncDistributor(rawFramesProvider, videoChannelStreamType, rotationMode, subscriberInfo);
    }

    private static ChannelSubscriber CreateChannelSubscriber(Guid sourceId, Gardalor.Int32Size renderSize, Gardalor.StreamTypes streamType, Guid subscriberId)
    {
        // Subscriptions are keyed by source, stream type and render size, so the same source at
        // two sizes makes two distinct keys.
        ChannelStreamKey channelKey = new ChannelStreamKey(sourceId, streamType);
        ChannelSizeKey channelSizeKey = new ChannelSizeKey(channelKey, renderSize);
        return new ChannelSubscriber(channelSizeKey, subscriberId);
    }
}
