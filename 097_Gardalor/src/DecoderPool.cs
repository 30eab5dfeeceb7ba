/*
 * Keeps, per channel stream type, the decoders that incoming frames are routed to, and tears them
 * down off the caller's thread. Frames enter through TrySetSubscriberDecodingFrame, which under
 * one lock picks the sound or video path, reuses the stored decoder or asks the factory for a new
 * one, and binds the frame to it with SetInput. Decoders that are replaced or stopped are removed
 * from both dictionaries under that same lock. They are then handed to a thread-pool item, which
 * waits for any shared decoder to become idle before releasing or disposing it.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using QuabeTec.PlatformInvoke;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal class DecoderPool
{
	#region Private Fields

	/// <summary>
	/// Upper bound, in milliseconds (30 s), for one wait on a shared decoder's BusyEvent; when it
	/// expires the loop re-checks IsBusy instead of giving up, so a decoder held busy for longer is
	/// simply waited on again.
	/// </summary>
	private const double FinalizationWaitTimeout = 30000;

	/// <summary>
	/// Source of every decoder this pool stores; the constructor rejects null, so later calls use
	/// it without checks.
	/// </summary>
	private readonly IDecoderFactory _decodersFactory;

	/// <summary>
	/// Decoder bound as the Full decoding for each stream type, and the only decoder kept for sound
	/// streams. This dictionary is also the lock object that guards both dictionaries.
	/// </summary>
	private readonly Dictionary<ChannelStreamTypes, DecoderBase> _subscribedDecodingSystems =
		new Dictionary<ChannelStreamTypes, DecoderBase>();

	/// <summary>
	/// Decoder bound as the Partly decoding for each video stream type; for MJPEG it is the same
	/// instance as the full one, so a stream's two entries can hold one object.
	/// </summary>
	private readonly Dictionary<ChannelStreamTypes, DecoderBase> _partlyDecodingSystems =
		new Dictionary<ChannelStreamTypes, DecoderBase>();

	#endregion Private Fields

	#region Constructors

	public DecoderPool(IDecoderFactory decodersFactory)
	{
		if (decodersFactory == null)
		{
			throw new ArgumentNullException("decodersFactory");
		}
		_decodersFactory = decodersFactory;
	}

	#endregion Constructors

	#region Public Methods

	/// <summary>
	/// Empties both dictionaries and releases the removed decoders on a thread-pool thread, so the
	/// caller never waits on a busy shared decoder; when nothing was stored no work item is queued.
	/// Any exception is logged, not thrown.
	/// </summary>
	public void StopDecoding()
	{
		try
		{
			List<DecoderBase> destroyingDecoders = DestroyAllDecoders();

			// Unsubsribe from _decodingSystem
			if (destroyingDecoders.Count > 0)
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(FinalizeAndDisposeDecoders), destroyingDecoders);
			}
		}
		catch (Exception ex)
		{
			ErrorLogger.LogException(ex, "dxmlf,2222lsdflklsdfolsdfksdfkosdfklsdfkdfsldfs");
		}
	}

	/// <summary>
	/// Same as StopDecoding, except that removed decoders implementing IDisposable are disposed
	/// rather than released.
	/// </summary>
	public void StopDecodingAndDispose()
	{
		try
		{
			List<DecoderBase> destroyingDecoders = DestroyAllDecoders();

			// Unsubsribe from _decodingSystem
			if (destroyingDecoders.Count > 0)
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(FinalizeAndDisposeDecodersEx), destroyingDecoders);
			}
		}
		catch (Exception ex)
		{
			ErrorLogger.LogException(ex, "fkfdldfg;lgfd;;dfg;gfd;;.dgf.;dgf;dfg");
		}
	}

	#endregion Public Methods

	/// <summary>
	/// Copies the values of both dictionaries into one list and clears them inside the lock, so a
	/// frame arriving meanwhile finds empty dictionaries and builds new decoders instead of reusing
	/// ones being torn down. An MJPEG decoder appears twice in the list; the IsClosed check in the
	/// worker skips the second copy.
	/// </summary>
	private List<DecoderBase> DestroyAllDecoders()
	{
		List<DecoderBase> destroyingDecoders;
		lock (_subscribedDecodingSystems)
		{
			destroyingDecoders = new List<DecoderBase>(_subscribedDecodingSystems.Values);
			_subscribedDecodingSystems.Clear();
			destroyingDecoders.AddRange(_partlyDecodingSystems.Values);
			_partlyDecodingSystems.Clear();
		}

		return destroyingDecoders;
	}

	/// <summary>
	/// Thread-pool entry for StopDecoding; the state must be the List&lt;DecoderBase&gt; the caller
	/// queued, and decoders are released, not disposed.
	/// </summary>
	private void FinalizeAndDisposeDecoders(object state)
	{
		try
		{
			FinalizeAndDisposeDecoders((List<DecoderBase>)state, false);
		}
		catch (Exception ex)
		{
			ErrorLogger.LogException(ex, "dxtghjgmlf,lsdflklsdfolsdfksdfkosdfklsdfkdfsldfs");
		}
	}

	/// <summary>
	/// Thread-pool entry for StopDecodingAndDispose; same list as state, but disposable decoders
	/// are disposed.
	/// </summary>
	private void FinalizeAndDisposeDecodersEx(object state)
	{
		try
		{
			FinalizeAndDisposeDecoders((List<DecoderBase>)state, true);
		}
		catch (Exception ex)
		{
			ErrorLogger.LogException(ex, "dxtghjgmlf,lsdflklsdfolsdfksdfkosdfklsdfkdfsldfs");
		}
	}

	/// <summary>
	/// Handles decoders one at a time; an exception from one is logged and the loop goes on to the
	/// next. A shared decoder is first claimed by setting IsBusy under a Monitor lock on the
	/// decoder itself; while another thread holds it, the worker creates BusyEvent if needed, waits
	/// on it, then tries again. Only a decoder not yet marked IsClosed is released or disposed, and
	/// it is marked before that, so a duplicate in the list or a second stop request does nothing.
	/// </summary>
	private static void FinalizeAndDisposeDecoders(IEnumerable<DecoderBase> state, bool dispose = false)
	{
		foreach (DecoderBase decoder in state)
		{
			var wellFinished = true;

			try
			{
				if (decoder.IsShared)
				{
					bool workStarted = false;
					while (!workStarted)
					{
						bool canTakeLock = false;
						DecoderBase finalizedDecoder = decoder;
						try
						{
							// The ref flag lets the finally call Monitor.Exit only when the lock
							// was actually taken.
							System.Threading.Monitor.Enter(finalizedDecoder, ref canTakeLock);

							if (!decoder.IsBusy)
							{
								decoder.IsBusy = true;
								workStarted = true;
								wellFinished = true;
								if (decoder.BusyEvent != null)
								{
									// Reset so threads that find IsBusy set block on the event
									// until this worker's finally sets it again.
									decoder.BusyEvent.Reset();
								}
							}
							else if (decoder.BusyEvent == null)
							{
								// The event is created lazily by the first thread that finds the
								// decoder busy; the holder's cleanup sets it, which wakes this
								// waiter.
								decoder.BusyEvent = new ManualResetEvent(false);
							}
						}
						finally
						{
							if (canTakeLock)
							{
								System.Threading.Monitor.Exit(finalizedDecoder);
							}
						}

						if (!workStarted)
						{
							// On timeout wellFinished is false until the loop retries the flag and
							// this thread takes ownership, which sets it back to true.
							wellFinished = decoder.BusyEvent.WaitOne(TimeSpan.FromMilliseconds(FinalizationWaitTimeout));
						}
					}
				}

				if (wellFinished && !decoder.IsClosed)
				{
					decoder.IsClosed = true;
					var disposable = decoder as IDisposable;
					// Dispose is used only when disposing was requested and the decoder supports
					// it; a non-disposable decoder from StopDecodingAndDispose is still released.
					if ((dispose) && (disposable != null))
					{
						disposable.Dispose();
					}
					else
					{
						decoder.ReleaseDecoder();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLogger.LogException(ex, "dxfdkgfdmdmfkdfdgddg");
			}
			finally
			{
				// Runs even after an exception, clearing IsBusy and setting BusyEvent so other
				// users of the shared decoder are not left waiting out the timeout.
				if (decoder.IsShared)
				{
					bool canTakeLock = false;
					DecoderBase finalizedDecoder = decoder;
					try
					{
						System.Threading.Monitor.Enter(finalizedDecoder, ref canTakeLock);

						decoder.IsBusy = false;
						if (decoder.BusyEvent != null)
						{
							decoder.BusyEvent.Set();
						}
					}
					finally
					{
						if (canTakeLock)
						{
							System.Threading.Monitor.Exit(finalizedDecoder);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes the full and partly decoders of one stream type, either of which may be absent, and
	/// finalizes them in the background. The frame paths call it while already holding the lock; C#
	/// lock is re-entrant for the same thread, so this does not deadlock, and it has to run before
	/// the new decoders are added because Dictionary.Add throws on an existing key.
	/// </summary>
	public void StopDecoding(ChannelStreamTypes streamType)
	{
		try
		{
			var destroyingDecoders = new List<DecoderBase>();
			lock (_subscribedDecodingSystems)
			{
				if (_subscribedDecodingSystems.ContainsKey(streamType))
				{
					destroyingDecoders.Add(_subscribedDecodingSystems[streamType]);
					_subscribedDecodingSystems.Remove(streamType);
				}

				if (_partlyDecodingSystems.ContainsKey(streamType))
				{
					destroyingDecoders.Add(_partlyDecodingSystems[streamType]);
					_partlyDecodingSystems.Remove(streamType);
				}
			}

			if (destroyingDecoders.Count > 0)
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(FinalizeAndDisposeDecoders), destroyingDecoders);
			}
		}
		catch (Exception ex)
		{
			ErrorLogger.LogException(ex, "dfdfdxmlf,2222lsdflklsdfolsdfksdfkosdfklsdfkdfsldfs");
		}
	}

	/// <summary>
	/// Pass-through to FrameFactory; it touches no pool state.
	/// </summary>
	public static DecodableFrame CompileFrame(RawFrameWrapper rawFrame, Guid srcId, DateTime receivedTime)
	{
		return FrameFactory.CompileFrame(rawFrame, srcId, receivedTime);
	}

	/// <summary>
	/// Returns false for a null frame or one that is neither sound nor video, true once the frame
	/// is bound to a decoder, and null when no video decoder can be built for it. Lookup, any
	/// decoder creation and SetInput all run under the lock, so two frames of one stream never
	/// create decoders in parallel.
	/// </summary>
	public bool? TrySetSubscriberDecodingFrame(ChannelStreamTypes streamType, DecodableFrame frame, Guid requestKey, DecodingSubscriberParams videoParams, AdditionalDecodingInfoProvider rawWaveFormatRender)
	{
		if (frame == null)
		{
			return false;
		}

		lock (_subscribedDecodingSystems)
		{
			if (frame.FrameType == FrameTypes.Sound)
			{
				return ProcessSoundFrame(streamType, frame);
			}

			if (frame.FrameType == FrameTypes.Video)
			{
				return ProcessVideoFrame(streamType, frame, requestKey, videoParams, rawWaveFormatRender);
			}

			// it is strange
			return false;
		}
	}

	/// <summary>
	/// Keeps one sound decoder per stream type. With none stored, one is made from the frame; with
	/// a different EncodingFormat a new one replaces it; with the same format the factory may offer
	/// a replacement, and only a non-null, different instance swaps the old one out. Always returns
	/// true.
	/// </summary>
	private bool? ProcessSoundFrame(ChannelStreamTypes streamType, DecodableFrame frame)
	{
		var soundFrame = (SoundFrame)frame;
		SoundDecoder soundDecoder;
		if (!_subscribedDecodingSystems.TryGetValue(streamType, out var adapter))
		{
			// Create new decoder as soundDecoder
			soundDecoder = _decodersFactory.CreateSoundDecoderFromFrame(soundFrame);
			_subscribedDecodingSystems.Add(streamType, soundDecoder);
		}
		else
		{
			soundDecoder = (SoundDecoder)adapter;
			if (soundDecoder.EncodingFormat == soundFrame.EncodingFormat)
			{
				SoundDecoder newDecoder = _decodersFactory.CreateSoundDecoderFromFrameEx(soundDecoder, soundFrame);
				if ((newDecoder != null) && (!ReferenceEquals(soundDecoder, newDecoder)))
				{
					soundDecoder = newDecoder;
					StopDecoding(streamType);

					_subscribedDecodingSystems.Add(streamType, soundDecoder);
				}
			}
			else
			{
				soundDecoder = _decodersFactory.CreateSoundDecoderFromFrame(soundFrame);
				StopDecoding(streamType);
				_subscribedDecodingSystems.Add(streamType, soundDecoder);
			}
		}

		// add frame to decode
		soundFrame.SetInput(KnownFrameDecodings.BmpFrameDecoding, soundDecoder);
		return true;
	}

	/// <summary>
	/// Decoders are rebuilt when either dictionary lacks the stream type or the stored full
	/// decoder's kind no longer fits the frame; if rebuilding fails the method returns null and
	/// leaves the stored decoders and the frame untouched.
	/// </summary>
	private bool? ProcessVideoFrame(ChannelStreamTypes streamType, DecodableFrame frame, Guid requestKey, DecodingSubscriberParams videoParams, AdditionalDecodingInfoProvider rawWaveFormatRender)
	{
		// The non-short-circuit | runs both TryGetValue calls, so both out variables are always
		// assigned (null when missing).
		bool needRecreateDecoders = (!_subscribedDecodingSystems.TryGetValue(streamType, out DecoderBase decodingSystem)) |
			!_partlyDecodingSystems.TryGetValue(streamType, out DecoderBase frameProvidingWrapper);

		// check resolution changing
		needRecreateDecoders = needRecreateDecoders | IsVideoResolutionChanged(frame, decodingSystem);

		if (needRecreateDecoders)
		{
			if (!ReCreateDecoders(streamType, frame, requestKey, videoParams, rawWaveFormatRender, ref decodingSystem, ref frameProvidingWrapper))
			{
				return null;
			}

			// remove previous decoders
			StopDecoding(streamType);

			_subscribedDecodingSystems.Add(streamType, decodingSystem);
			_partlyDecodingSystems.Add(streamType, frameProvidingWrapper);
		}

		frame.SetInput(QuabeTec.DecodingSystem.FrameDecodings.Full, decodingSystem);
		frame.SetInput(QuabeTec.DecodingSystem.FrameDecodings.Partly, frameProvidingWrapper);

		return true;
	}

	/// <summary>
	/// Compares decoder and frame classes, not sizes: true when the stored decoder belongs to one
	/// family and the frame does not belong to the matching one, e.g. a VideoDecoderBase decoder
	/// receiving a frame that is not a FrameDecoderBase. A null decoder matches no is test, so it
	/// yields false.
	/// </summary>
	private static bool IsVideoResolutionChanged(DecodableFrame frame, DecoderBase decodingSystem)
	{
		return ((decodingSystem is VideoDecoderBase) && (!(frame is FrameDecoderBase))) ||
			((decodingSystem is BFrameData) && (!(frame is VideoFrameDecoderBase))) ||
			((decodingSystem is FullBFrameData) && (!(frame is FullFrameDecoderBase))) ||
			((decodingSystem is ExtendedDecoderBase) && (!(frame is MjpegFrame))) ||
			((decodingSystem is FfmpegStreamDecoder) && (!(frame is FfmpegFrameDecoderBase)));
	}

	/// <summary>
	/// Chooses decoder types by the frame's class, testing branches in order so the first matching
	/// class wins. Returns false, leaving both refs unchanged, for classes it refuses to start on
	/// (SecondaryFrameDecoder, InterFrameDecoder, BFrameDecoder, InterFrameFullDecoder,
	/// FullBFrameDecoder, PFrameDecoder) or does not handle. videoParams and rawWaveFormatRender
	/// are dereferenced without null checks.
	/// </summary>
	private bool ReCreateDecoders(ChannelStreamTypes streamType, DecodableFrame frame, Guid requestKey, DecodingSubscriberParams videoParams, AdditionalDecodingInfoProvider rawWaveFormatRender, ref DecoderBase decodingSystem, ref DecoderBase frameProvidingWrapper)
	{
		VideoRequiredTypes videoRequiredType = videoParams.VideoRequiredType;

		// When the provider has no info for this request, the Empty instance is used so the flags
		// below are read from a valid object.
		if (!rawWaveFormatRender.TryGetAdditionalDecodingInfo(requestKey, videoParams, out Gardalor.DecodingProviding.AdditionalDecodingInfo additionalDecodingInfo))
		{
			additionalDecodingInfo = Gardalor.DecodingProviding.AdditionalDecodingInfo.Empty;
		}

		bool isUseFFmpegMpeg4 = additionalDecodingInfo.IsUseFFmpegMpeg4;
		bool isUseIppH264 = additionalDecodingInfo.IsUseIpp61H264;
		var ippDeinterlacingMethod = additionalDecodingInfo.IppDeinterlacingMethod;

		bool forceUseAltVideoDecoder = videoParams.ForceUseAltVideoDecoder;

		// определим какой для этой позиции будет инициирован декодер
		bool isUseIntelDecoder = videoRequiredType.HasFlag(VideoRequiredTypes.FullVideo) ||
			((isUseFFmpegMpeg4 && isUseIppH264));

		// Only this branch reads isUseIntelDecoder: Intel is chosen when FullVideo is requested or
		// both IsUseFFmpegMpeg4 and IsUseIpp61H264 are set, e.g. Normal with only FFmpeg MPEG-4
		// set gives FFmpegMjpegDecoder. A partial frame always gets NMjpegDecoder, and one
		// instance serves both roles.
		if (frame is MjpegFrame)
		{
			FrameDecoderTypes decoderType = isUseIntelDecoder ? FrameDecoderTypes.IntelMjpegDecoder : FrameDecoderTypes.FFmpegMjpegDecoder;

			if (((MjpegFrame)frame).IsPartial)
			{
				decoderType = FrameDecoderTypes.NMjpegDecoder;
			}

			decodingSystem = _decodersFactory.CreateFrameDecoder(decoderType, videoParams, IppDeinterlacingMethod.None);
			frameProvidingWrapper = decodingSystem;
		}
		else if (frame is FrameDecoderBase)
		{
			bool useCreatingDecoder = frame is SecondaryFrameDecoder;
			if (useCreatingDecoder)
			{
				return false;
			}
			else if ((isUseFFmpegMpeg4) || (forceUseAltVideoDecoder))
			{
				// ForceUseAltVideoDecoder selects the FFmpeg decoder here but the IPP decoder in
				// the H.264 branch.
				decodingSystem = _decodersFactory.CreateFrameDecoder(
				FrameDecoderTypes.FFmpegMpeg4Lav53, videoParams, IppDeinterlacingMethod.None);
				frameProvidingWrapper = _decodersFactory.CreateFrameDecoder(
				FrameDecoderTypes.FFmpegMpeg4Lav53, videoParams, IppDeinterlacingMethod.None);
			}
			else
			{
				decodingSystem = _decodersFactory.CreateFrameDecoder(
				FrameDecoderTypes.IntelMpeg4Ipp61, videoParams, IppDeinterlacingMethod.None);
				frameProvidingWrapper = _decodersFactory.CreateFrameDecoder(
				FrameDecoderTypes.IntelMpeg4Ipp61, videoParams, IppDeinterlacingMethod.None);
			}
		}
		else if (frame is VideoFrameDecoderBase)
		{
			if ((frame is InterFrameDecoder) ||
				(frame is BFrameDecoder))
			{
				return false;
			}
			else if ((isUseIppH264) || (forceUseAltVideoDecoder))
			{
				// Only this branch passes the configured deinterlacing method; every other decoder
				// is created with None.
				decodingSystem = _decodersFactory.CreateFrameDecoder(
					FrameDecoderTypes.IntelH264Ipp61, videoParams, ippDeinterlacingMethod);
				frameProvidingWrapper = _decodersFactory.CreateFrameDecoder(
					FrameDecoderTypes.IntelH264Ipp61, videoParams, ippDeinterlacingMethod);
			}
			else
			{
				// GPU decoding needs both the subscriber setting and the Fast flag; the full
				// decoder is then made per request key and stream type with an empty size, while
				// the partly decoder stays on the CPU FFmpeg H.264 decoder.
				if ((videoParams.IsUseVideoCardDecoding) && videoRequiredType.HasFlag(VideoRequiredTypes.Fast))
				{
					// применяем декодирование видеокартой
					StreamTypes requestStreamType = streamType.ToStreamType();
					var decoderOwner = new ChannelStreamKey(requestKey, requestStreamType);
					var decoderOwnerIndexes = new ChannelSizeKey(decoderOwner, Int32Size.Empty);

					decodingSystem = _decodersFactory.CreateDecoderForSource(decoderOwnerIndexes, videoParams);
					frameProvidingWrapper = _decodersFactory.CreateFrameDecoder(
						FrameDecoderTypes.FFmpegH264Lav53, videoParams, IppDeinterlacingMethod.None);
				}
				else
				{
					// применяем только CPU декодер
					decodingSystem = _decodersFactory.CreateFrameDecoder(
						FrameDecoderTypes.FFmpegH264Lav53, videoParams, IppDeinterlacingMethod.None);
					frameProvidingWrapper = _decodersFactory.CreateFrameDecoder(
						FrameDecoderTypes.FFmpegH264Lav53, videoParams, IppDeinterlacingMethod.None);
				}
			}
		}
		else if (frame is FullFrameDecoderBase)
		{
			// Here and in the next branch, two separate instances of one decoder type are created,
			// one per role.
			if ((frame is InterFrameFullDecoder) || (frame is FullBFrameDecoder))
			{
				return false;
			}

			decodingSystem = _decodersFactory.CreateFrameDecoder(
			FrameDecoderTypes.FFmpegHevc, videoParams, IppDeinterlacingMethod.None);
			frameProvidingWrapper = _decodersFactory.CreateFrameDecoder(
			FrameDecoderTypes.FFmpegHevc, videoParams, IppDeinterlacingMethod.None);
		}
		else if (frame is FfmpegFrameDecoderBase)
		{
			if (frame is PFrameDecoder)
			{
				return false;
			}

			decodingSystem = _decodersFactory.CreateFrameDecoder(
			FrameDecoderTypes.FFmpegMxPegDecoder, videoParams, IppDeinterlacingMethod.None);
			frameProvidingWrapper = _decodersFactory.CreateFrameDecoder(
			FrameDecoderTypes.FFmpegMxPegDecoder, videoParams, IppDeinterlacingMethod.None);
		}
		else
		{
			return false;
		}

		// A frame of none of these classes returns false, so no decoder is built for it.
		return true;
	}
}
