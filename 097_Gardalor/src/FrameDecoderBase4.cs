/*
 * Decodes incoming raw frames once and hands the result to a set of subscribers, each with its own
 * decoding needs. GetFrameSource and GetFrameWriter create an output queue and a
 * DecodingSubscriber, then merge every subscriber's parameters into _globalSubscriberParams. A
 * subscriber is removed when its queue reports that the realtime subscriber is gone.
 * DecodeFrameAndDistribute runs each frame through PrepareFrameBeforeDecode, NeedSmallImage,
 * DecodeFrame and DistributeDecodedFrame, in that order. _fsiLocker guards the subscriber list,
 * and _activeSubscribersLocker guards the parameter sets, counters and shared buffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;
using Gardalor.IpDevices;
using Gardalor.DecodingSystem;

/// <summary>
/// Derived classes supply EnqueueFrame; the protected DecodeFrameAndDistribute and
/// ClearSubscribersAndBuffers are the members offered to them.
/// </summary>
public abstract class FrameDecoderBase4 : IDisposable, IFrameChannel
{
    #region Fields
    /// <summary>
    /// The subscriber list is read and written only under _fsiLocker, and SubscribeInternal keeps
    /// each ConsumerId unique within it.
    /// </summary>
    readonly List<DecodingSubscriber> _fullSubscriberIdInfoList = new List<DecodingSubscriber>();
    readonly object _fsiLocker = new object();
    /// <summary>
    /// Merged parameters of all current subscribers, rewritten on every subscribe and every
    /// removal.
    /// </summary>
    readonly DecodingParameters _globalSubscriberParams = new DecodingParameters();
    /// <summary>
    /// Snapshot used by the decoding path; it is refreshed from the global set mainly on non-P
    /// frames, so parameter changes usually take effect at a key frame.
    /// </summary>
    readonly DecodingParameters _localSubscriberParams = new DecodingParameters();
    readonly AdaptiveDecodingController _dp = new AdaptiveDecodingController();
    readonly object _activeSubscribersLocker = new object();
    readonly FramePool _decodedFrameProcessing = new FramePool();

    private IMcLogger _log;

    /// <summary>
    /// Mirrors the list count under _activeSubscribersLocker, so DecodeFrameAndDistribute can
    /// return early without taking the list lock.
    /// </summary>
    int _activeSubscribersCount;
    readonly ChannelStreamTypes _streamType;
    readonly IChannelsConfigReader _channelsConfigReader;

    /// <summary>
    /// The raw id of the last frame that converted; a P frame is converted only if its PrevFrameId
    /// equals this.
    /// </summary>
    FrameId _prevRawFrameId;
    /// <summary>
    /// Id of the last raw frame seen, which ShouldClearConstructor checks for sequence continuity.
    /// </summary>
    FrameId _prevFrameId;

    readonly DecoderCache _frameConstructorForUsingInDecode;

    /// <summary>
    /// Set under _fsiLocker but read and cleared under _activeSubscribersLocker; volatile makes the
    /// write visible across those two locks.
    /// </summary>
    volatile bool _flushOnNextDecode;

    /// <summary>
    /// One-shot bypass flags for the rate limiter; each is shared by all subscribers, not held per
    /// subscriber.
    /// </summary>
    bool _thresholdLimitEnabledAccurateFps;
    bool _smallImageForced;

    /// <summary>
    /// Shared decode buffers handed to primary and secondary stream frames, sized to
    /// MaxConcurrentUsedDecodedFrame + 1.
    /// </summary>
    DataBuffers<object> _streamDecodeBuffers;
    BytesBuffers _streamDecodeBgrBuffers;
    BytesBuffers _streamDecodeYCbCrBuffers;
    BytesBuffers _streamDecodeRawYCrCbBuffers;
    int _curBuffersCount;
    /// <summary>
    /// Stays false until the first key frame is prepared; while false, parameter merges copy global
    /// into local at once.
    /// </summary>
    bool _hasSmallSubscribers;
    #endregion

    public event StreamSubscriptionHandler DecodedFrameHandler;

    protected FrameDecoderBase4(ChannelStreamTypes streamType, INetworkDecodersFactory decodersFactory, IChannelsConfigReader channelsConfigReader)
    {
        if (decodersFactory == null)
            throw new ArgumentNullException("decodersFactory");
        if (channelsConfigReader == null)
            throw new ArgumentNullException("channelsConfigReader");
        _streamType = streamType;
        _channelsConfigReader = channelsConfigReader;

        _frameConstructorForUsingInDecode = new DecoderCache(decodersFactory);
    }

    protected IMcLogger Logger
    {
        get {
            // The logger is created on first use and then cached.
            return _log ?? (_log = ErrorLog.GetLogger("DecodingSystem"));
        }
    }

    public abstract void EnqueueFrame(FrameRef frame);

    public virtual void Dispose()
    {
        // Listeners are detached before the frame pool is disposed.
        DecodedFrameHandler = null;
        _decodedFrameProcessing.Dispose();
    }

    /// <summary>
    /// Counts subscribers, not queued frames, under the list lock.
    /// </summary>
    public int GetQueueLength()
    {
        lock (_fsiLocker)
            return _fullSubscriberIdInfoList.Count;
    }

    public AsyncFrameDistributor GetFrameSource(ConsumerRequest decodingParams)
    {
        // The as cast yields null if the created sequential queue is not an AsyncFrameDistributor.
        return SubscribeInternal(decodingParams, false) as AsyncFrameDistributor;
    }

    public DecodingSubscriberHandle GetFrameWriter(ConsumerRequest decodingParams)
    {
        return SubscribeInternal(decodingParams, true) as DecodingSubscriberHandle;
    }

    FrameOutputQueue SubscribeInternal(ConsumerRequest decodingParams, bool isConsumeAsTiledFramesBatch)
    {
        FrameOutputQueue result;

        lock (_fsiLocker)
        {
            // Raised so the next key frame releases all decoders and decoding restarts with the
            // new merged parameters.
            _flushOnNextDecode = true;
            var consumerId = decodingParams.ConsumerId;

            if (_fullSubscriberIdInfoList.FirstOrDefault(_fcn0 => _fcn0.Descriptor.ConsumerId == consumerId) != null)
                throw new ArgumentException("Dublicate decodingSystemConsumerParams.ConsumerId");

            // A frame writer gets a ParallelFrameQueue and a frame source a SequentialFrameQueue;
            // both are bounded by MaxConcurrentUsedDecodedFrame.
            var newResult = isConsumeAsTiledFramesBatch == false ? (FrameOutputQueue)new SequentialFrameQueue(decodingParams.Parameters.MaxConcurrentUsedDecodedFrame) : new ParallelFrameQueue(decodingParams.Parameters.MaxConcurrentUsedDecodedFrame);
            result = newResult;

            // The handler captures consumerId, removes that subscriber, and then reports the
            // stream type and id through DecodedFrameHandler.
            result.OnRealtimeSubscriberRemoved += () =>
            {
                RemoveFromSubscribersInfoList(consumerId);
                DecodedFrameHandler?.Invoke(_streamType, consumerId);
            };
            FixedFpsThrottle conroller = decodingParams.Parameters.UseAccurateDecodingFps ? (FixedFpsThrottle)new AccurateFpsThrottle(decodingParams.Parameters.DecodingFps) : new FixedFpsThrottle(decodingParams.Parameters.DecodingFps);
            DecodingSubscriber fsi = new DecodingSubscriber(decodingParams, (IDecodedFrameListener)result, conroller);
            _fullSubscriberIdInfoList.Add(fsi);

            // The merge runs after Add, so it includes the new subscriber; when it is the only
            // one, the merge also arms FirstFrameAfterFlushDecoder.
            UpdateSubscriberSummaryParamsAndBuffersCount(true);
            // The pool receives the whole list, not just the new subscriber.
            _decodedFrameProcessing.RegisterSubscriber(fsi, _fullSubscriberIdInfoList);
        }
        return result;
    }

    void RemoveFromSubscribersInfoList(Guid subcriberId)
    {
        lock (_fsiLocker)
        {
            var findedValue = _fullSubscriberIdInfoList.FirstOrDefault(_fcn0 => _fcn0.Descriptor.ConsumerId == subcriberId);
            if (findedValue == null)
                return;

            // The flush flag is raised only if a subscriber uses post-decoding sizes, because those
            // sizes are set on frames before decoding. The check runs before removal, so sizes on
            // the departing subscriber itself also raise it.
            if (_fullSubscriberIdInfoList.Any((subscriber) => subscriber.Descriptor.Parameters.PostDecodingParameters != null))
                _flushOnNextDecode = true;
            _fullSubscriberIdInfoList.Remove(findedValue);
            // Passing false means a removal never arms the first-frame-after-flush flag.
            UpdateSubscriberSummaryParamsAndBuffersCount(false);
        }
    }

    protected void DecodeFrameAndDistribute(FrameRef frameRef)
    {
        if (frameRef == null)
            throw new ArgumentNullException(nameof(frameRef));

        // With no subscribers the frame is dropped before any decoder state or _prevFrameId
        // changes.
        lock(_activeSubscribersLocker)
            if (_activeSubscribersCount < 1)
                return;

        // Must run first because NeedSmallImage, DecodeFrame and IsShouldDecode all read the local
        // parameters it refreshes.
        PrepareFrameBeforeDecode(frameRef);
        DecodedFrame decodedFrame = null;
        try
        {
            Dictionary<Guid, bool> needSmallDict;
            var needSmallImage = NeedSmallImage(frameRef, out needSmallDict);
            DecodedFrameStatus decodeStatus = DecodeFrame(frameRef, needSmallImage, out decodedFrame);
            // Only NotRequiredToDecode skips distribution; failure and timeout statuses still
            // reach subscribers, with decodedFrame possibly null.
            if (decodeStatus != DecodedFrameStatus.NotRequiredToDecode)
                DistributeDecodedFrame(decodeStatus, decodedFrame, needSmallDict);
        }
        finally
        {
            // The wrapper is disposed after distribution, even when decoding or distribution
            // throws.
            decodedFrame?.Dispose();
        }
    }

    protected void ClearSubscribersAndBuffers()
    {
        // The list is cleared under its own lock and the buffers under the other, and decoders are
        // disposed after both locks are released.
        lock (_fsiLocker)
            _fullSubscriberIdInfoList?.Clear();
        lock (_activeSubscribersLocker)
        {
            _streamDecodeBuffers?.ClearBuffers();
            _streamDecodeBgrBuffers?.ClearBuffers();
            _streamDecodeYCbCrBuffers?.ClearBuffers();
            _streamDecodeRawYCrCbBuffers?.ClearBuffers();
        }

        _frameConstructorForUsingInDecode.DisposeAllDecoders();
    }

    /// <summary>
    /// Example: with previous NumInSeq 41, current 42 and the same SeqId, it returns false; with
    /// current 43, the gap returns true. DisableReinitializeDecoder overrides both checks.
    /// </summary>
    bool ShouldClearConstructor(FrameId prevFrameId, FrameId currentFrameId, DecodingParameters curDecSystemParams)
    {
        if (curDecSystemParams.Parameters.DisableReinitializeDecoder)
            return false;

        if (prevFrameId.NumInSeq + 1 != currentFrameId.NumInSeq)
            return true;

        if (prevFrameId.SeqId != currentFrameId.SeqId)
            return true;

        return false;
    }

    void PrepareFrameBeforeDecode(FrameRef frameRef)
    {
        lock (_activeSubscribersLocker)
        {
            // Element 0 of FrameWithDepends decides whether this is a key frame and becomes
            // _prevFrameId.
            var rawFrame = frameRef.FrameWithDepends[0];
            var isPFrame = rawFrame.IsPFrame();
            if (isPFrame == false)
            {
                // The local snapshot is refreshed only on non-P frames, so a P frame keeps
                // decoding with the parameters of its key frame.
                _localSubscriberParams.UpdateValuesFrom(_globalSubscriberParams);
                if (_flushOnNextDecode || ShouldClearConstructor(_prevFrameId, rawFrame.Id, _localSubscriberParams))
                {
                    _flushOnNextDecode = false;
                    // Decoders are released either on request or when the sequence breaks, so
                    // decoding restarts at this key frame.
                    _frameConstructorForUsingInDecode.ReleaseAllDecoders();
                }
                // When partial decoding is disabled and no full image was asked for, non-MJPEG
                // video is still forced to a full image.
                if (_localSubscriberParams.Parameters.DisablePartlyDecodeForH264AndMpeg4 && (_localSubscriberParams.Parameters.VideoRequiredType & VideoRequiredTypes.NeedFullImage) != VideoRequiredTypes.NeedFullImage)
                {
                    if (rawFrame.IsVideoFrame() && rawFrame.IsMjpeg() == false)
                    {
                        _localSubscriberParams.Parameters.VideoRequiredType |= VideoRequiredTypes.NeedFullImage;
                    }
                }
                _dp.UpdateLimiter(_localSubscriberParams.Parameters.DecodingFps, _localSubscriberParams.Parameters.UseAccurateDecodingFps);
                // Marks that at least one key frame has refreshed the local parameters, which
                // changes how UpdateSubscriberSummaryParamsAndBuffersCount copies them.
                _hasSmallSubscribers = true;
            }

            var requiredType = _globalSubscriberParams.Parameters.VideoRequiredType;
            // If NeedOnlyImage is merged with other flags, it is stripped from the local set on
            // key frames; for example, NeedOnlyImage plus NeedFullImage leaves just NeedFullImage.
            if (isPFrame == false && requiredType.HasFlag(VideoRequiredTypes.NeedOnlyImage))
            {
                if (requiredType != VideoRequiredTypes.NeedOnlyImage)
                {
                    requiredType &= ~VideoRequiredTypes.NeedOnlyImage;
                    _localSubscriberParams.Parameters.VideoRequiredType &= ~VideoRequiredTypes.NeedOnlyImage;
                }
            }

            // Updated for every frame, P frames included, so continuity is measured frame to
            // frame.
            _prevFrameId = rawFrame.Id;
        }
    }

    protected void DistributeDecodedFrame(DecodedFrameStatus status, DecodedFrame decodedFrame, Dictionary<Guid, bool> needSmallDict)
    {
        DecodingSubscriber[] subscribersArray;
        // The list is copied under the lock, and each subscriber is checked again inside the loop,
        // so one removed meanwhile is skipped.
        lock(_fsiLocker)
            subscribersArray = _fullSubscriberIdInfoList.ToArray();

        try
        {
            foreach (var subscriber in subscribersArray)
            {
                lock (_fsiLocker)
                {
                    if (_fullSubscriberIdInfoList.Contains(subscriber) == false)
                        continue;
                    bool needSmall;
                    // A subscriber missing from the dictionary reads as false.
                    needSmallDict.TryGetValue(subscriber.Descriptor.ConsumerId, out needSmall);
                    if (IsNeedSendDecodedMessage(decodedFrame, subscriber, needSmall) == false)
                        continue;
                    // A non-null frame that the pool claims for this subscriber is not delivered
                    // here.
                    if (decodedFrame != null)
                        if (_decodedFrameProcessing.IsNeedProcessMessage(subscriber.Descriptor.ConsumerId))
                            continue;
                }
                // Called outside the list lock, so a callback does not run while the list lock is
                // held.
                subscriber.Source.OnDecodedFrame(status, decodedFrame);
            }
            RaiseDecodingPriorityChangedIfNeed();
        }
        catch (Exception ex)
        {
            // Any exception is logged and stops delivery to the remaining subscribers of this
            // frame.
            ErrorLog.LogException(ex, "figkgmglfgdl");
        }
    }

    void RaiseDecodingPriorityChangedIfNeed()
    {
        // The list lock is taken only when the pool has pending updates.
        if (_decodedFrameProcessing.PendingUpdatesCount == 0)
            return;
        lock (_fsiLocker)
            _decodedFrameProcessing.UpdateSubscribersCount(_fullSubscriberIdInfoList);
        _decodedFrameProcessing.TryUpdateFramesStatistic();
    }

    DecodedFrameStatus DecodeFrame(FrameRef frameRef, bool needSmallImage, out DecodedFrame decodedFrame)
    {
        decodedFrame = null;
        // The status becomes AttemptToDecodedTimeout on entering the try block and stays so if the
        // loop breaks before reaching the last frame.
        var result = DecodedFrameStatus.NotSuccessDecoded;

        try
        {
            result = DecodedFrameStatus.AttemptToDecodedTimeout;

            // needDecode and shouldConvert can differ: a frame may be converted only to keep the
            // decoder chain and _prevRawFrameId current, then returned as NotRequiredToDecode.
            var needDecode = IsShouldDecode(frameRef, out var shouldConvert);
            if (shouldConvert)
            {
                // Each frame in the chain must convert and decode in order; the first failure
                // breaks, and later frames are not attempted.
                for (var cntNeedDecode = 0; cntNeedDecode < frameRef.FrameWithDepends.Length; cntNeedDecode++)
                {
                    var rawFrame = frameRef.FrameWithDepends[cntNeedDecode];
                    var newFrame = ConvertRawFrameToFrame(rawFrame, frameRef.SrcId, _localSubscriberParams);
                    if (newFrame == null)
                    {
                        Logger.LogError($"ConvertRawFrameToFrame: SeqId={rawFrame.Id.SeqId}, " +
                            $"NumInSeq={rawFrame.Id.NumInSeq}, Time={rawFrame.TimeStamp:o}, SrcId={frameRef.SrcId}");
                        break;
                    }
                    if (needDecode)
                    {
                        try
                        {
                            // Full decoding is the default; Partly is chosen only when the
                            // required type is exactly NeedPartlyImage.
                            var toDecodeParts = QuabeTec.DecodingSystem.FrameDecodings.Full;

                            var soundFrame = newFrame as DecodedFrameBase;
                            bool isSoundFrame = soundFrame is RealTimeFrameBase;
                            bool checkSkip = false;
                            if (soundFrame != null)
                            {
                                soundFrame.SourceRequiredTypes = _localSubscriberParams.Parameters.VideoRequiredType;
                                if (soundFrame.SourceRequiredTypes == VideoRequiredTypes.NeedPartlyImage)
                                    toDecodeParts = QuabeTec.DecodingSystem.FrameDecodings.Partly;
                                // When no subscriber needs a small image, the partly flag is
                                // cleared for TryDecode, and checkSkip restores it afterwards.
                                if (needSmallImage == false)
                                {
                                    if ((soundFrame.SourceRequiredTypes & VideoRequiredTypes.NeedPartlyImage) == VideoRequiredTypes.NeedPartlyImage)
                                        checkSkip = true;
                                    soundFrame.SourceRequiredTypes &= ~VideoRequiredTypes.NeedPartlyImage;
                                }
                                // The scaled size from the post-decoding parameters is set on the
                                // frame before TryDecode.
                                var lpc = _localSubscriberParams.Parameters.PostDecodingParameters;
                                if (lpc != null)
                                    soundFrame.ColorMode = new FrameSize(
                                        lpc.ScaledWidth,
                                        lpc.ScaledHeight);
                            }

                            bool decodeStatus = newFrame.TryDecode(toDecodeParts);
                            if (checkSkip)
                                soundFrame.SourceRequiredTypes |= VideoRequiredTypes.NeedPartlyImage;
                            // For RealTimeFrameBase frames, the required types are reset to the
                            // full local value, which overrides the checkSkip restore.
                            if (isSoundFrame)
                                soundFrame.SourceRequiredTypes = _localSubscriberParams.Parameters.VideoRequiredType;
                            if (decodeStatus == false)
                            {
                                Logger.LogError($"newFrame.Decode: SeqId={rawFrame.Id.SeqId}, NumInSeq={rawFrame.Id.NumInSeq}, Time={rawFrame.TimeStamp:o}, SrcId={frameRef.SrcId}");
                                break;
                            }

                            // Only the last frame of the chain yields decodedFrame; earlier frames
                            // are decoded just to advance the decoder state.
                            if (cntNeedDecode == frameRef.FrameWithDepends.Length - 1)
                            {
                                result = DecodedFrameStatus.SuccessDecoded;
                                newFrame.AddConsumers(1);
                                if (soundFrame != null)
                                {
                                    var vrf = soundFrame.DecodedRequiredTypes;
                                    // The wrapper is chosen from what was actually decoded:
                                    // exactly NeedPartlyImage gives PartialDecodedFrame, exactly
                                    // NeedFullImage gives ConvertedDecodedFrame, and other
                                    // combinations give DefaultDecodedFrame.
                                    if (isSoundFrame && vrf.HasFlag(VideoRequiredTypes.NeedOnlyImage))
                                    {
                                        decodedFrame = new ExtendedDecodedFrame(soundFrame);
                                    }
                                    else if (vrf == VideoRequiredTypes.NeedPartlyImage)
                                        decodedFrame = new PartialDecodedFrame(soundFrame);
                                    else if (vrf == VideoRequiredTypes.NeedFullImage)
                                        decodedFrame = new ConvertedDecodedFrame(soundFrame);
                                    else
                                        decodedFrame = new DefaultDecodedFrame(soundFrame);
                                    if (decodedFrame is PooledDecodedFrame)
                                        _decodedFrameProcessing.StoreFrameIfNeeded(decodedFrame as PooledDecodedFrame);
                                }
                                else
                                {
                                    // Any other frame becomes a wrapper only if it is a
                                    // SoundFrame; otherwise the status is SuccessDecoded while
                                    // decodedFrame stays null.
                                    if (newFrame is SoundFrame soundFrameParams)
                                        decodedFrame = new SoundDecodedFrame(soundFrameParams);
                                }
                            }
                        }
                        finally
                        {
                            newFrame.DelConsumers(1);
                        }
                    }
                    else
                        newFrame.DelConsumers(1);
                }
            }
            // When decoding is not required, this takes priority over any status set during
            // conversion.
            if (needDecode == false)
            {
                result = DecodedFrameStatus.NotRequiredToDecode;
                return result;
            }
        }
        catch(Exception ex)
        {
            // Frame details are logged only when FrameWrapper exists; the status reached so far is
            // returned.
            if (frameRef.FrameWrapper != null)
                Logger.LogException(ex, $"Unknown error: SeqId={frameRef.FrameWrapper.Id.SeqId}, " +
                    $"NumInSeq={frameRef.FrameWrapper.Id.NumInSeq}, Time={frameRef.FrameWrapper.TimeStamp:o}, SrcId={frameRef.SrcId}");
            ErrorLog.LogException(ex, "fidkfdmgdllll");
            return result;
        }
        return result;
    }

    /// <returns>True - нужно декодировать пакет</returns>
    bool IsShouldDecode(FrameRef frame, out bool shouldConvert)
    {
        // Returns whether to decode and sets shouldConvert separately. Example: with DecodingFps
        // 30 and a non-H264 frame, both are true.
        var p = _localSubscriberParams;
        bool eachFrame = p.Parameters.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.JustDecodedIFrame ||
                         p.Parameters.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.JustIFrameIfMissingReference;
        // Runs for every frame before any branch, so the controller sees the whole stream.
        _dp.CheckChannelAnalyserParams(frame.FrameWrapper, p.Parameters.VideoRequiredFramesSkippingMode);
        // H264 with a skipping mode and exactly NeedPartlyImage is handled here: it is always
        // converted, and the controller decides interval decoding, with key frames flagged.
        if (frame.FrameWrapper.IsH264() && eachFrame && 
            p.Parameters.VideoRequiredType == VideoRequiredTypes.NeedPartlyImage)
        {
            if (p.Parameters.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.JustDecodedIFrame && 
                _dp.IsDecodingLimited)
            {
                // Under an active limit with JustDecodedIFrame, only key frames due by timestamp
                // are converted and decoded.
                shouldConvert = !frame.FrameWrapper.IsPFrame() &&
                                 _dp.ShouldDecodeAt(frame.FrameWrapper.TimeStamp);
                return shouldConvert;
            }

            shouldConvert = true;
            return _dp.ShouldDecodeAtInterval(frame.FrameWrapper.TimeStamp, 
                                        frame.FrameWrapper.IsPFrame() == false);
        }

        if (p.Parameters.DecodingFps >= 25)
        {
            shouldConvert = true;
            return true;
        }
        // When the fps limit applies only to MJPEG, every other format is decoded at full rate.
        if (p.Parameters.DecodingFpsLimitOnlyForMjpeg && frame.FrameWrapper.IsMjpeg() == false)
        {
            shouldConvert = true;
            return true;
        }
        if (p.Parameters.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.JustDecodedIFrame &&
            _dp.IsDecodingLimited)
        {
            if (frame.FrameWrapper.IsPFrame() == false && _dp.ShouldDecodeAt(frame.FrameWrapper.TimeStamp))
            {
                shouldConvert = true;
                return true;
            }
            shouldConvert = false;
            return false;
        }

        // Codecs with dependencies are always decoded so that their references stay valid; other
        // frames are sampled by timestamp.
        if(frame.FrameWrapper.IsVideoCodecWithDependencies()|| 
            _dp.ShouldDecodeAt(frame.FrameWrapper.TimeStamp))
        {
            shouldConvert = true;
            return true;
        }

        shouldConvert = false;
        return false;
    }

    DecodableFrame ConvertRawFrameToFrame(RawFrameWrapper rawFrame, Guid srcId, DecodingParameters localParameters)
    {
        var isPFrame = rawFrame.IsPFrame();
        // After a flush, P frames return null until the first key frame, which then clears the
        // flag in both parameter sets so a later refresh does not re-arm it.
        if (localParameters.FirstFrameAfterFlushDecoder)
        {
            if (isPFrame)
                return null;

            localParameters.FirstFrameAfterFlushDecoder = false;
            lock(_activeSubscribersLocker)
                _globalSubscriberParams.FirstFrameAfterFlushDecoder = false;
        }
        if (isPFrame)
        {
            // A P frame whose predecessor is unknown or differs from the last converted frame
            // returns null, and DecodeFrame then logs it and breaks.
            if (rawFrame.PrevFrameId == null || rawFrame.PrevFrameId.Value != _prevRawFrameId)
                return null;
        }
        var timeStamp = rawFrame.TimeStamp;
        var newFrame = DecoderCache.CompileFrame(rawFrame, srcId, timeStamp);

        if (newFrame == null)
        {
            ErrorLog.LogWarning("Кадр равен нулю.");
            return null;
        }

        var configReader = new IDecodingInfoProvider(_channelsConfigReader);
        var correctFilling = _frameConstructorForUsingInDecode.DecodeFrame(_streamType, newFrame, srcId, _localSubscriberParams.Parameters, configReader);
        // A null result from the cache returns null without a warning; only an explicit false is
        // logged.
        if (correctFilling != true)
        {
            if (correctFilling == false)
                ErrorLog.LogWarning("Не удалось корректно заполнить кадр.");
            return null;
        }

        // Only primary and secondary streams get the shared buffers.
        if (_streamType == ChannelStreamTypes.PrimaryStream || _streamType == ChannelStreamTypes.SecondaryStream)
        {
            newFrame.DecodedDataBuffers = _streamDecodeBuffers;
            newFrame.BuffBgr = _streamDecodeBgrBuffers;
            newFrame.BuffYCbCr = _streamDecodeYCbCrBuffers;
            newFrame.BuffRawYCbCr = _streamDecodeRawYCrCbBuffers;
        }
        // The frame starts with one consumer. DecodeFrame removes it after use, so only
        // the extra consumer added for the final frame keeps it alive after the loop.
        newFrame.ConsumerCount = 1;
        // This is updated only after a successful conversion, so a rejected frame leaves the
        // P-frame link unchanged.
        _prevRawFrameId = rawFrame.Id;

        return newFrame;
    }

    void UpdateSubscriberSummaryParamsAndBuffersCount(bool isNeedUpdateDecodingParams)
    {
        // Callers hold _fsiLocker; the merge reads the list before the parameter lock is taken.
        var mergedParams = _dp.MergeSubscriberParams(_fullSubscriberIdInfoList);
        lock (_activeSubscribersLocker)
        {
            _globalSubscriberParams.Parameters.FillValuesFrom(mergedParams.Parameters);
            // Going from zero to one subscriber on subscribe forces decoding to begin at a key
            // frame.
            if (isNeedUpdateDecodingParams && _fullSubscriberIdInfoList.Count == 1)
                _globalSubscriberParams.FirstFrameAfterFlushDecoder = true;

            _activeSubscribersCount = _fullSubscriberIdInfoList.Count;

            // Example: a MaxConcurrentUsedDecodedFrame of 3 gives 4 buffers in each of the four
            // sets; the sets are resized only when the count changes.
            var neededBuffersCount = _globalSubscriberParams.Parameters.MaxConcurrentUsedDecodedFrame + 1;
            if (_curBuffersCount != neededBuffersCount)
            {
                if (_streamDecodeBuffers == null)
                    _streamDecodeBuffers = new DataBuffers<object>(neededBuffersCount);
                _streamDecodeBuffers.ChangeBuffersCount(neededBuffersCount);

                if (_streamDecodeBgrBuffers == null)
                    _streamDecodeBgrBuffers = new BytesBuffers(neededBuffersCount);
                _streamDecodeBgrBuffers.ChangeBuffersCount(neededBuffersCount);

                if (_streamDecodeYCbCrBuffers == null)
                    _streamDecodeYCbCrBuffers = new BytesBuffers(neededBuffersCount);
                _streamDecodeYCbCrBuffers.ChangeBuffersCount(neededBuffersCount);

                if (_streamDecodeRawYCrCbBuffers == null)
                    _streamDecodeRawYCrCbBuffers = new BytesBuffers(neededBuffersCount);
                _streamDecodeRawYCrCbBuffers.ChangeBuffersCount(neededBuffersCount);

                _curBuffersCount = neededBuffersCount;
            }

            // Local parameters are copied at once when no key frame has been prepared yet, or when
            // both sets carry post-decoding parameters; otherwise they wait for the next key
            // frame.
            bool needSmallImageChanged = _globalSubscriberParams.Parameters.PostDecodingParameters != null && _localSubscriberParams.Parameters.PostDecodingParameters != null;
            if (_hasSmallSubscribers == false || needSmallImageChanged)
                _localSubscriberParams.UpdateValuesFrom(_globalSubscriberParams);

            // With no subscribers left, the next merge again copies parameters at once.
            if (_fullSubscriberIdInfoList.Count == 0)
                _hasSmallSubscribers = false;
        }
    }

    bool IsNeedSendDecodedMessage(DecodedFrame decodedFrame, DecodingSubscriber subscriber, bool needSmallImage)
    {
        lock (_activeSubscribersLocker)
        {
            var needDecodedFrameParams = subscriber.Descriptor.Parameters;
            bool eachFrame = needDecodedFrameParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.JustDecodedIFrame ||
                             needDecodedFrameParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.JustIFrameIfMissingReference;
            var frameBuffer = decodedFrame as IFrameBuffer;
            if (needDecodedFrameParams.PostDecodingParameters == null && frameBuffer != null &&
                frameBuffer.GetPixelFormat() == McPixelFormats.SoundOnly)
                return false;

            // Any subscriber that includes NeedPartlyImage is decided only by its entry from
            // NeedSmallImage.
            if (needDecodedFrameParams.VideoRequiredType.HasFlag(VideoRequiredTypes.NeedPartlyImage))
                return needSmallImage;

            if (frameBuffer != null && frameBuffer.GetVideoRequiredType().HasFlag(VideoRequiredTypes.NeedOnlyImage))
                return true;

            // The enum values are compared as numbers; a subscriber asking more than the local set
            // decoded is skipped, unless it accepts NeedOnlyImage.
            if (needDecodedFrameParams.VideoRequiredType.HasFlag(VideoRequiredTypes.NeedOnlyImage) == false &&
                needDecodedFrameParams.VideoRequiredType > _localSubscriberParams.Parameters.VideoRequiredType)
                return false;

            if (decodedFrame != null)
            {
                if (needDecodedFrameParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.JustDecodedIFrame &&
                    _dp.IsDecodingLimited && decodedFrame.IsPFrame())
                    return false;

                // For a throttled frame, the first one from a dependent codec in a skipping mode
                // is let through once and its time recorded; the flag resets when a frame passes
                // the limiter.
                if (needDecodedFrameParams.DecodingFps < 25 && subscriber.Limiter.IsFrequentEnough(decodedFrame.GetTimeStamp()) == false)
                {
                    if (eachFrame && EncodingFormatHelper.IsCodecWithDependencies(decodedFrame.GetEncodingFormat()) && _thresholdLimitEnabledAccurateFps == false)
                    {
                        _thresholdLimitEnabledAccurateFps = true;
                        subscriber.Limiter.SetLastFrameTime(decodedFrame.GetTimeStamp());
                        return true;
                    }
                    // A throttled frame is dropped unless the limit applies only to MJPEG and this
                    // frame is not MJPEG.
                    if ((needDecodedFrameParams.DecodingFpsLimitOnlyForMjpeg && EncodingFormatHelper.IsMjpeg(decodedFrame.GetEncodingFormat()) == false) == false)
                        return false;
                }
                else
                    _thresholdLimitEnabledAccurateFps = false;
            }
        }

        return true;
    }

    /// <summary>
    /// Определяет, нужно ли декодировать выходное изображение в малый формат (для случая тайлинга).
    /// </summary>
    /// <param name="frameRef">Кадр.</param>
    /// <param name="needSmallDict">Словарь потоков и значений необходимости изображения патерна поломаности).</param>
    /// <returns>true - Нужно раскодировать в малое изображение.</returns>
    bool NeedSmallImage(FrameRef frameRef, out Dictionary<Guid, bool> needSmallDict)
    {
        // Builds a per-consumer map that the later distribution reads, using the same
        // snapshot-and-recheck pattern as DistributeDecodedFrame.
        DecodingSubscriber[] subscribersArray;
        lock (_fsiLocker)
            subscribersArray = _fullSubscriberIdInfoList.ToArray();

        needSmallDict = new Dictionary<Guid, bool>(subscribersArray.Length);

        try
        {
            foreach (var subscriber in subscribersArray)
            {
                lock (_fsiLocker)
                {
                    if (_fullSubscriberIdInfoList.Contains(subscriber) == false)
                        continue; 

                    // Subscribers without NeedPartlyImage are recorded as false without consulting
                    // their limiter.
                    var needSmallImage = (subscriber.Descriptor.Parameters.VideoRequiredType & VideoRequiredTypes.NeedPartlyImage) == VideoRequiredTypes.NeedPartlyImage && NeedSmallImage(frameRef, subscriber);
                    needSmallDict[subscriber.Descriptor.ConsumerId] = needSmallImage;
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLog.LogException(ex, "figkgmglfgdl");
        }
        // The decoder is asked for a small image if any subscriber needs one; an exception leaves
        // the map partly filled.
        return needSmallDict.Any((pair) => pair.Value);
    }

    /// <summary>
    /// Mirrors the limiter logic of IsNeedSendDecodedMessage but uses the raw FrameWrapper, before
    /// decoding, and its own one-shot flag, _smallImageForced.
    /// </summary>
    bool NeedSmallImage(FrameRef frameRef, DecodingSubscriber decSubscriber)
    {
        lock (_activeSubscribersLocker)
        {
            var eachFrame =
                decSubscriber.Descriptor.Parameters.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.JustDecodedIFrame ||
                decSubscriber.Descriptor.Parameters.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.JustIFrameIfMissingReference;

            var p = decSubscriber.Descriptor.Parameters;
            if (frameRef == null)
                return false;
            var curFrame = frameRef.FrameWrapper;

            if (p.DecodingFps < 25 && decSubscriber.Limiter.IsFrequentEnough(curFrame.TimeStamp) == false)
            {
                if (eachFrame && EncodingFormatHelper.IsCodecWithDependencies(curFrame.EncodingFormat) && _smallImageForced == false)
                {
                    _smallImageForced = true;
                    decSubscriber.Limiter.SetLastFrameTime(curFrame.TimeStamp);
                    return true;
                }
                // A throttled frame still needs a small image only when the limit applies only to
                // MJPEG and the frame is not MJPEG.
                if ((p.DecodingFpsLimitOnlyForMjpeg && EncodingFormatHelper.IsMjpeg(curFrame.EncodingFormat) == false) == false)
                    return false;
            }
            else
                _smallImageForced = false;
        }
        return true;
    }
}
