/*
 * Decodes each incoming frame group once per stream, using parameters merged from all subscribers,
 * and hands the result to every subscriber that passes its own format and rate checks. Subscribing
 * builds a per-consumer frame provider; disposing that provider removes the subscriber. Each add
 * or remove re-merges parameters into _currentNewDecParams and resizes the shared buffers. On the
 * decoding path, PrepareFrameBeforeDecode copies those parameters into the _previousNewDecParams
 * snapshot at non-dependent frames and may stop the decoder pool; NeedSmallImage, DecodeFrame and
 * DistributeDecodedFrame then run in that order. One lock guards the subscriber list, and a second
 * lock guards the decoding parameters, buffers and sequence tracking.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor;
using Gardalor.Config;
using QuabeTec.DecodingSystem;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using QuabeTec.Decoders.Video.Common;
using Gardalor.Sound;

/// <summary>
/// Базовая система декодирования кадров: раскодирует поступающие кадры потока и раздаёт их подписчикам
/// с учётом их параметров декодирования.
/// </summary>
public abstract class FrameDecodingBase : IDisposable, IFrameDecodingService
{
	#region Ctor
	/// <summary>Загрузчик кадров и раскодировщик.</summary>
	/// <param name="decodersFactory">Фабрика декодеров.</param>
	/// <param name="channelsConfigReader">The channels configuration reader.</param>
	protected FrameDecodingBase(ChannelStreamTypes streamType, IDecoderFactory decodersFactory, IChannelsConfigReader channelsConfigReader)
	{
		// Both dependencies are checked before any field is set; the factory is used only to build
		// the decoder pool.
		if (decodersFactory == null) throw new ArgumentNullException(nameof(decodersFactory));
		if (channelsConfigReader == null) throw new ArgumentNullException(nameof(channelsConfigReader));

		_streamType = streamType;
		_channelsConfigReader = channelsConfigReader;

		_framesQueue = new DecoderPool(decodersFactory);
	}

	#endregion

	#region Implementation of IDisposable

	/// <inheritdoc />
	public virtual void Dispose()
	{
		// Detaches every SubscriberUnsubscribed handler, so providers disposed after this no
		// longer notify anyone, although their Disposed handlers still call RemoveSubscriber.
		this.SubscriberUnsubscribed = null;
		_framesDisposableHashKeeper.Dispose();
	}

	#endregion

	#region Implementation of IFrameDecodingService
	/// <inheritdoc />
	public int GetQueueSize()
	{
		lock (_lockDecSubscribers)
		{
			// This is the number of registered subscribers, not a count of queued frames.
			return _decSubscribers.Count;
		}
	}

	/// <inheritdoc />
	public abstract void EnqueueFrame(FrameRef frame);
	/// <inheritdoc />
	public DecodedAsyncDistributor Subscribe(IFrameSubscriber decodingSubscriberConsumerParams)
	{
		// Passing false makes SubscribeCore build a ConcurrentFrameLimiter; the as-cast gives null
		// if that object is not a DecodedAsyncDistributor.
		return SubscribeCore(decodingSubscriberConsumerParams, false) as DecodedAsyncDistributor;
	}

	/// <inheritdoc />
	public FrameDecoder GetStatistics(IFrameSubscriber decodingSubscriberConsumerParams)
	{
		return SubscribeCore(decodingSubscriberConsumerParams, true) as FrameDecoder;
	}

	/// <summary>
	/// Under the subscriber lock, rejects a duplicate ConsumerId, builds the provider and FPS
	/// limiter, adds the Subscriber, re-merges the parameters and registers it with the registry.
	/// The returned provider is the consumer's handle, and disposing it unsubscribes.
	/// </summary>
	private DisposeNotifier SubscribeCore(IFrameSubscriber decodingSubscriberConsumerParams, bool isNoCopy)
	{
		DisposeNotifier res;
		lock (_lockDecSubscribers)
		{
			// Makes the next non-dependent frame stop the decoder pool, so the newly merged
			// parameters start from a fresh decoder.
			_isResendDecodingParameters = true;

			Guid consumerId = decodingSubscriberConsumerParams.ConsumerId;
			// The duplicate check runs before anything is created, so a rejected call leaves the
			// list and the parameters unchanged.
			if (_decSubscribers.Where(subs => subs.Request.ConsumerId == consumerId).FirstOrDefault() != null) {
				throw new ArgumentException("Dublicate decodingSystemConsumerParams.ConsumerId");
			}
			DisposeNotifier framesProvider;
			if (!isNoCopy)
			{
				// Both provider kinds are limited by the subscriber's
				// MaxConcurrentUsedDecodedFrame; isNoCopy chooses a DecodedFrameStore instead.
				framesProvider = new ConcurrentFrameLimiter(decodingSubscriberConsumerParams.SubscriberParams.MaxConcurrentUsedDecodedFrame);
			}
			else
			{
				framesProvider = new DecodedFrameStore(decodingSubscriberConsumerParams.SubscriberParams.MaxConcurrentUsedDecodedFrame);
			}
			res = framesProvider;

			// Removes the subscriber first, then raises SubscriberUnsubscribed with the stream
			// type. If the id is already gone (for example after ResetDecoding), RemoveSubscriber
			// returns without change but the event is still raised.
			framesProvider.Disposed += () =>
			{
				RemoveSubscriber(consumerId);
				SubscriberUnsubscribed?.Invoke(_streamType, consumerId);
			};

			FpsLimiter fpsLimiter;
			if (decodingSubscriberConsumerParams.SubscriberParams.UseAccurateDecodingFps)
			{
				fpsLimiter = new AccurateFpsLimiter(decodingSubscriberConsumerParams.SubscriberParams.DecodingFps);
			}
			else
			{
				fpsLimiter = new FpsLimiter(decodingSubscriberConsumerParams.SubscriberParams.DecodingFps);
			}
			// Both provider types must implement IDecodedFrameListener, otherwise this cast throws
			// and nothing is added.
			Subscriber decSuscriber = new Subscriber(decodingSubscriberConsumerParams, (IDecodedFrameListener)framesProvider, fpsLimiter);
			_decSubscribers.Add(decSuscriber);

			// Passing true marks an addition. When it is the only subscriber, IsEnabled is set,
			// and ConvertRawFrameToFrame then drops dependent frames until an independent one
			// arrives.
			RefreshDecodingParameters(true);

			_framesDisposableHashKeeper.RegisterSubscriber(decSuscriber, _decSubscribers);
		}
		return res;
	}

	/// <summary>
	/// Unknown ids are ignored; otherwise the subscriber is removed and the merged parameters are
	/// recomputed.
	/// </summary>
	private void RemoveSubscriber(Guid consumerId)
	{
		lock (_lockDecSubscribers)
		{
			var decSubscriber = _decSubscribers.FirstOrDefault(subs => subs.Request.ConsumerId == consumerId);
			if (decSubscriber == null)
			{
				return;
			}
			// This check runs before the removal, so it includes the leaving subscriber. If any
			// subscriber carries PostDecodingParameters, the pool restarts at the next independent
			// frame.
			if (_decSubscribers.Any(subscriber => subscriber.Request.SubscriberParams.PostDecodingParameters != null))
			{
				_isResendDecodingParameters = true;
			}
			_decSubscribers.Remove(decSubscriber);
			// Passing false never sets IsEnabled. When the list becomes empty,
			// _decodingThreadsCount drops to 0 and DecodeFrameAndDistribute returns early.
			RefreshDecodingParameters(false);
		}
	}

	/// <inheritdoc />
	public event StreamTypeChangedHandler SubscriberUnsubscribed;
	#endregion

	#region Private and protected methods

	/// <summary>
	/// Copy of the subscriber count, written and read under _lockDecodingParameters; zero stops all
	/// decoding work.
	/// </summary>
	int _decodingThreadsCount;

	/// <summary>
	/// The logger is created lazily on first use, without a lock.
	/// </summary>
	protected IMcLogger Logger => _log ?? (_log = ErrorLogger.GetLogger("DecodingSystem"));

	/// <summary>
	/// Guarded by _lockDecSubscribers; readers take a snapshot with ToArray before iterating.
	/// </summary>
	readonly List<Subscriber> _decSubscribers = new List<Subscriber>();

	readonly object _lockDecSubscribers = new object();

	readonly GopAnalyser _gopAnalayser = new GopAnalyser();

	/// <summary>
	/// Guards both parameter objects, the stream buffers, the sequence and direction tracking, and
	/// the FPS-limit flags.
	/// </summary>
	readonly object _lockDecodingParameters = new object();

	private readonly DecoderPool _framesQueue;

	/// <summary>
	/// Full path for one frame group: prepare, work out small-image needs, decode, then distribute
	/// unless the decode is suspended.
	/// </summary>
	protected void DecodeFrameAndDistribute(FrameRef frameRef)
	{
		if (frameRef == null) throw new ArgumentNullException(nameof(frameRef));

		lock (_lockDecodingParameters)
		{
			// With no subscribers, nothing is prepared, converted or decoded.
			if (_decodingThreadsCount < 1)
			{
				return;
			}
		}

		PrepareFrameBeforeDecode(frameRef);

		// The wrapper built by DecodeFrame is disposed in finally, whether or not distribution ran
		// or threw.
		IDecodedFrame testFrame = null;
		try
		{
			Dictionary<Guid, bool> needSmallImageMap;
			bool needSmallImage = NeedSmallImage(frameRef, out needSmallImageMap);
			DecodedFrameStatus status = DecodeFrame(frameRef, needSmallImage, out testFrame);
			// A suspended status comes from waiting for dependencies or from IsShouldDecode
			// rejecting the frame; no subscriber is told.
			if (status != DecodedFrameStatus.SuspendAndRedecodingLaterWhenNewFramesCome)
			{
				DistributeDecodedFrame(status, testFrame, needSmallImageMap);    
			}
		}
		finally
		{
			if(testFrame != null)
				testFrame.Dispose();
		}
	}

	/// <summary>
	/// Clears subscribers without disposing their providers, so neither RemoveSubscriber nor
	/// SubscriberUnsubscribed runs. It then empties the buffers and stops the pool outside both
	/// locks.
	/// </summary>
	protected void ResetDecoding()
	{
		lock (_lockDecSubscribers)
		{
			_decSubscribers?.Clear();
		}
		lock (_lockDecodingParameters)
		{
			_streamDecodeBuffers?.ClearBuffers();
			_streamDecodeBlocksBuffers?.ClearBuffers();
			_streamDecodeBgrBuffers?.ClearBuffers();
			_streamDecodeYCbCrBuffers?.ClearBuffers();
			_streamDecodeRawYCrCbBuffers?.ClearBuffers();
		}
		_framesQueue.StopDecodingAndDispose();
	}

	/// <summary>
	/// Set to whether the last prepared frame was non-dependent; the gap and direction checks in
	/// ShouldClearConstructor run only when it is true.
	/// </summary>
	private bool _isCopyFramesPreviousFrameIdInitialized;

	/// <summary>
	/// Id of the last successfully converted raw frame; a dependent frame is accepted only if its
	/// PrevFrameId equals this.
	/// </summary>
	FrameId _prevRawFrameId;

	/// <summary>
	/// Id of the last frame passed to PrepareFrameBeforeDecode, used for the continuity and
	/// direction checks.
	/// </summary>
	FrameId _prevFrameId;

	/// <summary>
	/// Decides whether to stop the decoder pool before this frame. DisableReinitializeDecoder wins,
	/// and a multi-frame group always restarts and resets the direction to forward. A gap in the
	/// sequence then forces a restart, e.g. previous NumInSeq 10 and current 12. Next comes a
	/// direction flip, e.g. previous direction Reverse, prev 10, current 11 gives Forward, which is
	/// not Reverse, so true. Last comes a SeqId change.
	/// </summary>
	private bool ShouldClearConstructor(FrameId frameId, bool isFrameWithDepends, DecodingSubscriberOptions curDecSystemParams)
	{
		if (curDecSystemParams.SubscriberParams.DisableReinitializeDecoder)
			return false;
		if (isFrameWithDepends)
		{
			_previousFrameDirectionOfDecoding = FramesSequenceDecodingDirection.ForwardDefault;
			return true;
		}

		if (_isCopyFramesPreviousFrameIdInitialized == true)
		{
			if (_prevFrameId.NumInSeq + 1 != frameId.NumInSeq)
				return true;
		}

		var currentDirectionDescriptor = DetermineFramesDecodingDirection(frameId);
		if (_isCopyFramesPreviousFrameIdInitialized == true && currentDirectionDescriptor != FramesSequenceDecodingDirection.Unspecified)
		{
			bool isReversedTransition = _previousFrameDirectionOfDecoding != FramesSequenceDecodingDirection.Unspecified;
			bool breakFormChain = _previousFrameDirectionOfDecoding != currentDirectionDescriptor;
			if (isReversedTransition && breakFormChain)
				return true;
		}

		// Unlike the checks above, this one also runs after a dependent frame.
		if (_prevFrameId.SeqId != frameId.SeqId)
			return true;

		return false;
	}

	/// <summary>
	/// Last direction that was not Unspecified; only PrepareFrameBeforeDecode and the multi-frame
	/// branch of ShouldClearConstructor change it.
	/// </summary>
	private FramesSequenceDecodingDirection _previousFrameDirectionOfDecoding = FramesSequenceDecodingDirection.Unspecified;

	/// <summary>
	/// Compares with _prevFrameId: a different SeqId gives Unspecified, a lower NumInSeq gives
	/// Reverse, and an equal or higher NumInSeq gives ForwardDefault.
	/// </summary>
	private FramesSequenceDecodingDirection DetermineFramesDecodingDirection(FrameId currentFrameId)
	{
		if (_prevFrameId.SeqId != currentFrameId.SeqId)
		{
			return FramesSequenceDecodingDirection.Unspecified;
		}

		if (_prevFrameId.NumInSeq > currentFrameId.NumInSeq)
		{
			return FramesSequenceDecodingDirection.Reverse;
		}

		return FramesSequenceDecodingDirection.ForwardDefault;
	}

	private void PrepareFrameBeforeDecode(FrameRef frameRef)
	{
		lock (_lockDecodingParameters)
		{
			// The first element identifies the group; an empty FrameWithDepends throws here.
			var firstFrame = frameRef.FrameWithDepends[0];
			bool isFrameWithDepends = frameRef.FrameWithDepends.Length > 1;
			FrameId frameId = firstFrame.Id;
			bool isCopyFrame = firstFrame.IsDependentFrame() == false;

			if (isCopyFrame)
			{
				// Apart from the direct copy in RefreshDecodingParameters, merged parameter
				// changes reach decoding only here, at non-dependent frames.
				_previousNewDecParams.CopyFrom(_currentNewDecParams);
				// When the resend flag is set, ShouldClearConstructor is skipped by short-circuit,
				// so its direction reset does not happen.
				if (_isResendDecodingParameters || ShouldClearConstructor(frameId, isFrameWithDepends, _previousNewDecParams))
				{
					_isResendDecodingParameters = false;
					_framesQueue.StopDecoding();
				}

				_gopAnalayser.SetFrameRateLimit(_previousNewDecParams.SubscriberParams.DecodingFps,
					_previousNewDecParams.SubscriberParams.UseAccurateDecodingFps);

				// After this, RefreshDecodingParameters stops copying into the snapshot directly
				// unless both sides carry PostDecodingParameters.
				_isDecodingParametersApplied = true;
			}

			var videoRequiredType = _previousNewDecParams.SubscriberParams.VideoRequiredType;
			// FrameRawYCrCb is kept only when it is the sole requested type, e.g.
			// FrameBGR|FrameRawYCrCb becomes FrameBGR. Only the snapshot is changed, never
			// _currentNewDecParams.
			if (videoRequiredType.HasFlag(VideoRequiredTypes.FrameRawYCrCb) &&
				videoRequiredType != VideoRequiredTypes.FrameRawYCrCb)
			{
				videoRequiredType &= ~VideoRequiredTypes.FrameRawYCrCb;
				_previousNewDecParams.SubscriberParams.VideoRequiredType = videoRequiredType;
			}

			FramesSequenceDecodingDirection frameDirectionOfDecoding =
				DetermineFramesDecodingDirection(frameId);
			if (frameDirectionOfDecoding != FramesSequenceDecodingDirection.Unspecified)
			{
				_previousFrameDirectionOfDecoding = frameDirectionOfDecoding;
			}

			_prevFrameId = frameId;
			// After a dependent frame this is false, so the next ShouldClearConstructor call skips
			// the gap and direction checks.
			_isCopyFramesPreviousFrameIdInitialized = isCopyFrame;
		}
	}

	/// <summary>
	/// Takes a snapshot of the subscriber list, rechecks each entry under the lock, and calls the
	/// listener outside the lock, so a handler does not hold the subscriber lock.
	/// </summary>
	protected void DistributeDecodedFrame(DecodedFrameStatus status, IDecodedFrame decodedFrame, Dictionary<Guid, bool> needSmallImageMap)
	{
		Subscriber[] decSubscribers;
		lock (_lockDecSubscribers)
		{
			decSubscribers = _decSubscribers.ToArray();
		}

		try
		{
			foreach (var decSubscriber in decSubscribers)
			{
				lock (_lockDecSubscribers)
				{
					// Skips subscribers removed after the snapshot was taken.
					if (_decSubscribers.Contains(decSubscriber) == false)
						continue;

					bool needSmallImage;
					// Subscribers added after NeedSmallImage built the map are missing from it and
					// read as false.
					needSmallImageMap.TryGetValue(decSubscriber.Request.ConsumerId, out needSmallImage);
					if (!CanRaiseFrameEventToConsumer(decodedFrame, decSubscriber, needSmallImage))
						continue;

					// Registry-held subscribers get no decoded frame here, but they still get
					// calls when decodedFrame is null.
					if (decodedFrame != null && _framesDisposableHashKeeper.ContainsSubscriber(decSubscriber.Request.ConsumerId))
					{
						continue;
					}
				}
				// This also runs for NotDecoded or Error statuses with a null frame, when the
				// filters allow it.
				decSubscriber.Frames.OnFrameDecoded(status, decodedFrame);
			}

			RemoveDecSubscribersIfNeeded();
		}
		catch (Exception ex)
		{
			ErrorLogger.LogException(ex, "DistributeFrame");
		}
	}

	/// <summary>
	/// Does nothing while the registry is empty. Completed subscribers are removed under the list
	/// lock, and pending frames are dispatched outside it.
	/// </summary>
	void RemoveDecSubscribersIfNeeded()
	{
		if (_framesDisposableHashKeeper.SubscriberCount == 0)
		{
			return;
		}
		lock (_lockDecSubscribers)
		{
			_framesDisposableHashKeeper.RemoveCompletedSubscribers(_decSubscribers);
		}
		_framesDisposableHashKeeper.DispatchDecodedFrames();
	}

	/// <summary>
	/// Converts and, if allowed, decodes each frame of the group in order, so dependencies come
	/// before the last frame, which alone becomes decodedFrame. The status moves from NotDecoded to
	/// Decoded or suspended; on an exception, the status reached so far is returned.
	/// </summary>
	private DecodedFrameStatus DecodeFrame(FrameRef frameRef, bool needSmallImage, out IDecodedFrame decodedFrame)
	{
		decodedFrame = null;
		DecodedFrameStatus status = DecodedFrameStatus.Error;
		try
		{
			status = DecodedFrameStatus.NotDecoded;
			bool shouldConvert;
			bool shouldDecode = IsShouldDecode(frameRef, out shouldConvert);
			if (shouldConvert)
			{
				for (int i = 0; i < frameRef.FrameWithDepends.Length; i++)
				{
					RawFrameWrapper frameWrapper = frameRef.FrameWithDepends[i];

					var newFrame = ConvertRawFrameToFrame(frameWrapper, frameRef.SrcId, _previousNewDecParams);
					if (newFrame == null)
					{
						Logger.LogError($"ConvertRawFrameToFrame: SeqId={frameWrapper.Id.SeqId}, " +
										$"NumInSeq={frameWrapper.Id.NumInSeq}, Time={frameWrapper.TimeStamp:o}, SrcId={frameRef.SrcId}");
						// Breaking leaves the status NotDecoded and skips the remaining frames of
						// the group.
						break;
					}

					if (shouldDecode)
					{
						try
						{
							// Full by default. Partly is used only when FrameBGRSmall alone is
							// requested and the frame is MJPEG, or is a codec with dependencies
							// while partial decoding is allowed.
							var frameDecodingParams = FrameDecodings.Full;
							var isH264 = frameWrapper.IsH264;
							bool needSmallImageAdditional = false;
							
							var frame = newFrame as FrameImageDecoder;
							if (frame != null)
							{
								var videoRequiredType = _previousNewDecParams.SubscriberParams.VideoRequiredType;
								
								var enableMobileDecodingExtension = !_previousNewDecParams.SubscriberParams.DisablePartlyDecodeForH264AndMpeg4;
								var isMjpeg = frameWrapper.IsMjpeg();
								var hasDependences = frameWrapper.IsVideoCodecWithDependencies();
								if (videoRequiredType == VideoRequiredTypes.FrameBGRSmall)
								{
									// && binds tighter than ||, so this reads isMjpeg ||
									// (enableMobileDecodingExtension && hasDependences).
									if (isMjpeg || enableMobileDecodingExtension && hasDependences)
									{
										frameDecodingParams = FrameDecodings.Partly;
									}
								}
								
								// When no subscriber needs the small image, FrameBGRSmall is
								// dropped for the decode. E.g. FrameBGR|FrameBGRSmall decodes
								// FrameBGR only, and the flag is restored after Decode through
								// needSmallImageAdditional.
								if (needSmallImage == false && videoRequiredType.HasFlag(VideoRequiredTypes.FrameBGR))
								{
									if (videoRequiredType.HasFlag(VideoRequiredTypes.FrameBGRSmall))
									{
										needSmallImageAdditional = true;
									}
									videoRequiredType &= ~VideoRequiredTypes.FrameBGRSmall;
								}

								var postDecodingParams = _previousNewDecParams.SubscriberParams.PostDecodingParameters;
								if (postDecodingParams != null)
								{
									frame.OutputSize = new Int32Size(postDecodingParams.ScaledWidth, postDecodingParams.ScaledHeight);
								}
								frame.InputRequirement = videoRequiredType;
							}

							var decodeRes = newFrame.Decode(frameDecodingParams);
							// Waiting for dependencies breaks out; finally still releases this
							// frame's reference.
							if (decodeRes == DecodeStatus.WaitingForDependencies)
							{
								status = DecodedFrameStatus.SuspendAndRedecodingLaterWhenNewFramesCome;
								break;
							}
							if (frame != null)
							{
								if (needSmallImageAdditional)
									frame.InputRequirement |= VideoRequiredTypes.FrameBGRSmall;
								// For H.264 the full snapshot type is restored, replacing the line
								// above.
								if (isH264)
									frame.InputRequirement = _previousNewDecParams.SubscriberParams.VideoRequiredType;
							}

							if (decodeRes == DecodeStatus.Fail)
							{
								Logger.LogError($"newFrame.Decode: SeqId={frameWrapper.Id.SeqId}, NumInSeq={frameWrapper.Id.NumInSeq}, Time={frameWrapper.TimeStamp:o}, SrcId={frameRef.SrcId}");
								break;
							}

							// Only the last element is delivered. AddConsumers(1) offsets the
							// DelConsumers(1) in finally, so the reference count set to 1 at
							// conversion ends at 1, held by the wrapper.
							if (i == frameRef.FrameWithDepends.Length - 1)
							{
								status = DecodedFrameStatus.Decoded;
								newFrame.AddConsumers(1);
								if (frame != null)
								{
									// The wrapper follows OutputRequirement: H.264 with
									// FrameRawYCrCb, exactly FrameBGRSmall, exactly FrameBGR, or
									// both BGR flags. Any other combination leaves decodedFrame
									// null while the status is Decoded.
									var reqVideoTypes = frame.OutputRequirement;
									
									if (isH264 && reqVideoTypes.HasFlag(VideoRequiredTypes.FrameRawYCrCb))
									{
										decodedFrame = new DirectViewFrame(frame);
									}
									else if (reqVideoTypes == VideoRequiredTypes.FrameBGRSmall)
									{
										decodedFrame = new ReferencedVideoFrame(frame);
									}
									else if (reqVideoTypes == VideoRequiredTypes.FrameBGR)
									{
										decodedFrame = new SharedFrameView(frame);
									}
									else if (reqVideoTypes.HasFlag(VideoRequiredTypes.FrameBGR) &&
											 reqVideoTypes.HasFlag(VideoRequiredTypes.FrameBGRSmall))
									{
										decodedFrame = new DecodedFrameReference(frame);
									}

									var bufferKey = decodedFrame as BufferKey;
									if (bufferKey != null)
									{
										_framesDisposableHashKeeper.SetLastDecodedFrame(bufferKey);
									}
								}
								else
								{
									// A frame that is not an image decoder is delivered only if it
									// is a SoundFrame.
									var decodedSoundFrame = newFrame as SoundFrame;
									if (decodedSoundFrame != null)
									{
										decodedFrame = new SoundFrameReference(decodedSoundFrame);
									}
								}
							}
						}
						finally
						{
							newFrame.DelConsumers(1);
						}
					}
					else
					{
						// A frame converted without decoding still drops its single reference
						// straight away.
						newFrame.DelConsumers(1);
					}
				}
			}
			// A rejected frame reports suspended, so DecodeFrameAndDistribute does not distribute
			// it.
			if (shouldDecode == false)
			{
				status = DecodedFrameStatus.SuspendAndRedecodingLaterWhenNewFramesCome;
				return status;
			}
			return status;
		}
		catch (Exception ex)
		{
			if (frameRef.FrameWrapper != null)
			{
				Logger.LogException(ex, $"Unknown error: SeqId={frameRef.FrameWrapper.Id.SeqId}, " +
										$"NumInSeq={frameRef.FrameWrapper.Id.NumInSeq}, Time={frameRef.FrameWrapper.TimeStamp:o}, SrcId={frameRef.SrcId}");
			}
			ErrorLogger.LogException(ex, "DecodeFrame");
			return status;
		}
	}

	/// <summary>
	/// Applies rules in order and returns whether to decode, setting shouldConvert as well. For
	/// H.264 with only FrameBGRSmall in Auto or Fps mode, the GOP analyser decides. Otherwise a
	/// DecodingFps of 25.0 or more, or a non-MJPEG frame under an MJPEG-only limit, decodes
	/// everything. Auto mode with the analyser allows only independent frames it accepts. Otherwise
	/// codecs with dependencies always pass and other frames pass if the analyser allows their
	/// timestamp.
	/// </summary>
	private bool IsShouldDecode(FrameRef frame, out bool shouldConvert)
	{
		var decParams = _previousNewDecParams.SubscriberParams;
		var vfmIsAutoOrFps = (decParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.Fps
		                      || decParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.Auto);
		// The analyser settings are refreshed from each frame before any rule reads them.
		_gopAnalayser.CheckChannelAnalyserParams(frame.FrameWrapper, decParams.VideoRequiredFramesSkippingMode);
		var isH264 = frame.FrameWrapper.IsH264;

		if (isH264 && vfmIsAutoOrFps && decParams.VideoRequiredType == VideoRequiredTypes.FrameBGRSmall)
		{
			if (decParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.Auto &&
			    _gopAnalayser.AnalyserEnabled)
			{
				shouldConvert = frame.FrameWrapper.IsDependentFrame() == false &&
				                _gopAnalayser.IsFrameAllowed(frame.FrameWrapper.TimeStamp);
				return shouldConvert;
			}
			else
			{
				// Frames are converted even when not decoded, which keeps _prevRawFrameId current
				// so later dependent frames pass the PrevFrameId check.
				shouldConvert = true;
				var curDirOfDecidingDefaultVal = frame.FrameWrapper.IsDependentFrame() == false;
				return _gopAnalayser.IsUnlimitedFrameAllowed(frame.FrameWrapper.TimeStamp, curDirOfDecidingDefaultVal);
			}
		}

		if (decParams.DecodingFps >= 25.0)
		{
			shouldConvert = true;
			return true;
		}

		if (decParams.DecodingFpsLimitOnlyForMjpeg != false && frame.FrameWrapper.IsMjpeg() == false)
		{
			shouldConvert = true;
			return true;
		}

		if (decParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.Auto &&
		    _gopAnalayser.AnalyserEnabled)
		{
			if (frame.FrameWrapper.IsDependentFrame() == false &&
			    _gopAnalayser.IsFrameAllowed(frame.FrameWrapper.TimeStamp))
			{
				shouldConvert = true;
				return true;
			}
			else
			{
				shouldConvert = false;
				return false;
			}
		}

		// Codecs with dependencies are never skipped here, since a skipped frame would break the
		// PrevFrameId chain.
		if (frame.FrameWrapper.IsVideoCodecWithDependencies() || _gopAnalayser.IsFrameAllowed(frame.FrameWrapper.TimeStamp))
		{
			shouldConvert = true;
			return true;
		}

		shouldConvert = false;
		return false;
	}

	/// <summary>
	/// Returns null whenever the frame is rejected or cannot be built; DecodeFrame treats null as a
	/// failure and stops the group.
	/// </summary>
	private DecodableFrame ConvertRawFrameToFrame(RawFrameWrapper rawFrame, Guid srcId, DecodingSubscriberOptions localParameters)
	{
		var isDependentFrame = rawFrame.IsDependentFrame();
		// While IsEnabled is set, dependent frames are dropped. The first independent frame clears
		// the flag in both the snapshot and the merged parameters, so the next snapshot does not
		// turn it on again.
		if (localParameters.IsEnabled)
		{
			if (isDependentFrame)
				return null;
			localParameters.IsEnabled = false;
			lock (_lockDecodingParameters)
			{
				_currentNewDecParams.IsEnabled = false;
			}
		}

		if (isDependentFrame)
		{
			// A dependent frame must follow the last converted frame directly, e.g. PrevFrameId 41
			// passes only if _prevRawFrameId is 41.
			if (!rawFrame.PrevFrameId.HasValue || rawFrame.PrevFrameId.Value != _prevRawFrameId)
				return null;
		}

		var decodingTimestamp = rawFrame.TimeStamp;
		var frame = DecoderPool.CompileFrame(rawFrame,
			srcId, decodingTimestamp);
		if (frame == null)
		{
			ErrorLogger.LogError("Кадр равен нулю.");
			return null;
		}

		var frameDecodingParametersHelper = new AdditionalDecodingInfoProvider(_channelsConfigReader);
		var isCompleted = _framesQueue.TrySetSubscriberDecodingFrame(_streamType, frame, srcId,
			_previousNewDecParams.SubscriberParams, frameDecodingParametersHelper);
		// Only true continues; false is logged, and any other result returns null silently.
		if (isCompleted != true)
		{
			if (isCompleted == false)
			{
				ErrorLogger.LogError("Не удалось корректно заполнить кадр.");
			}
			return null;
		}

		// Shared stream buffers are attached only for video stream types.
		if (_streamType.IsVideo())
		{
			frame.SetupBuffers(_streamDecodeBuffers, _streamDecodeBlocksBuffers, _streamDecodeBgrBuffers,
				_streamDecodeYCbCrBuffers, _streamDecodeRawYCrCbBuffers);
		}

		// This single reference belongs to DecodeFrame, which releases it with DelConsumers.
		frame.ConsumerCount = 1;
		// Updated only on success, so a rejected frame does not advance the dependency chain.
		_prevRawFrameId = rawFrame.Id;
		return frame;
	}

	/// <summary>
	/// Пересчитать параметры декодирования по текущим подписчикам и подготовить буферы кадров.
	/// </summary>
	/// <param name="isSubscribedToShowLastIFrame">Вызвано при добавлении подписчика.</param>
	private void RefreshDecodingParameters(bool isSubscribedToShowLastIFrame)
	{
		// Called only while the caller holds the subscriber lock, so the list cannot change during
		// the merge.
		var redecParams = _gopAnalayser.MergeSubscriberParams(_decSubscribers);
		lock (_lockDecodingParameters)
		{
			_currentNewDecParams.SubscriberParams.FillValuesFrom(redecParams.SubscriberParams);
			if (isSubscribedToShowLastIFrame && _decSubscribers.Count == 1)
			{
				_currentNewDecParams.IsEnabled = true;
			}
			_decodingThreadsCount = _decSubscribers.Count;
			// One more buffer than the merged maximum, e.g. a maximum of 3 gives 4. The buffer
			// sets are created on first use and resized only when this count changes.
			var maxConcurrentUsedDecodedFrame = _currentNewDecParams.SubscriberParams.MaxConcurrentUsedDecodedFrame + 1;
			if (_allocatedFrameBlocksCount != maxConcurrentUsedDecodedFrame)
			{
				if (_streamDecodeBuffers == null)
					_streamDecodeBuffers = new DataBuffers<object>(maxConcurrentUsedDecodedFrame);
				_streamDecodeBuffers.ChangeBuffersCount(maxConcurrentUsedDecodedFrame);
				if (_streamDecodeBlocksBuffers == null)
					_streamDecodeBlocksBuffers = new BytesBuffers(maxConcurrentUsedDecodedFrame);
				_streamDecodeBlocksBuffers.ChangeBuffersCount(maxConcurrentUsedDecodedFrame);
				if (_streamDecodeBgrBuffers == null)
					_streamDecodeBgrBuffers = new BytesBuffers(maxConcurrentUsedDecodedFrame);
				_streamDecodeBgrBuffers.ChangeBuffersCount(maxConcurrentUsedDecodedFrame);
				if (_streamDecodeYCbCrBuffers == null)
					_streamDecodeYCbCrBuffers = new BytesBuffers(maxConcurrentUsedDecodedFrame);
				_streamDecodeYCbCrBuffers.ChangeBuffersCount(maxConcurrentUsedDecodedFrame);
				if (_streamDecodeRawYCrCbBuffers == null)
					_streamDecodeRawYCrCbBuffers = new BytesBuffers(maxConcurrentUsedDecodedFrame);
				_streamDecodeRawYCrCbBuffers.ChangeBuffersCount(maxConcurrentUsedDecodedFrame);
				_allocatedFrameBlocksCount = maxConcurrentUsedDecodedFrame;
			}

			// The snapshot is overwritten directly before the first application, or when both
			// sides have PostDecodingParameters, so output-size changes apply without waiting for
			// an independent frame.
			bool limitationOfSize = _currentNewDecParams.SubscriberParams.PostDecodingParameters != null && _previousNewDecParams.SubscriberParams.PostDecodingParameters != null;
			if (!_isDecodingParametersApplied || limitationOfSize)
			{
				_previousNewDecParams.CopyFrom(_currentNewDecParams);
			}

			// With no subscribers left, the next subscriber's parameters again go straight into
			// the snapshot.
			if (_decSubscribers.Count == 0)
			{
				_isDecodingParametersApplied = false;
			}
		}
	}

	/// <summary>
	/// Per-subscriber delivery filter, checked in order: PNG for plain BGR, the small-image map,
	/// raw YCrCb frames, a type higher than the snapshot's, then dependency and FPS rules.
	/// </summary>
	private bool CanRaiseFrameEventToConsumer(IDecodedFrame decodedFrame, Subscriber decSubscriber, bool needSmallImage)
	{
		lock (_lockDecodingParameters)
		{
			var decParams = decSubscriber.Request.SubscriberParams;
			var vfmIsAutoOrFps = (decParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.Fps
								  || decParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.Auto);
			var videoFrame = decodedFrame as IVideoFrameInfo;

			// PNG frames are withheld from BGR subscribers that have no PostDecodingParameters.
			if (decParams.PostDecodingParameters == null && decParams.VideoRequiredType.HasFlag(VideoRequiredTypes.FrameBGR) &&
			    videoFrame != null &&
			    videoFrame.Format == McPixelFormats.PNG)
			{
				return false;
			}

			// Any subscriber wanting the small image is decided only by the value computed in
			// NeedSmallImage.
			if (decParams.VideoRequiredType.HasFlag(VideoRequiredTypes.FrameBGRSmall))
			{
				return needSmallImage;
			}

			if (videoFrame != null && videoFrame.RequiredTypes.HasFlag(VideoRequiredTypes.FrameRawYCrCb))
			{
				return true;
			}

			// The flag values are compared as numbers; a subscriber whose type is above the
			// decoded snapshot type gets nothing.
			if (decParams.VideoRequiredType.HasFlag(VideoRequiredTypes.FrameRawYCrCb) == false &&
				decParams.VideoRequiredType > _previousNewDecParams.SubscriberParams.VideoRequiredType)
			{
				return false;
			}

			if (decodedFrame != null)
			{
				if (decParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.Auto &&
					_gopAnalayser.AnalyserEnabled && decodedFrame.HasDependencies)
				{
					return false;
				}

				// Below 25.0 fps the subscriber's limiter decides. When it refuses, one PNG frame
				// in Auto or Fps mode still passes and restarts counting, and non-MJPEG frames
				// under an MJPEG-only limit pass.
				if (decParams.DecodingFps < 25.0)
				{
					if (decSubscriber.Limiter.CanPerformDecodingFpsLimit(decodedFrame.ReceivedTime))
					{
						// This flag is shared by all subscribers, not kept per subscriber.
						_decodingFpsLimitStarted = false;
					}
					else
					{
						bool decodingPngWithMobileExt = vfmIsAutoOrFps && FrameFormatHelper.IsPng(decodedFrame.EncodingFormat) && _decodingFpsLimitStarted == false;
						if (decodingPngWithMobileExt)
						{
							_decodingFpsLimitStarted = true;
							decSubscriber.Limiter.StartCountDecodingFps(decodedFrame.ReceivedTime);
							return true;
						}
						else if (decParams.DecodingFpsLimitOnlyForMjpeg && !FrameFormatHelper.IsMjpeg(decodedFrame.EncodingFormat))
						{
							return true;
						}
						else
						{
							return false;
						}
					}
				}
				else
				{
					_decodingFpsLimitStarted = false;
				}
			}

			return true;
		}
	}

	/// <summary>
	/// Separate from _decodingFpsLimitStarted; used only by the pre-decode check in NeedSmallImage.
	/// </summary>
	private bool _decodingPngFpsLimitStarted;

	/// <summary>
	/// Нужно ли декодировать маленькую картинку.
	/// </summary>
	private bool NeedSmallImage(FrameRef frameRef, out Dictionary<Guid, bool> needSmallImageMap)
	{
		Subscriber[] decSubscribers;
		lock (_lockDecSubscribers)
		{
			decSubscribers = _decSubscribers.ToArray();
		}

		needSmallImageMap = new Dictionary<Guid, bool>(decSubscribers.Length);
		try
		{
			foreach (var decSubscriber in decSubscribers)
			{
				lock (_lockDecSubscribers)
				{
					if (_decSubscribers.Contains(decSubscriber) == false)
						continue;

					var result = (decSubscriber.Request.SubscriberParams.VideoRequiredType & VideoRequiredTypes.FrameBGRSmall) == VideoRequiredTypes.FrameBGRSmall &&
					             NeedSmallImage(frameRef, decSubscriber);

					needSmallImageMap[decSubscriber.Request.ConsumerId] = result;
				}
			}
		}
		catch (Exception ex)
		{
			// Entries added before the exception stay in the map; missing ones later read as
			// false.
			ErrorLogger.LogException(ex, "DistributeFrame");
		}

		return needSmallImageMap.Any(pair => pair.Value);
	}

	/// <summary>
	/// Same rate logic as CanRaiseFrameEventToConsumer, but it uses the raw frame's timestamp and
	/// _decodingPngFpsLimitStarted; a null frameRef gives false.
	/// </summary>
	private bool NeedSmallImage(FrameRef frameRef, Subscriber decSubscriber)
	{
		lock (_lockDecodingParameters)
		{
			var vfmIsAutoOrFps = (decSubscriber.Request.SubscriberParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.Fps
			                      || decSubscriber.Request.SubscriberParams.VideoRequiredFramesSkippingMode == VideoRequiredFramesSkippingModes.Auto);
			var decParams = decSubscriber.Request.SubscriberParams;

			if (frameRef == null)
			{
				return false;
			}
			var frame = frameRef.FrameWrapper;

			if (decParams.DecodingFps < 25.0)
			{
				if (decSubscriber.Limiter.CanPerformDecodingFpsLimit(frame.TimeStamp))
				{
					_decodingPngFpsLimitStarted = false;
				}
				else
				{
					var decodingPngWithMobileExt = vfmIsAutoOrFps && FrameFormatHelper.IsPng(frame.EncodingFormat) &&
					                               _decodingPngFpsLimitStarted == false;
					if (decodingPngWithMobileExt)
					{
						_decodingPngFpsLimitStarted = true;
						decSubscriber.Limiter.StartCountDecodingFps(frame.TimeStamp);
						return true;
					}
					else if (decParams.DecodingFpsLimitOnlyForMjpeg && !FrameFormatHelper.IsMjpeg(frame.EncodingFormat))
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			else
			{
				_decodingPngFpsLimitStarted = false;
			}
		}
		return true;
	}
	
	#endregion

	#region Fields

	/// <summary>
	/// Set under the subscriber lock but read and cleared under the parameter lock, hence volatile.
	/// </summary>
	volatile bool _isResendDecodingParameters;

	bool _decodingFpsLimitStarted;

	/// <summary>
	/// True once a snapshot has been applied at an independent frame; reset when the last
	/// subscriber leaves.
	/// </summary>
	bool _isDecodingParametersApplied;

	/// <summary>
	/// Buffer count last applied; its initial 0 makes the first refresh create the buffers.
	/// </summary>
	int _allocatedFrameBlocksCount;

	DataBuffers<object> _streamDecodeBuffers;
	BytesBuffers _streamDecodeBlocksBuffers;
	BytesBuffers _streamDecodeBgrBuffers;
	BytesBuffers _streamDecodeYCbCrBuffers;
	BytesBuffers _streamDecodeRawYCrCbBuffers;

	readonly ChannelStreamTypes _streamType;

	readonly IChannelsConfigReader _channelsConfigReader;

	readonly DecodedSubscriberRegistry _framesDisposableHashKeeper = new DecodedSubscriberRegistry();

	/// <summary>
	/// Merged parameters from all subscribers; _previousNewDecParams is the snapshot that decoding
	/// actually reads.
	/// </summary>
	readonly DecodingSubscriberOptions _currentNewDecParams = new DecodingSubscriberOptions();
	readonly DecodingSubscriberOptions _previousNewDecParams = new DecodingSubscriberOptions();
	IMcLogger _log;
	#endregion
}
