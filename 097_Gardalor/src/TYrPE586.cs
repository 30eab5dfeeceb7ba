/*
 * Keeps one primary and one alternate decode context per channel stream type, attaches them to
 * incoming frames, and frees them off the calling thread. EnsureDecoderForFrame looks up or builds
 * decoders for a frame while holding a lock on the primary map. It replaces cached decoders when
 * the frame's codec no longer matches. Replaced or released contexts are taken out of both maps
 * and handed to a thread-pool worker. That worker waits for each busy synchronized context before
 * freeing or disposing it. A small factory builds decoding subscribers from render settings, and a
 * frame provider factory ties a frame resource's lifetime to the provider's Completed event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingProviding;
using QuabeTec.DecodingSystem;
using QuabeTec.PlatformInvoke;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.Sound;

/// <summary>
/// Owns the two per-stream-type decoder maps. Every read or write of either map happens inside lock
/// (_decoders), so that one lock guards both.
/// </summary>
internal class FrameDecoderManager
{
    private static readonly IFrameDecodingService _frameDecodingService =
        ServiceLocator.GetInstance()
            .GetService<IFrameDecodingService>();

    /// <summary>
    /// Resolved per instance at construction; every decoder this class creates comes from this
    /// service.
    /// </summary>
    private readonly IDecoderService _decoderService;

    public FrameDecoderManager()
    {
        _decoderService = ServiceLocator.GetInstance()
            .GetService<IDecoderService>();
    }

    /// <summary>
    /// Primary decoder per stream type. Sound, MJPEG and other video decoders share this map, so
    /// one stream type holds only one primary at a time.
    /// </summary>
    private readonly Dictionary<ChannelStreamTypes, DecodeContext> _decoders =
        new Dictionary<ChannelStreamTypes, DecodeContext>();

    /// <summary>
    /// Alternate decoder paired with the primary for the same stream type. It is filled only on the
    /// non-MJPEG video path and is removed together with the primary whenever that stream type is
    /// released.
    /// </summary>
    private readonly Dictionary<ChannelStreamTypes, DecodeContext> _altDecoders =
        new Dictionary<ChannelStreamTypes, DecodeContext>();

    /// <summary>
    /// Frees every decoder without blocking the caller. The maps are emptied synchronously, so a
    /// following EnsureDecoderForFrame builds fresh decoders, while the Free calls run later on a
    /// thread-pool thread.
    /// </summary>
    public void ReleaseDecoders()
    {
        try
        {
            List<DecodeContext> subscribers = TakeAllDecoders();
            if (subscribers.Count > 0)
            {
                // Queued only when something was taken, so an empty manager schedules no work.
                System.Threading.ThreadPool.QueueUserWorkItem(ReleaseDecodersWorker, subscribers);
            }
        }
        catch (Exception ew)
        {
            AppLogger.LogError(ew, "dxmlf,2222lsdflklsdfolsdfksdfkosdfklsdfkdfsldfs");
        }
    }

    /// <summary>
    /// Same flow as ReleaseDecoders, except the worker calls Dispose instead of Free on contexts
    /// that implement IDisposable.
    /// </summary>
    public void DisposeAllDecoders()
    {
        try
        {
            List<DecodeContext> subscribers = TakeAllDecoders();
            if (subscribers.Count > 0)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(DisposeDecodersWorker, subscribers);
            }
        }
        catch (Exception ew)
        {
            AppLogger.LogError(ew, "fkfdldfg;lgfd;;dfg;gfd;;.dgf.;dgf;dfg");
        }
    }

    /// <summary>
    /// Snapshots and clears both maps in one locked step; primaries come first in the returned
    /// list, then alternates. After the lock is left, no caller can reach these contexts through
    /// this manager.
    /// </summary>
    private List<DecodeContext> TakeAllDecoders()
    {
        List<DecodeContext> subscribers;
        lock (_decoders)
        {
            subscribers = new List<DecodeContext>(_decoders.Values);
            _decoders.Clear();

            subscribers.AddRange(_altDecoders.Values);
            _altDecoders.Clear();
        }

        return subscribers;
    }

    /// <summary>
    /// Thread-pool callback; its state is the list built by TakeAllDecoders or
    /// ReleaseDecoders(streamType). Errors are logged here because an exception escaping a pool
    /// callback would end the process.
    /// </summary>
    private void ReleaseDecodersWorker(object subscribers)
    {
        try
        {
            FreeDecoders((List<DecodeContext>) subscribers);
        }
        catch (Exception ew)
        {
            AppLogger.LogError(ew, "dxtghjgmlf,lsdflklsdfolsdfksdfkosdfklsdfkdfsldfs");
        }
    }

    private void DisposeDecodersWorker(object subscribers)
    {
        try
        {
            FreeDecoders((List<DecodeContext>) subscribers, true);
        }
        catch (Exception ew)
        {
            AppLogger.LogError(ew, "dxtghjgmlf,lsdflklsdfolsdfksdfkosdfklsdfkdfsldfs");
        }
    }

    /// <summary>
    /// Frees each context in turn, and a failure on one is logged before the loop moves on. For
    /// synchronized contexts it first claims IsBusy under the context's own monitor, waiting on
    /// FreeEvent while another holder has the flag. In the finally block it clears IsBusy and
    /// signals FreeEvent so other threads waiting on the same context can proceed.
    /// </summary>
    private static void FreeDecoders(IEnumerable<DecodeContext> subscribers,
        bool isUseDispose = false)
    {
        foreach (DecodeContext subscriber in subscribers)
        {
            // Starts true so non-synchronized contexts go straight to the free step.
            bool isEventSet = true;
            try
            {
                if (subscriber.IsSynchronized)
                {
                    bool isSpinWait = false;
                    // Loops until this thread is the one that switched IsBusy from false to true.
                    // Example: the context is busy, so FreeEvent is created and the thread waits
                    // up to 30 s. It then re-checks under the monitor and leaves the loop only
                    // after taking the flag, not on a timeout.
                    while (!isSpinWait)
                    {
                        var syncObj = subscriber;
                        bool lockTaken = false;
                        try
                        {
                            System.Threading.Monitor.Enter(syncObj, ref lockTaken);
                            // Taking the flag and resetting FreeEvent happen under the same
                            // monitor that the finally block below uses for Set. This keeps the
                            // reset from interleaving with another thread's release.
                            if (!subscriber.IsBusy)
                            {
                                subscriber.IsBusy = true;
                                isSpinWait = true;
                                isEventSet = true;
                                if (subscriber.FreeEvent != null)
                                    subscriber.FreeEvent.Reset();
                            }
                            else if (subscriber.FreeEvent == null)
                                subscriber.FreeEvent = new ManualResetEvent(false);
                        }
                        finally
                        {
                            if (lockTaken)
                                System.Threading.Monitor.Exit(syncObj);
                        }

                        // WaitOne returns false after 30 seconds without a signal. That result
                        // stays in isEventSet until this thread takes the context, which sets it
                        // back to true.
                        if (!isSpinWait) isEventSet = subscriber.FreeEvent.WaitOne(TimeSpan.FromMilliseconds(30000));
                    }
                }

                // IsFreed turns a second pass over an already freed context into a no-op.
                if (isEventSet && !subscriber.IsFreed)
                {
                    subscriber.IsFreed = true;
                    IDisposable disposable = subscriber as IDisposable;
                    // Dispose is used only when the caller asked for it and the context implements
                    // IDisposable. Otherwise Free is called, even on the dispose path.
                    if (isUseDispose && disposable != null)
                        disposable.Dispose();
                    else
                        subscriber.Free();
                }
            }
            catch (Exception ew)
            {
                AppLogger.LogError(ew, "dxfdkgfdmdmfkdfdgddg");
            }
            finally
            {
                // Runs even when freeing threw, so a synchronized context's IsBusy is cleared and
                // its waiters are woken in that case too.
                if (subscriber.IsSynchronized)
                {
                    var syncObj = subscriber;
                    bool lockTaken = false;
                    try
                    {
                        System.Threading.Monitor.Enter(syncObj, ref lockTaken);
                        subscriber.IsBusy = false;
                        if (subscriber.FreeEvent != null)
                            subscriber.FreeEvent.Set();
                    }
                    finally
                    {
                        if (lockTaken)
                            System.Threading.Monitor.Exit(syncObj);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes the primary and alternate for one stream type and frees them on the thread pool.
    /// EnsureDecoderForFrame calls this while already holding lock (_decoders); C# monitors are
    /// reentrant, so the nested lock does not block, and the slot is empty before the new decoder
    /// is added.
    /// </summary>
    public void ReleaseDecoders(ChannelStreamTypes streamType)
    {
        try
        {
            List<DecodeContext> toFree = new List<DecodeContext>();
            lock (_decoders)
            {
                if (_decoders.ContainsKey(streamType))
                {
                    toFree.Add(_decoders[streamType]);
                    _decoders.Remove(streamType);
                }

                if (_altDecoders.ContainsKey(streamType))
                {
                    toFree.Add(_altDecoders[streamType]);
                    _altDecoders.Remove(streamType);
                }
            }

            if (toFree.Count > 0)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(ReleaseDecodersWorker, toFree);
            }
        }
        catch (Exception ew)
        {
            AppLogger.LogError(ew,
                "dfdfdxmlf,2222lsdflklsdfolsdfksdfkosdfklsdfkdfsldfs");
        }
    }

    /// <summary>
    /// Pass-through to FrameCompiler; it touches none of the manager's maps.
    /// </summary>
    public static FrameData CompileFrame(
        Gardalor.RealTimeFrameProviding.RawFrameWrapper rawFrame,
        Guid srcId,
        DateTime receivedTime)
    {
        return FrameCompiler.CompileFrame(rawFrame, srcId, receivedTime);
    }

    /// <summary>
    /// Returns false for a null frame. Returns null when the codec variant is marked unsupported
    /// or unknown, and no decoder is created then. Returns true in every other case, including
    /// frames that are neither sound nor video.
    /// </summary>
    public bool? EnsureDecoderForFrame(
        ChannelStreamTypes streamType,
        FrameData frame,
        Guid decoderId,
        DecodingSubscriberParams subscriberParams)
    {
        VideoRequiredTypes videoRequiredType = subscriberParams.VideoRequiredType;
        if (frame == null)
            return false;

        // Held for the whole lookup, create and replace sequence, so two frames for the same
        // stream type cannot both create and add a decoder.
        lock (_decoders)
        {
            if (frame.FrameType == FrameTypes.Sound)
            {
                SoundFrame soundFrame = (SoundFrame) frame;
                DecodeContext decoder;

                // First sound frame for this stream type: the decoder is built from the frame
                // itself and attached.
                if (!_decoders.TryGetValue(streamType, out decoder))
                {
                    SoundDecoder soundDecoder = _decoderService.CreateSoundDecoderFromFrame(soundFrame);
                    _decoders.Add(streamType, soundDecoder);
                    soundFrame.AddDecoding(soundDecoder);
                }
                else
                {
                    SoundDecoder soundDecoder = (SoundDecoder) decoder;
                    // A format change replaces the decoder. The new one is created before the old
                    // one is released, and ReleaseDecoders also drops any alternate stored for
                    // this stream type.
                    if (soundDecoder.EncodingFormat != soundFrame.EncodingFormat)
                    {
                        soundDecoder = _decoderService.CreateSoundDecoderFromFrame(soundFrame);
                        ReleaseDecoders(streamType);
                        _decoders.Add(streamType, soundDecoder);
                    }
                    else
                    {
                        // Same format: only a non-null result that is a different instance
                        // replaces the cached decoder; otherwise the cached one stays and is
                        // attached.
                        SoundDecoder newSoundDecoder =
                            _decoderService.CreateSoundDecoderFromFrameEx(soundDecoder, soundFrame);
                        if (newSoundDecoder != null && soundDecoder != newSoundDecoder)
                        {
                            soundDecoder = newSoundDecoder;
                            ReleaseDecoders(streamType);
                            _decoders.Add(streamType, soundDecoder);
                        }
                    }

                    soundFrame.AddDecoding(soundDecoder);
                }

                return true;
            }

            if (frame.FrameType == FrameTypes.Video)
            {
                if (frame is MjpegFrame)
                {
                    // A frame with CanDecode false gets no decoding attached but still counts as
                    // handled.
                    if (!((MjpegFrame) frame).CanDecode)
                        return true;

                    DecodeContext mjpegDecoder;
                    // This path reuses whatever primary is cached for the stream type without
                    // checking its kind, and it stores no alternate.
                    if (!_decoders.TryGetValue(streamType, out mjpegDecoder))
                    {
                        mjpegDecoder = _decoderService.CreateDecoder(FrameDecoderTypes.NMjpegDecoder,
                            subscriberParams, IppDeinterlacingMethod.WeaveSrcTopFirstLinearInterpolateBobSrcTopFirst);
                        _decoders.Add(streamType, mjpegDecoder);
                    }

                    // The single MJPEG decoder is registered under both decoding keys, so both
                    // stages share one context.
                    frame.AddDecoding(DecodingPresets.MjpegDecoding, mjpegDecoder);
                    frame.AddDecoding(DecodingStageKeysAlt.MjpegAltDecoding, mjpegDecoder);
                    return true;
                }
                else
                {
                    DecodeContext decoder = null, altDecoder = null;
                    // A new pair is built when the stream type has no primary or the cached
                    // primary's kind does not match the frame's codec. Example: a cached
                    // HevcDecoder and an incoming H264Frame meet the last clause, so the pair is
                    // rebuilt.
                    if (!_decoders.TryGetValue(streamType, out decoder) ||
                        (decoder is DecodeContext2 && !(frame is AbstractFrameDecoder)) ||
                        (decoder is DecoderBase && !(frame is H264Frame)) ||
                        (decoder is HevcDecoder && !(frame is HevcFrame)))
                    {
                        AdditionalDecodingInfo additionalDecodingInfo;
                        // Per-decoder overrides come from DecodingInfoProvider. When none exist,
                        // the Empty defaults are used and the choices below depend only on
                        // subscriberParams.
                        if (!DecodingInfoProvider.TryGetAdditionalDecodingInfo(decoderId, subscriberParams,
                            out additionalDecodingInfo))
                            additionalDecodingInfo = AdditionalDecodingInfo.Empty;

                        bool isUseFFmpegMpeg4 = additionalDecodingInfo.IsUseFFmpegMpeg4;
                        bool isUseIpp61H264 = additionalDecodingInfo.IsUseIpp61H264;
                        IppDeinterlacingMethod ippDeinterlacingMethod = additionalDecodingInfo.IppDeinterlacingMethod;

                        bool isForceUseAltVideoDecoder = subscriberParams.ForceUseAltVideoDecoder;
                        bool isUseFFmpegAlternativeDecoding = subscriberParams.IsUseFFmpegAlternativeDecoding;

                        if (frame is AbstractFrameDecoder)
                        {
                            if (frame is FlagFrameDecoder)
                            {
                                return null;
                            }

                            // Either flag selects FFmpegMpeg4Lav53 for both primary and alternate;
                            // otherwise both use IntelMpeg4Ipp61. Both paths use the fixed
                            // deinterlacing method, not the one from additionalDecodingInfo.
                            if (isUseFFmpegMpeg4 | isForceUseAltVideoDecoder)
                            {
                                decoder = _decoderService.CreateDecoder(FrameDecoderTypes.FFmpegMpeg4Lav53,
                                    subscriberParams, IppDeinterlacingMethod.WeaveSrcTopFirstLinearInterpolateBobSrcTopFirst);
                                altDecoder = _decoderService.CreateDecoder(
                                    FrameDecoderTypes.FFmpegMpeg4Lav53, subscriberParams,
                                    IppDeinterlacingMethod.WeaveSrcTopFirstLinearInterpolateBobSrcTopFirst);
                            }
                            else
                            {
                                decoder = _decoderService.CreateDecoder(
                                    FrameDecoderTypes.IntelMpeg4Ipp61, subscriberParams,
                                    IppDeinterlacingMethod.WeaveSrcTopFirstLinearInterpolateBobSrcTopFirst);
                                altDecoder = _decoderService.CreateDecoder(
                                    FrameDecoderTypes.IntelMpeg4Ipp61, subscriberParams,
                                    IppDeinterlacingMethod.WeaveSrcTopFirstLinearInterpolateBobSrcTopFirst);
                            }
                        }
                        else if (frame is H264Frame)
                        {
                            if (frame is H264UnsupportedFrame)
                            {
                                return null;
                            }

                            // H.264 order of choice: first Ipp61 when forced or configured, and
                            // only this case uses the configured deinterlacing method. Next comes
                            // GPU decoding when the subscriber wants a YUV surface. Last comes
                            // FFmpeg or IntelH264Ipp71Fast, chosen by
                            // IsUseFFmpegAlternativeDecoding.
                            if (isUseIpp61H264 | isForceUseAltVideoDecoder)
                            {
                                decoder = _decoderService.CreateDecoder(FrameDecoderTypes.IntelH264Ipp61, subscriberParams, ippDeinterlacingMethod);
                                altDecoder = _decoderService.CreateDecoder(FrameDecoderTypes.IntelH264Ipp61, subscriberParams, ippDeinterlacingMethod);
                            }
                            else if (subscriberParams.IsUseVideoCardDecoding &&
                                     subscriberParams.VideoRequiredType.HasFlag(VideoRequiredTypes.YuvSurface))
                            {
                                // Low maps to StreamTypes.Low; every other channel stream type is
                                // treated as High.
                                StreamTypes streamTypeByteView = streamType == ChannelStreamTypes.Low
                                    ? StreamTypes.Low
                                    : StreamTypes.High;

                                VideoCardDecoderParams videoCardDecoderParams =
                                    new VideoCardDecoderParams(
                                        new RawTimeValue(decoderId, streamTypeByteView),
                                        FrameSize.OnlyGpuThanConvert);

                                decoder = _decoderService.CreateDecoderFromSource(
                                    videoCardDecoderParams, subscriberParams);

                                // The GPU path's alternate is a software FFmpegH264Lav53 decoder.
                                altDecoder = _decoderService.CreateDecoder(FrameDecoderTypes.FFmpegH264Lav53,
                                    subscriberParams, IppDeinterlacingMethod.WeaveSrcTopFirstLinearInterpolateBobSrcTopFirst);
                            }
                            else
                            {
                                FrameDecoderTypes frameDecoderType = isUseFFmpegAlternativeDecoding
                                    ? FrameDecoderTypes.FFmpegH264Lav53
                                    : FrameDecoderTypes.IntelH264Ipp71Fast;

                                decoder = _decoderService.CreateDecoder(frameDecoderType, subscriberParams, IppDeinterlacingMethod.WeaveSrcTopFirstLinearInterpolateBobSrcTopFirst); 
                                altDecoder = _decoderService.CreateDecoder(frameDecoderType, subscriberParams, IppDeinterlacingMethod.WeaveSrcTopFirstLinearInterpolateBobSrcTopFirst);
                            }
                        }
                        else if (frame is HevcFrame)
                        {
                            if (frame is HevcUnsupportedFrame)
                            {
                                return null;
                            }

                            decoder = _decoderService.CreateDecoder(FrameDecoderTypes.FFmpegHevc, subscriberParams, IppDeinterlacingMethod.WeaveSrcTopFirstLinearInterpolateBobSrcTopFirst);
                            altDecoder = _decoderService.CreateDecoder(FrameDecoderTypes.FFmpegHevc, subscriberParams, IppDeinterlacingMethod.WeaveSrcTopFirstLinearInterpolateBobSrcTopFirst);
                        }
                        else
                        {
                            return null;
                        }

                        // Releasing first empties both slots for this stream type, so the Add
                        // calls below do not hit an existing key. The old contexts are freed later
                        // on the thread pool.
                        ReleaseDecoders(streamType);
                        _decoders.Add(streamType, decoder);
                        if (altDecoder != null)
                            _altDecoders.Add(streamType, altDecoder);
                        frame.AddDecoding(decoder);
                        // The alternate is attached under a codec-specific key: PartlyDecodingMode
                        // for frames of type AbstractFrameDecoder, and AxH264DecoderDeInterlacing
                        // for H.264 and HEVC frames.
                        if (frame is AbstractFrameDecoder)
                            frame.AddDecoding(PartlyDecodingSettings.PartlyDecodingMode, altDecoder);
                        if (frame is H264Frame)
                            frame.AddDecoding(FrameDecodings.AxH264DecoderDeInterlacing, altDecoder);
                        if (frame is HevcFrame)
                            frame.AddDecoding(FrameDecodings.AxH264DecoderDeInterlacing, altDecoder);

                        return true;
                    }
                    else
                    {
                        // Reuse path: the frame's encoding format is registered once with
                        // DecoderRegistry before the cached decoders are attached.
                        if (!DecoderRegistry.IsRegistered(frame.EncodingFormat))
                            DecoderRegistry.Register(
                                frame.EncodingFormat);

                        frame.AddDecoding(decoder);

                        // Reads the alternate stored alongside the primary when the pair was built
                        // for this stream type.
                        if (frame is AbstractFrameDecoder)
                            frame.AddDecoding(PartlyDecodingSettings.PartlyDecodingMode,
                                _altDecoders[streamType]);
                        if (frame is H264Frame)
                            frame.AddDecoding(FrameDecodings.AxH264DecoderDeInterlacing,
                                _altDecoders[streamType]);
                        if (frame is HevcFrame)
                            frame.AddDecoding(FrameDecodings.AxH264DecoderDeInterlacing,
                                _altDecoders[streamType]);
                        return true;
                    }
                }
            }
        }

        return true;
    }
}

internal static class DecodingSubscriberFactory
{
    /// <summary>
    /// Builds a subscriber that asks for videoRequiredTypes (Yuv4VideoPicture by default). Decoded
    /// pictures are converted to the render size in RgbWithAlpha with the given rotation and scale
    /// quality.
    /// </summary>
    public static DecodingSubscriber GetDecodingSystemSubscriber(
        VideoRenderParams videoRenderParams, Guid subscriberId, FrameSize renderSize,
        RotationModes rotationMode, IppScaleQuality scaleQuality,
        VideoRequiredTypes videoRequiredTypes = VideoRequiredTypes.Yuv4VideoPicture)
    {
        DecodingSubscriber result = new DecodingSubscriber(subscriberId,
            videoRequiredTypes, 1);

        // When a limit is active, DecodingFpsLimitOnlyForMjpeg is set. A limit value of zero or
        // less leaves DecodingFps as DecodingSubscriber initialised it.
        if(videoRenderParams.IsDecodingFpsLimited())
        {
            result.Params.DecodingFpsLimitOnlyForMjpeg = true;
            if (videoRenderParams.GetDecodingFps() > 0)
                result.Params.DecodingFps = videoRenderParams.GetDecodingFps();
        }

        result.Params.PostDecodingParameters =
                   new VideoConvertorParameters(
                   renderSize.Width, renderSize.Height,
                            scaleQuality, McPixelFormats.RgbWithAlpha, rotationMode, 10);

        return result;
    }
}

/// <summary>
/// Creates frame providers over one shared IFrameDecodingService, which the constructor requires to
/// be non-null.
/// </summary>
internal class FrameProviderFactory : IService, IFrameProviderFactory
{

    private readonly IFrameDecodingService _frameDecodingService;

    public FrameProviderFactory(IFrameDecodingService frameDecodingService)
    {
        if (frameDecodingService == null)
            throw new ArgumentNullException("frameDecodingService");
        _frameDecodingService = frameDecodingService;
    }

    public IFrameStream CreateFrameProvider(
        IRawFramesSource rawFramesProviderSource)
    {
        if (rawFramesProviderSource == null)
            throw new ArgumentNullException("rawFramesProviderSource");

        // The scope carries the FrameResource to the Completed handler. The event subscription
        // keeps the scope reachable from the provider, and the resource is disposed when the
        // provider completes.
        ProviderDisposeScope scope = new ProviderDisposeScope();
        scope.frameResource = new FrameResource();
        FrameProviderState framesOutPutDispatcher = new FrameProviderState();
        var result = new FrameProvider(_frameDecodingService,
            framesOutPutDispatcher, rawFramesProviderSource);
        result.Completed += scope.OnProviderCompleted;

        return result;
    }

    public IFrameStream CreateEmptyFrameProvider()
    {
        // The empty provider gets a null raw source and no FrameResource, so nothing is disposed
        // on completion.
        EmptyFrameSource framesOutPutDispatcher = new EmptyFrameSource();
        return new FrameProvider(_frameDecodingService, framesOutPutDispatcher, null);
    }

    /// <summary>
    /// Holds the resource for one provider; OnProviderCompleted disposes it each time Completed is
    /// raised.
    /// </summary>
    private sealed class ProviderDisposeScope
    {
        public FrameResource frameResource;

        internal void OnProviderCompleted(object sender, EventArgs e)
        {
            frameResource.Dispose();
        }
    }
}
