/*
 * Coordinates decoding for one stream: it tracks subscribers, merges the parameters they request
 * and prepares each incoming frame group for decoding. RegisterConsumer and RemoveConsumer change
 * the consumers list and then call UpdateState, which merges parameters into
 * _newConsumersParameters and resizes the shared decode buffers. PrepareFrameBeforeDecode copies
 * those pending parameters into effectiveParams only at non-P frames, so settings switch on
 * key-frame boundaries. At those frames it also releases cached decoders when subscribers changed
 * or the frame sequence broke. ConvertRawFrameToFrame filters raw frames by the I-frame-only flag
 * and by P-frame continuity before compiling them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

class DecodingSystemsController
{
    private readonly ChannelStreamTypes _channelStreamType;
    /// <summary>
    /// Compared with each P-frame's PrevFrameId in ConvertRawFrameToFrame, and a mismatch drops the
    /// frame.
    /// </summary>
    private FrameId _prevRawFrameId;
    /// <summary>
    /// Set by register and remove and cleared at the next non-P frame in PrepareFrameBeforeDecode,
    /// where it forces all cached decoders to be released. It is volatile so that the write is seen
    /// by the frame-preparing path without a lock.
    /// </summary>
    private volatile bool _isSubscriberChanged;
    /// <summary>
    /// Buffer count last applied by UpdateState (merged max concurrent frames + 1). The buffers are
    /// resized only when a newly computed count differs from it.
    /// </summary>
    private int _maxBuffersCount;
    /// <summary>
    /// Becomes true once a non-P frame has applied parameters. While it is false, UpdateState
    /// copies pending parameters straight into effectiveParams. It is reset when the last consumer
    /// is removed.
    /// </summary>
    private bool _isStreamParamsFilled;
    /// <summary>
    /// The four shared decode buffer sets are created and resized together in UpdateState, attached
    /// to compiled frames of SD and SH streams, and cleared by ResetBuffers.
    /// </summary>
    private DataBuffers<object> _streamDecodeBuffers;
    private BytesBuffers _streamDecodeBgrBuffers;
    private BytesBuffers _streamDecodeYCbCrBuffers;
    private BytesBuffers _streamDecodeRawYCrCbBuffers;
    /// <summary>
    /// First frame id of the previous frame group, set on every PrepareFrameBeforeDecode call and
    /// compared by ShouldClearConstructor.
    /// </summary>
    private FrameId _prevFrameId;
    
    public event StreamSubscriptionHandler FrameBufferReleased;

    /// <summary>
    /// Parameters decoding actually runs with. They are refreshed from _newConsumersParameters at
    /// non-P frames and, in UpdateState, before the first key frame or when both sets carry
    /// post-decoding parameters.
    /// </summary>
    public readonly DecodingParameters effectiveParams = new DecodingParameters();
    public readonly List<DecodingSubscriber> consumers = new List<DecodingSubscriber>();

    /// <summary>
    /// Pending parameters merged from all consumers by UpdateState, held here until they are copied
    /// into effectiveParams.
    /// </summary>
    private readonly DecodingParameters _newConsumersParameters = new DecodingParameters();
    private readonly DecoderCache _poolOfConstructors = new DecoderCache(null);
    private readonly AdaptiveDecodingController _decoderFrameRateControl = new AdaptiveDecodingController();

    public DecodingSystemsController(ChannelStreamTypes streamType)
    {
        _channelStreamType = streamType;
    }

    /// <summary>
    /// Rejects a ConsumerId that is already registered with ArgumentException. Otherwise it builds
    /// the consumer's output queue and fps throttle, adds the consumer, re-merges parameters and
    /// returns the queue created for it.
    /// </summary>
    public FrameOutputQueue RegisterConsumer(ConsumerRequest decSystemSubscriberParams, bool useReusableFrame)
    {
        // Marks the subscriber set as changed so decoders are released at the next non-P frame.
        _isSubscriberChanged = true;

        var consumerId = decSystemSubscriberParams.ConsumerId;
        if (consumers.FirstOrDefault((subscriber) => subscriber.Descriptor.ConsumerId == consumerId) != null)
        {
            throw new ArgumentException("Dublicate decodingSystemConsumerParams.ConsumerId");
        }

        FrameOutputQueue takeStrategy;
        // Reusable frames get a ParallelFrameQueue, otherwise a SequentialFrameQueue. Both take
        // the consumer's MaxConcurrentUsedDecodedFrame.
        if (!useReusableFrame)
        {
            takeStrategy = new SequentialFrameQueue(decSystemSubscriberParams.DecodingSystemSubscriberParameters.MaxConcurrentUsedDecodedFrame);
        }
        else
        {
            takeStrategy = new ParallelFrameQueue(decSystemSubscriberParams.DecodingSystemSubscriberParameters.MaxConcurrentUsedDecodedFrame);
        }

        // When the queue reports zero, FrameBufferReleased is raised with this controller's stream
        // type and the consumer's id.
        takeStrategy.OnZero += () => FrameBufferReleased?.Invoke(_channelStreamType, consumerId);

        // UseAccurateDecodingFps selects AccurateFrameRateControl over the plain FixedFpsThrottle.
        // Both are built from the consumer's DecodingFps.
        FixedFpsThrottle decoderFrameRateControl = decSystemSubscriberParams.DecodingSystemSubscriberParameters.UseAccurateDecodingFps ? 
                                                   new AccurateFrameRateControl(decSystemSubscriberParams.DecodingSystemSubscriberParameters.DecodingFps) :
                                                   new FixedFpsThrottle(decSystemSubscriberParams.DecodingSystemSubscriberParameters.DecodingFps);

        var decodingSystemConsumerParams = new DecodingSubscriber(decSystemSubscriberParams, (IDecodedFrameListener)takeStrategy, decoderFrameRateControl);

        consumers.Add(decodingSystemConsumerParams);

        // Passing true lets UpdateState turn on I-frame-only sending when this is the only
        // consumer.
        UpdateState(isNeedDetectVideoRequiredTypeChanging: true);

        return takeStrategy;
    }

    /// <summary>
    /// Ids that are not registered are ignored.
    /// </summary>
    public void RemoveConsumer(Guid consumerId)
    {
        var removingSystemConsumer = consumerId;
        var subscriberSystem = consumers.FirstOrDefault((subscriber) => subscriber.Descriptor.ConsumerId == removingSystemConsumer);
        if (subscriberSystem == null)
        {
            return;
        }

        // The check runs before Remove, so the change flag is raised if any consumer, including
        // the one being removed, has post-decoding parameters.
        if (consumers.Any((subscriber) => subscriber.Descriptor.DecodingSystemSubscriberParameters.PostDecodingParameters != null))
        {
            _isSubscriberChanged = true;
        }

        consumers.Remove(subscriberSystem);
        
        // Passing false means a removal never turns on I-frame-only sending.
        UpdateState(isNeedDetectVideoRequiredTypeChanging: false);
    }

    /// <summary>
    /// Called for each frame group before decoding. Parameter switching, decoder release and fps
    /// updates happen only when the group starts with a non-P frame.
    /// </summary>
    public void PrepareFrameBeforeDecode(FrameRef frameRef)
    {
        // The first frame of the group decides whether it starts a new decodable run.
        var firstFrame = frameRef.FrameWithDepends[0];
        if (! firstFrame.IsPFrame())
        {
            effectiveParams.FillValuesFrom(_newConsumersParameters);
            
            // Decoders are released when subscribers changed or the frame ids do not continue the
            // previous sequence. For example, a previous NumInSeq of 10 and a current one of 11 in
            // the same SeqId keeps them.
            if (_isSubscriberChanged || ShouldClearConstructor(_prevFrameId, firstFrame.Id, effectiveParams))
            {
                _isSubscriberChanged = false;

                _poolOfConstructors.ReleaseAllDecoders();
            }

            // When partial decoding is disabled and RGB was not requested, RGB output is added for
            // every video frame except MJPEG.
            if (effectiveParams.DecodingSystemSubscriberParameters.DisablePartlyDecodeForH264AndMpeg4 &&
                !effectiveParams.DecodingSystemSubscriberParameters.VideoRequiredType.HasFlag(VideoRequiredTypes.DecodedRGB))
            {
                if (firstFrame.IsVideoFrame() && !firstFrame.IsMjpeg())
                {
                    effectiveParams.DecodingSystemSubscriberParameters.VideoRequiredType |= VideoRequiredTypes.DecodedRGB;
                }
            }

            // Keeps the adaptive controller's limit in step with the merged fps settings.
            _decoderFrameRateControl.UpdateLimiter(effectiveParams.DecodingSystemSubscriberParameters.DecodingFps, effectiveParams.DecodingSystemSubscriberParameters.UseAccurateDecodingFps);

            _isStreamParamsFilled = true;
        }

        var usingDecodingMode = _newConsumersParameters.DecodingSystemSubscriberParameters.VideoRequiredType;
        if (usingDecodingMode.HasFlag(VideoRequiredTypes.None) && usingDecodingMode != VideoRequiredTypes.None)
        {
            usingDecodingMode &= ~VideoRequiredTypes.None;
            effectiveParams.DecodingSystemSubscriberParameters.VideoRequiredType = usingDecodingMode;
        }

        // Recorded for P-frames too, so the continuity check at the next non-P frame compares
        // against the latest group.
        _prevFrameId = firstFrame.Id;
    }

    /// <summary>
    /// Returns null for frames that cannot be used: P-frames while only I-frames are wanted,
    /// P-frames that do not follow _prevRawFrameId, and frames that CompileFrame cannot build.
    /// </summary>
    public DecodableFrame ConvertRawFrameToFrame(RawFrameWrapper rawFrame, Guid srcId, DecodingParameters localParameters)
    {
        var isPFrame = rawFrame.IsPFrame();
        if (localParameters.ShouldSendOnlyIFrame)
        {
            if (isPFrame)
            {
                return null;
            }

            // The first non-P frame ends I-frame-only mode in both the caller's parameters and the
            // pending ones, so later copies from the pending set do not turn it back on.
            localParameters.ShouldSendOnlyIFrame = false;
            _newConsumersParameters.ShouldSendOnlyIFrame = false;
        }

        // A P-frame depends on its predecessor, so a P-frame with no PrevFrameId, or one that does
        // not match _prevRawFrameId, is dropped.
        if (isPFrame && (rawFrame.PrevFrameId == null || rawFrame.PrevFrameId != _prevRawFrameId))
        {
            return null;
        }

        var frameTimeStamp = rawFrame.TimeStamp;
        var handledFrame = DecoderCache.CompileFrame(rawFrame, srcId, frameTimeStamp);
        // A null compile result is logged as a warning and the frame is dropped.
        if (handledFrame == null)
        {
            ErrorLog.LogWarning("Кадр равен нулю.");
            return null;
        }

        bool? isFrameFilled = null;
        if (isFrameFilled != true)
        {
            if (isFrameFilled == false)
            {
                ErrorLog.LogWarning("Не удалось корректно заполнить кадр.");
            }
            return null;
        }

        if (_channelStreamType == ChannelStreamTypes.SDStream ||
            _channelStreamType == ChannelStreamTypes.SHStream)
        {
            handledFrame.DecodedDataBuffers = _streamDecodeBuffers;
            handledFrame.BuffBgr = _streamDecodeBgrBuffers;
            handledFrame.BuffYCbCr = _streamDecodeYCbCrBuffers;
            handledFrame.BuffRawYCbCr = _streamDecodeRawYCrCbBuffers;
        }

        handledFrame.ConsumerCount = 1;
        _prevRawFrameId = rawFrame.Id;

        return handledFrame;
    }

    /// <summary>
    /// Drops every consumer, clears the four shared buffer sets and disposes all cached decoders.
    /// The null-conditional calls cover buffer sets that UpdateState never created.
    /// </summary>
    public void ResetBuffers()
    {
        consumers?.Clear();
        _streamDecodeBuffers?.ClearBuffers();
        _streamDecodeBgrBuffers?.ClearBuffers();
        _streamDecodeYCbCrBuffers?.ClearBuffers();
        _streamDecodeRawYCrCbBuffers?.ClearBuffers();
        _poolOfConstructors.DisposeAllDecoders();
    }

    /// <summary>
    /// Обновляет состояние системы декодирования
    /// </summary>
    private void UpdateState(bool isNeedDetectVideoRequiredTypeChanging)
    {
        // Merging goes through the adaptive controller, and only the subscriber part of the result
        // is copied into the pending parameters.
        var common = _decoderFrameRateControl.MergeSubscriberParams(consumers);

        _newConsumersParameters.DecodingSystemSubscriberParameters.FillValuesFrom(common.DecodingSystemSubscriberParameters);

        // Only a registration that leaves exactly one consumer asks for I-frame-only sending, so
        // the stream's first delivered frame is a non-P frame.
        if (isNeedDetectVideoRequiredTypeChanging && consumers.Count == 1)
        {
            _newConsumersParameters.ShouldSendOnlyIFrame = true;
        }

        // One buffer more than the merged concurrency limit. For example, a
        // MaxConcurrentUsedDecodedFrame of 3 gives 4 buffers in each set.
        var maxConcurrentUsedDecodedFramesBuffersCount = _newConsumersParameters.DecodingSystemSubscriberParameters.MaxConcurrentUsedDecodedFrame + 1;
        if (_maxBuffersCount != maxConcurrentUsedDecodedFramesBuffersCount)
        {
            // Each set is created when first needed and then resized to the same count.
            if (_streamDecodeBuffers == null)
            {
                _streamDecodeBuffers = new DataBuffers<object>(maxConcurrentUsedDecodedFramesBuffersCount);
            }

            _streamDecodeBuffers.ChangeBuffersCount(maxConcurrentUsedDecodedFramesBuffersCount);

            if (_streamDecodeBgrBuffers == null)
            {
                _streamDecodeBgrBuffers = new BytesBuffers(maxConcurrentUsedDecodedFramesBuffersCount);
            }

            _streamDecodeBgrBuffers.ChangeBuffersCount(maxConcurrentUsedDecodedFramesBuffersCount);

            if (_streamDecodeYCbCrBuffers == null)
            {
                _streamDecodeYCbCrBuffers = new BytesBuffers(maxConcurrentUsedDecodedFramesBuffersCount);
            }

            _streamDecodeYCbCrBuffers.ChangeBuffersCount(maxConcurrentUsedDecodedFramesBuffersCount);

            if (_streamDecodeRawYCrCbBuffers == null)
            {
                _streamDecodeRawYCrCbBuffers = new BytesBuffers(maxConcurrentUsedDecodedFramesBuffersCount);
            }

            _streamDecodeRawYCrCbBuffers.ChangeBuffersCount(maxConcurrentUsedDecodedFramesBuffersCount);
            _maxBuffersCount = maxConcurrentUsedDecodedFramesBuffersCount;
        }

        // True whenever both the pending and the effective parameters carry post-decoding
        // settings. In that case the pending set is applied immediately instead of waiting for a
        // key frame.
        var onPostDecodeParamChanged = 
            _newConsumersParameters.DecodingSystemSubscriberParameters.PostDecodingParameters != null &&
            effectiveParams.DecodingSystemSubscriberParameters.PostDecodingParameters != null;

        if (! _isStreamParamsFilled || onPostDecodeParamChanged)
        {
            effectiveParams.FillValuesFrom(_newConsumersParameters);
        }

        // With no consumers left, the next registration copies its parameters into effectiveParams
        // at once.
        if (consumers.Count == 0)
        {
            _isStreamParamsFilled = false;
        }
    }

    /// <summary>
    /// Never asks for a release when DisableReinitializeDecoder is set. Otherwise it returns true
    /// when NumInSeq does not advance by exactly one or SeqId changes. For example, a previous (seq
    /// A, 7) and a current (seq A, 9) gives true, (seq A, 8) gives false and (seq B, 8) gives true.
    /// </summary>
    private bool ShouldClearConstructor(FrameId prevFrameId, FrameId currentFrameId, DecodingParameters curDecSystemParams)
    {
        if (curDecSystemParams.DecodingSystemSubscriberParameters.DisableReinitializeDecoder)
        {
            return false;
        }

        if ((prevFrameId.NumInSeq + 1) != currentFrameId.NumInSeq)
        {
            return true;
        }

        if (prevFrameId.SeqId != currentFrameId.SeqId)
        {
            return true;
        }

        return false;
    }
}
