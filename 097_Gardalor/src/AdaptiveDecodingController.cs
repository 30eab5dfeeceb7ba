/*
 * Merges the decoding settings of several subscribers into one DecodingParameters set, watches
 * incoming frames to decide whether decoding should be limited, and wraps three throttles that
 * answer per-timestamp decode questions. CheckChannelAnalyserParams must see every frame in order,
 * because it counts P-frames since the last non-P frame to build group-length statistics alongside
 * frame-rate statistics. At most every 2000 ms it turns frame rate times longest group into the
 * IsDecodingLimited flag. UpdateLimiter may replace the main throttle object that ShouldDecodeAt
 * uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;

internal class AdaptiveDecodingController
{
	private readonly DateTimeFlowStatistics _fpsStatistics = new Gardalor.Util.DateTimeFlowStatistics(10000d, 5, 3000);
	private readonly DoubleFlowStatistics _govStatistics = new Gardalor.Util.DoubleFlowStatistics(20, 5, 3000);
	private int _framesSinceIFrame;
	private int _lastCheckTicks = Environment.TickCount;
	private bool _limitRequested;

	/// <summary>
	/// Volatile so that IsDecodingLimited readers see the latest value written by
	/// CheckChannelAnalyserParams.
	/// </summary>
	private volatile bool _isDecodingLimited;
	public bool IsDecodingLimited
	{
		get
		{
			return this._isDecodingLimited;
		}
	}


	/// <summary>
	/// Not readonly because UpdateLimiter swaps it between the fixed and accurate throttle types.
	/// </summary>
	private FixedFpsThrottle _fpsLimiter = new FixedFpsThrottle(5);
	private readonly FixedFpsThrottle _lowFpsLimiter = new FixedFpsThrottle(1.5);
	private readonly IntervalThrottle _intervalLimiter = new IntervalThrottle(3.5);

	public DecodingParameters MergeSubscriberParams(List<DecodingSubscriber> subscribers)
	{
		var ret = new DecodingParameters
		{
			SubscriberParams =
			{
				DecodingFps = 1,
				DecodingFpsLimitOnlyForMjpeg = true,
				VideoRequiredFramesSkippingMode = VideoRequiredFramesSkippingModes.SkipBFrames,
				DisableReinitializeDecoder = true
			}
		};
		var decodeParams = ret.SubscriberParams;

		// Flags merge by OR, so any one subscriber asking for a feature turns it on. DecodingFps
		// takes the maximum, starting from 1. MaxConcurrentUsedDecodedFrame is summed. The last
		// non-null AdditionalDecodingInfo wins.
		foreach (var subscriber in subscribers)
		{
			decodeParams.MaxConcurrentUsedDecodedFrame += subscriber.Source.MaxConcurrentUsedDecodedFrame;
			var subscriberParams = subscriber.Descriptor.SubscriberParams;

			var videoRequiredType = subscriberParams.VideoRequiredType;
			decodeParams.VideoRequiredType = decodeParams.VideoRequiredType | videoRequiredType;

			if (!subscriberParams.DisableReinitializeDecoder)
				decodeParams.DisableReinitializeDecoder = false;

			if (subscriberParams.DecodingFps > decodeParams.DecodingFps)
				decodeParams.DecodingFps = subscriberParams.DecodingFps;

			if (subscriberParams.UseAccurateDecodingFps)
				decodeParams.UseAccurateDecodingFps = true;

			if (!subscriberParams.DecodingFpsLimitOnlyForMjpeg)
				decodeParams.DecodingFpsLimitOnlyForMjpeg = false;

			// The skipping mode takes the smallest enum value among subscribers not requesting
			// DirectManagedRGB. It starts from SkipBFrames, so a DirectManagedRGB-only list keeps
			// SkipBFrames.
			if (videoRequiredType != VideoRequiredTypes.DirectManagedRGB &&
			    subscriberParams.VideoRequiredFramesSkippingMode < decodeParams.VideoRequiredFramesSkippingMode)
				decodeParams.VideoRequiredFramesSkippingMode = subscriberParams.VideoRequiredFramesSkippingMode;

			if (subscriberParams.DisablePartlyDecodeForH264AndMpeg4)
				decodeParams.DisablePartlyDecodeForH264AndMpeg4 = true;

			if (subscriberParams.AdditionalDecodingInfo != null)
				decodeParams.AdditionalDecodingInfo = subscriberParams.AdditionalDecodingInfo;

			if (subscriberParams.IsUseVideoCardDecoding)
				decodeParams.IsUseVideoCardDecoding = true;

			if (subscriberParams.IsUseFFmpegAlternativeDecoding)
				decodeParams.IsUseFFmpegAlternativeDecoding = true;

			if (subscriberParams.ForceUseAltVideoDecoder)
				decodeParams.ForceUseAltVideoDecoder = true;
		}

		decodeParams.PostDecodingParameters = MergePostDecodingParameters(subscribers);

		// DirectManagedRGB survives only when it is the sole requested type; for example
		// DirectManagedRGB|DirectManagedBgr24 becomes DirectManagedBgr24.
		if ((decodeParams.VideoRequiredType & VideoRequiredTypes.DirectManagedRGB) == VideoRequiredTypes.DirectManagedRGB &&
		    decodeParams.VideoRequiredType != VideoRequiredTypes.DirectManagedRGB)
			decodeParams.VideoRequiredType &= ~VideoRequiredTypes.DirectManagedRGB;

		return ret;
	}

	/// <summary>
	/// Returns null unless every subscriber has post-decoding parameters with the same rotation.
	/// Otherwise it takes the parameters with the largest positive ScaledWidth (the first on ties)
	/// and upgrades their scaling quality to the highest any subscriber asked for. If no width is
	/// above 0, the result is null.
	/// </summary>
	private static VideoConvertorParameters MergePostDecodingParameters(List<DecodingSubscriber> subscribers)
	{
		if (!subscribers.Any())
			return null;

		if (subscribers.Any(subscriber => subscriber.Descriptor.SubscriberParams.PostDecodingParameters == null))
			return null;

		if (subscribers.Any(s => s.Descriptor.SubscriberParams.PostDecodingParameters.RotationMode != subscribers.First().Descriptor.SubscriberParams.PostDecodingParameters.RotationMode))
			return null;

		int scaledWidth = 0;
		var scaleQuality = IppScaleQuality.Fastest;
		VideoConvertorParameters retParams = null;
		foreach (var subscriber in subscribers)
		{
			var pars = subscriber.Descriptor.SubscriberParams.PostDecodingParameters;
			if (pars.ScalingQuality > scaleQuality)
				scaleQuality = pars.ScalingQuality;

			if (pars.ScaledWidth > scaledWidth)
			{
				scaledWidth = pars.ScaledWidth;
				retParams = pars;
			}
		}

		if (retParams == null)
			return null;

		// A new object is built rather than changing the subscriber's own parameters.
		if (retParams.ScalingQuality != scaleQuality)
			retParams = new VideoConvertorParameters(retParams.ScaledWidth, retParams.ScaledHeight, scaleQuality,
				retParams.PixelFormat, retParams.RotationMode, retParams.DecodingBuffersCount);

		return retParams;
	}

	public void



CheckChannelAnalyserParams(RawFrameWrapper blocked8X8Frame, VideoRequiredFramesSkippingModes curVideoRequiredFramesSkippingMode)
	{
		if (!blocked8X8Frame.IsPFrame())
		{
			_govStatistics.Add(_framesSinceIFrame + 1);
			_framesSinceIFrame = 0;
		}
		else
			_framesSinceIFrame++;

		_fpsStatistics.Add(blocked8X8Frame.TimeStamp);

		// The evaluation runs only after the 2000 tick interval check passes and both statistics
		// report themselves actual.
		if (VideotoolsExtensions.IsIntervalElapsed(ref _lastCheckTicks, 2000) &&
		    _fpsStatistics.IsStatisticsActual() && _govStatistics.IsStatisticsActual())
		{
			var maxGop = _govStatistics.Max;
			// A longest group of 1 or less means no P-frames, so any limit is lifted.
			if (maxGop <= 1)
			{
				_limitRequested = false;
				_isDecodingLimited = false;
				return;
			}

			var fps = _fpsStatistics.Avg;
			if (fps <= 0)
				return;
			else if (fps * maxGop <= 2500)
			{
				_limitRequested = true;
				_isDecodingLimited = true;
			}
			else if (_limitRequested && _isDecodingLimited && fps * maxGop <= 3000)
				return;
			else if (fps * maxGop > 3000)
			{
				_limitRequested = false;
				_isDecodingLimited = false;
			}
		}
	}

	public void UpdateLimiter(double mtu, bool trace)
	{
		// The trace flag picks AccurateFpsThrottle, otherwise FixedFpsThrottle; a new object is
		// made only when the type must change, else the rate is just updated.
		var traceEnabled = _fpsLimiter is AccurateFpsThrottle;
		if (trace && !traceEnabled)
			_fpsLimiter = new AccurateFpsThrottle(mtu);
		else if (!trace && traceEnabled)
			_fpsLimiter = new FixedFpsThrottle(mtu);
		else
			_fpsLimiter.SetFps(mtu);
	}

	public bool ShouldDecodeAt(DateTime dt)
	{
		return _fpsLimiter.ShouldDecode(dt);
	}

	public bool ShouldDecodeAtInterval(DateTime dt, bool trace = false)
	{
		return _intervalLimiter.ShouldDecode(dt, trace);
	}

	public bool ShouldDecodeAtLowFps(DateTime dt)
	{
		return _lowFpsLimiter.ShouldDecode(dt);
	}
}
