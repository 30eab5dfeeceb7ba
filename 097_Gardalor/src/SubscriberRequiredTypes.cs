/*
 * Decides, per channel, which kinds of video each subscriber needs from the current frame, and
 * whether the frame should be decoded and converted. ApplySubscribersParams must run first for
 * each frame: it rebuilds the per-channel map through GetRequiredTypeForSubscriber, which consults
 * each subscriber's limiter. IsShouldDecode then combines that map with the summed decoding
 * parameters. The wait flag is shared across all subscribers and frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

// ReSharper disable once CheckNamespace
internal class SubscriberRequiredTypes
{
    /// <summary>
    /// A decoding fps at or above 25 bypasses the limiter, so every frame is requested.
    /// </summary>
    private const double DecodingJpegSkipCondition = 25d;

    /// <summary>
    /// Set when a frame of a codec with dependencies passes outside the limiter window; while set,
    /// later such frames get None until the limiter is ready again and clears it.
    /// </summary>
    private bool _waitFirstIFrame;
    private readonly Dictionary<Guid, VideoRequiredTypes> _subscribersVideoRequiredTyps = new Dictionary<Guid, VideoRequiredTypes>();

    public Dictionary<Guid, VideoRequiredTypes> RequiredTypesBySubscriber
    {
        get { return _subscribersVideoRequiredTyps; }
    }

    public VideoRequiredTypes GetVideoRequiredTypesForConcreteDecoder(Guid channelId)
    {
        VideoRequiredTypes videoRequiredTypes;
        _subscribersVideoRequiredTyps.TryGetValue(channelId, out videoRequiredTypes);
        return videoRequiredTypes;
    }

    public VideoRequiredTypes GetCombinedRequiredTypes()
    {
        // ORs all per-channel values starting from None, so an empty map yields None.
        return _subscribersVideoRequiredTyps.Values.Aggregate(VideoRequiredTypes.None, (current, videoRequiredType) => current | videoRequiredType);
    }

    public void ApplySubscribersParams(FrameRef frameRef, List<Subscriber> subscribers)
    {
        // Exceptions are logged and swallowed, which can leave the map partly rebuilt.
        try
        {
            _subscribersVideoRequiredTyps.Clear();

            foreach (var dechSubscriber in subscribers)
            {
                var videoRequiredType = GetRequiredTypeForSubscriber(frameRef, dechSubscriber);
                // Keyed by channel id, so two subscribers on the same channel have their values
                // combined.
                VideoRequiredTypes existingRequiredType;
                if (_subscribersVideoRequiredTyps.TryGetValue(dechSubscriber.Request.ChannelId, out existingRequiredType))
                {
                    videoRequiredType |= existingRequiredType;
                }
                _subscribersVideoRequiredTyps[dechSubscriber.Request.ChannelId] = videoRequiredType;
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "figkgmglfgdl");
        }
    }

    /// <summary>
    /// Returns whether to decode, and through shouldConvert whether to convert. NotSkipDecoding
    /// forces both. For Both, decoding needs the combined value to contain Both; in KeyFramesOnly
    /// mode conversion follows that decision, with H.264 skipping disabled H.264 frames are always
    /// converted, and otherwise codecs with dependencies are converted even when not decoded.
    /// </summary>
    public bool IsShouldDecode(FrameRef frame, DecodingSubscriberParams sumDecParams, out bool shouldConvert)
    {
        var frameWrapper = frame.FrameWrapper;

        if (sumDecParams.VideoRequiredType.HasFlag(VideoRequiredTypes.NotSkipDecoding))
        {
            shouldConvert = true;
            return true;
        }

        var videoRequiredTypes = GetCombinedRequiredTypes();
        if (sumDecParams.VideoRequiredType == VideoRequiredTypes.Both)
        {
            // HasFlag requires every bit of Both in the combined value, so subscribers needing
            // only one part do not trigger decoding here.
            var needDecode = videoRequiredTypes.HasFlag(VideoRequiredTypes.Both);
            if (sumDecParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.KeyFramesOnly)
            {
                shouldConvert = needDecode;
                return shouldConvert;
            }
            if ((sumDecParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.DisableFramesSkippingForH264) &&
                frameWrapper.IsH264())
            {
                shouldConvert = true;
                return needDecode;
            }
            shouldConvert = needDecode || frameWrapper.IsVideoCodecWithDependencies();
            return needDecode;
        }

        // In KeyFramesOnly mode dependent frames are never decoded; other frames decode when any
        // subscriber needs anything.
        if (sumDecParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.KeyFramesOnly)
        {
            if (frameWrapper.IsDependentFrame())
            {
                shouldConvert = false;
                return false;
            }
            shouldConvert = videoRequiredTypes != VideoRequiredTypes.None;
            return shouldConvert;
        }

        // True when the fps limit applies only to MJPEG and this frame is not MJPEG; such frames,
        // high fps and codecs with dependencies are always decoded and converted.
        bool jpegFpsLimit = sumDecParams.DecodingFpsLimitOnlyForMjpeg && !frameWrapper.IsMjpeg();
        if ((sumDecParams.DecodingFps >= DecodingJpegSkipCondition) ||
            frameWrapper.IsVideoCodecWithDependencies() || jpegFpsLimit)
        {
            shouldConvert = true;
            return true;
        }

        shouldConvert = videoRequiredTypes != VideoRequiredTypes.None;
        return shouldConvert;
    }

    /// <summary>
    /// For a subscriber needing Both with H.264 skipping disabled: high fps passes every frame, and
    /// a ready limiter passes the frame and clears the wait flag. Otherwise the first frame of a
    /// codec with dependencies passes and resets the limiter to its timestamp, and later ones get
    /// None until the limiter is ready.
    /// </summary>
    private VideoRequiredTypes GetRequiredTypeForSubscriber(FrameRef frameRef, Subscriber decSubscriber)
    {
        var sumDecParams = decSubscriber.Request.DecodingSubscriberParams;
        var frameWrapper = frameRef.FrameWrapper;
        bool isKeyFrameWorkMode = sumDecParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.KeyFramesOnly;
        if (sumDecParams.VideoRequiredType.HasFlag(VideoRequiredTypes.Both))
        {
            if (sumDecParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.DisableFramesSkippingForH264)
            {
                if (sumDecParams.DecodingFps >= DecodingJpegSkipCondition)
                {
                    return sumDecParams.VideoRequiredType;
                }
                if (decSubscriber.Limiter.IsReady(frameWrapper.TimeStamp))
                {
                    _waitFirstIFrame = false;
                    return sumDecParams.VideoRequiredType;
                }
                if (FrameFormatHelper.IsVideoCodecWithDependencies(frameWrapper.EncodingFormat) && !_waitFirstIFrame)
                {
                    _waitFirstIFrame = true;
                    decSubscriber.Limiter.Reset(frameWrapper.TimeStamp);
                    return sumDecParams.VideoRequiredType;
                }
                return VideoRequiredTypes.None;
            }

            // For other Both requests, KeyFramesOnly mode gives dependent frames None, high fps
            // passes everything, and otherwise the limiter decides by frame timestamp.
            if (isKeyFrameWorkMode && frameWrapper.IsDependentFrame())
            {
                return VideoRequiredTypes.None;
            }
            if (sumDecParams.DecodingFps >= DecodingJpegSkipCondition)
            {
                return sumDecParams.VideoRequiredType;
            }
            return decSubscriber.Limiter.IsReady(frameWrapper.TimeStamp) ? sumDecParams.VideoRequiredType : VideoRequiredTypes.None;
        }
        if (isKeyFrameWorkMode && frameWrapper.IsDependentFrame())
        {
            return VideoRequiredTypes.None;
        }
        // Non-Both requests follow the same rules, except that a non-MJPEG frame under an
        // MJPEG-only limit passes without consulting the limiter.
        bool jpegFpsLimit = sumDecParams.DecodingFpsLimitOnlyForMjpeg && !frameWrapper.IsMjpeg();
        if ((sumDecParams.DecodingFps >= DecodingJpegSkipCondition) ||
            jpegFpsLimit)
        {
            return sumDecParams.VideoRequiredType;
        }
        return decSubscriber.Limiter.IsReady(frameWrapper.TimeStamp) ? sumDecParams.VideoRequiredType : VideoRequiredTypes.None;
    }
}
