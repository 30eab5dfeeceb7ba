/*
 * Picks the decoding settings shared by a group of subscribers and turns per-frame statistics into
 * an on/off flag for the analyser. MergeSubscriberParams starts from a restrictive default and
 * lets each subscriber relax it. It calls MergePostDecodingParameters to pick one conversion
 * setting, or none, that every subscriber can accept. CheckChannelAnalyserParams is fed every
 * frame and updates the key-frame interval and timestamp statistics. Every check interval it
 * recomputes AnalyserEnabled from those statistics, with hysteresis. The limiter fields gate how
 * often frames pass under a configurable, a fixed idle or an interval-throttled rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Gardalor;
using Gardalor.Common;
using Gardalor.Concurrent;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Gardalor.Util.Logging;
using Gardalor.Util.Progs;

internal partial class GopAnalyser
{
    private readonly DateTimeFlowStatistics _fpsStatistics = new DateTimeFlowStatistics(10000, 5, 3000);

    private readonly DoubleFlowStatistics _govStatistics = new DoubleFlowStatistics(20, 5, 3000);

    /// <summary>
    /// Frames seen since the last non-dependent frame; it starts at 0, so the first key frame
    /// always records a group of 1.
    /// </summary>
    private int _framesSinceKeyFrame;

    /// <summary>
    /// Set once the load product has dropped to 2500 or below; it lets the analyser stay on up to
    /// 3000 instead of toggling near one threshold.
    /// </summary>
    private bool _lowLoadReached;

    /// <summary>
    /// Volatile so that reads through AnalyserEnabled on other threads see the latest value written
    /// by CheckChannelAnalyserParams.
    /// </summary>
    private volatile bool _analyserEnabled;

    public bool AnalyserEnabled
    {
        get
        {
            return _analyserEnabled;
        }
    }

    public DecodingSubscriberOptions MergeSubscriberParams(List<Subscriber> subscribers)
    {
        // The defaults are the strictest values; the loop below can only loosen them. With an
        // empty list the defaults are returned and PostDecodingParameters is null.
        var options = new DecodingSubscriberOptions
        {
            SubscriberParams =
                {
                    DecodingFps = 1.0,
                    DecodingFpsLimitOnlyForMjpeg = true,
                    VideoRequiredFramesSkippingMode = VideoRequiredFramesSkippingModes.SkipAllDependentFrames,
                    DisableReinitializeDecoder = true
                }
        };
        var DecodingSubscriberParams = options.SubscriberParams;
        foreach (var subscriber in subscribers)
        {
            // The buffer budget is the sum over all subscribers, not the maximum.
            DecodingSubscriberParams.MaxConcurrentUsedDecodedFrame += subscriber.Frames.MaxConcurrentUsedDecodedFrame;

            var subscriberParams = subscriber.Request.SubscriberParams;

            var VideoRequiredType = subscriberParams.VideoRequiredType;

            DecodingSubscriberParams.VideoRequiredType |= VideoRequiredType;

            if (!subscriberParams.DisableReinitializeDecoder)
            {
                DecodingSubscriberParams.DisableReinitializeDecoder = false;
            }

            // The highest requested DecodingFps wins, never going below the default of 1.0.
            if (subscriberParams.DecodingFps > DecodingSubscriberParams.DecodingFps)
            {
                DecodingSubscriberParams.DecodingFps = subscriberParams.DecodingFps;
            }

            if (subscriberParams.UseAccurateDecodingFps)
            {
                DecodingSubscriberParams.UseAccurateDecodingFps = true;
            }

            if (!subscriberParams.DecodingFpsLimitOnlyForMjpeg)
            {
                DecodingSubscriberParams.DecodingFpsLimitOnlyForMjpeg = false;
            }

            // FrameSizeOnly subscribers take no part in the skipping choice; among the others the
            // lowest enum value is kept.
            if (VideoRequiredType != VideoRequiredTypes.FrameSizeOnly &&
                subscriberParams.VideoRequiredFramesSkippingMode <
                DecodingSubscriberParams.VideoRequiredFramesSkippingMode)
            {
                DecodingSubscriberParams.VideoRequiredFramesSkippingMode =
                    subscriberParams.VideoRequiredFramesSkippingMode;
            }

            if (subscriberParams.DisablePartlyDecodeForH264AndMpeg4)
            {
                DecodingSubscriberParams.DisablePartlyDecodeForH264AndMpeg4 = true;
            }

            if (subscriberParams.AdditionalDecodingInfo != null)
            {
                // When several subscribers give AdditionalDecodingInfo, the last non-null one in
                // list order wins.
                DecodingSubscriberParams.AdditionalDecodingInfo =
                    subscriberParams.AdditionalDecodingInfo;
            }

            if (subscriberParams.IsUseVideoCardDecoding)
            {
                DecodingSubscriberParams.IsUseVideoCardDecoding = true;
            }

            if (subscriberParams.ForceUseAltVideoDecoder)
            {
                DecodingSubscriberParams.ForceUseAltVideoDecoder = true;
            }
        }

        DecodingSubscriberParams.PostDecodingParameters = MergePostDecodingParameters(subscribers);

        // FrameSizeOnly is dropped once any other type is also requested, e.g. FrameSizeOnly |
        // RawBitmap becomes RawBitmap.
        if (DecodingSubscriberParams.VideoRequiredType.HasFlag(VideoRequiredTypes.FrameSizeOnly) &&
            DecodingSubscriberParams.VideoRequiredType != VideoRequiredTypes.FrameSizeOnly)
        {
            DecodingSubscriberParams.VideoRequiredType &= ~VideoRequiredTypes.FrameSizeOnly;
        }

        return options;
    }

    private static VideoConvertorParameters MergePostDecodingParameters(List<Subscriber> subscribers)
    {
        var group = new SubscriberGroup();

        if (!subscribers.Any())
        {
            return null;
        }

        // One subscriber that wants RawBitmap without conversion parameters turns conversion off
        // for the whole group.
        if (
            subscribers.Any(
                subscriber =>
                        subscriber.Request.SubscriberParams.PostDecodingParameters == null &&
                        subscriber.Request.SubscriberParams.VideoRequiredType.HasFlag(VideoRequiredTypes.RawBitmap)))
        {
            return null;
        }

        group.Subscribers =
            subscribers.Where(
                subscriber => subscriber.Request.SubscriberParams.PostDecodingParameters != null)
                .ToList();

        // With an empty filtered list, Any never calls the predicate, so HasDifferentRotation's
        // First() cannot throw. Mixed rotations also give no shared conversion.
        if (group.Subscribers.Any(
                group.HasDifferentRotation))
        {
            return null;
        }

        var maxWidth = 0;
        var scalingQuality = IppScaleQuality.Fast;
        VideoConvertorParameters bestVideoConvertorParameters = null;

        // The widest ScaledWidth wins, the first one on ties because the test is strict. The
        // highest ScalingQuality is tracked separately across all subscribers.
        foreach (var subscriber in group.Subscribers)
        {
            var videoConvertorParameters =
                subscriber.Request.SubscriberParams.PostDecodingParameters;

            if (videoConvertorParameters.ScalingQuality > scalingQuality)
            {
                scalingQuality = videoConvertorParameters.ScalingQuality;
            }

            if (videoConvertorParameters.ScaledWidth > maxWidth)
            {
                maxWidth = videoConvertorParameters.ScaledWidth;
                bestVideoConvertorParameters = videoConvertorParameters;
            }
        }

        // Null here means no subscriber had a ScaledWidth above 0.
        if (bestVideoConvertorParameters == null)
        {
            return null;
        }

        // The winner may have lower quality than another subscriber. Example: A has width 640 with
        // higher quality, B has width 1280 with lower quality. The result keeps B's size, format,
        // rotation and buffer count but takes A's quality.
        if (bestVideoConvertorParameters.ScalingQuality != scalingQuality)
        {
            bestVideoConvertorParameters =
                new VideoConvertorParameters(bestVideoConvertorParameters.ScaledWidth,
                    bestVideoConvertorParameters.ScaledHeight,
                    scalingQuality,
                    bestVideoConvertorParameters.PixelFormat,
                    bestVideoConvertorParameters.RotationMode,
                    bestVideoConvertorParameters.DecodingBuffersCount);
        }

        return bestVideoConvertorParameters;
    }

    public void CheckChannelAnalyserParams(RawFrameWrapper blocked8X8Frame, VideoRequiredFramesSkippingModes curVideoRequiredFramesSkippingMode)
    {
        if (!blocked8X8Frame.IsDependentFrame())
        {
            // A key frame closes the previous group and counts itself. Key, three dependent
            // frames, then key adds 4.
            _govStatistics.Add(_framesSinceKeyFrame + 1);

            _framesSinceKeyFrame = 0;
        }
        else
        {
            _framesSinceKeyFrame++;
        }

        _fpsStatistics.Add(blocked8X8Frame.TimeStamp);

        if (TimeHelper.IsTimeElapsed(ref _lastCheckTime, 2000))
        {
            // While either statistic is stale, the previous enabled state is kept as it is.
            if (!_fpsStatistics.IsStatisticsActual(5000) || !_govStatistics.IsStatisticsActual(5000))
            {
                return;
            }

            var govMax = _govStatistics.Max;

            // A maximum of 1 means every group is a lone key frame, so the analyser is turned off.
            if (govMax <= 1)
            {
                _analyserEnabled = false;

                return;
            }

            var avgFps = _fpsStatistics.Avg;

            if (avgFps <= 0)
            {
                return;
            }

            // The product of average fps and maximum group length decides. Example: 25 × 50 = 1250
            // is at most 2500, so the analyser is enabled. 25 × 110 = 2750 keeps it enabled only
            // if it was already on after reaching low load; otherwise it falls through and is
            // disabled.
            if (avgFps * govMax <= 2500)
            {
                _lowLoadReached = true;
                _analyserEnabled = true;
                return;
            }

            if (_lowLoadReached && _analyserEnabled && avgFps * govMax <= 3000)
            {
                return;
            }

            _lowLoadReached = false;
            _analyserEnabled = false;
        }
    }

    private FpsLimiter _frameLimiter = new FpsLimiter(5);

    /// <summary>
    /// A different accuracy mode replaces the limiter, starting a fresh instance. The same mode
    /// only updates the rate in place.
    /// </summary>
    public void SetFrameRateLimit(double fps, bool useAccurate)
    {
        var is5sec = _frameLimiter is AccurateFpsLimiter;

        if (useAccurate && !is5sec)
        {
            _frameLimiter = new AccurateFpsLimiter(fps);
        }
        else if (!useAccurate && is5sec)
        {
            _frameLimiter = new FpsLimiter(fps);
        }
        else
        {
            _frameLimiter.SetFps(fps);
        }
    }

    /// <summary>
    /// Initialised to the current tick count, so the first check in CheckChannelAnalyserParams
    /// happens one interval after construction.
    /// </summary>
    private int _lastCheckTime = Environment.TickCount;

    private readonly FpsLimiter _idleFrameLimiter =
        new FpsLimiter(1.5);

    public bool IsFrameAllowed(DateTime timestamp)
    {
        return _frameLimiter.CanPerformDecodingFpsLimit(timestamp);
    }

    private readonly IntervalThrottle _unlimitedFrameLimiter = new IntervalThrottle();

    /// <summary>
    /// force is passed straight to the IntervalThrottle.
    /// </summary>
    public bool IsUnlimitedFrameAllowed(DateTime timestamp,
        bool force = false)
    {
        return _unlimitedFrameLimiter.CanPerformDecodingFpsLimit(timestamp, force);
    }

    public bool IsIdleFrameAllowed(DateTime timestamp)
    {
        return _idleFrameLimiter.CanPerformDecodingFpsLimit(timestamp);
    }

    private sealed class SubscriberGroup
    {
        public List<Subscriber> Subscribers;

        /// <summary>
        /// This relies on Subscribers being non-empty and every entry having
        /// PostDecodingParameters. The filter in MergePostDecodingParameters guarantees both. Each
        /// rotation is compared with the first subscriber's.
        /// </summary>
        internal bool HasDifferentRotation(Subscriber subscriber)
        {
            var RotationMode = subscriber.Request.SubscriberParams.PostDecodingParameters
                .RotationMode;

            var firstRotationMode = Subscribers.First().Request.SubscriberParams.PostDecodingParameters.RotationMode;

            return RotationMode != firstRotationMode;
        }
    }
}
