/*
 * Decodes incoming frames once and hands the result to every registered consumer that accepts it.
 * Consumers join through GetFrameSource or GetFrameWriter, which add them to a consumer registry
 * and a frame pool under one lock, and they leave when the registry reports a released buffer,
 * which also raises SubscriptionRemoved. DecodeFrameAndDistribute prepares the frame and applies
 * subscriber parameters under the lock, decodes without it, then dispatches to a snapshot of
 * consumers and disposes the decoded frame. After a dispatch pass, pool cleanup drops troubled
 * subscribers and unused semaphores.
 */
using System;
using System.Linq;

using Gardalor;
using QuabeTec.DecodingSystem;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

public abstract class FrameDecoderBase3 : IDisposable, IFrameChannel
{
	/// <summary>
	/// Created on first use through Logger.
	/// </summary>
	private IMcLogger _logger;
	private readonly ConsumerRegistry _consumerRegistry;

	public abstract void EnqueueFrame(FrameRef frame);

	protected IMcLogger Logger
	{
		get
		{
			return _logger ?? (_logger = ErrorLog.GetLogger(@"DecodingSystem"));
		}
	}

	public event StreamSubscriptionHandler SubscriptionRemoved;

	/// <summary>
	/// Serialises registration, removal and the per-subscriber checks, but decoding and Dispatch
	/// run outside it.
	/// </summary>
	private readonly object _sync = new object();
	private readonly SubscriberPreferences _preferences = new SubscriberPreferences();
	private readonly FramePool _framePool = new FramePool();

	protected FrameDecoderBase3(ChannelStreamTypes streamType)
	{
		_consumerRegistry = new ConsumerRegistry(streamType);
		_consumerRegistry.FrameBufferReleased += OnFrameBufferReleased;
	}

	/// <summary>
	/// The consumer is removed under the lock, while the event is raised after the lock is
	/// released, so handlers run without holding _sync.
	/// </summary>
	private void OnFrameBufferReleased(ChannelStreamTypes streamType, Guid consumerId)
	{
		lock (_sync)
		{
			_consumerRegistry.RemoveConsumer(consumerId);
		}

		SubscriptionRemoved?.Invoke(streamType, consumerId);
	}

	public virtual void Dispose()
	{
		SubscriptionRemoved = null;
		_framePool.Dispose();
	}

	/// <summary>
	/// Counts registered consumers, not queued frames.
	/// </summary>
	public int GetQueueLength()
	{
		lock (_sync)
		{
			return _consumerRegistry.consumers.Count;
		}
	}

	public AsyncFrameDistributor GetFrameSource(ConsumerRequest request)
	{
		lock (_sync)
		{
			// Passes false here and true for writers; the result is cast with as, so a registry
			// object of another type gives null.
			var source = _consumerRegistry.RegisterConsumer(request, false) as AsyncFrameDistributor;
			var consumers = _consumerRegistry.consumers;
			// The pool receives the last entry of the consumer list together with the whole list.
			_framePool.AddSubscriber(consumers.Last(), consumers);
			return source;
		}
	}

	public DecodingSubscriberHandle GetFrameWriter(ConsumerRequest request)
	{
		lock (_sync)
		{
			var writer = _consumerRegistry.RegisterConsumer(request, true) as DecodingSubscriberHandle;
			var consumers = _consumerRegistry.consumers;
			_framePool.AddSubscriber(consumers.Last(), consumers);
			return writer;
		}
	}

	/// <summary>
	/// Декодирует переданный фрейм и раздаёт его подписчикам
	/// </summary>
	/// <param name="frameRef">Фрейм для декодирования</param>
	protected void DecodeFrameAndDistribute(FrameRef frameRef)
	{
		if (frameRef == null) throw new ArgumentNullException(@"frameRef");

		var decodedFrame = default(DecodedFrame);

		try
		{
			lock (_sync)
			{
				// With no consumers the frame is not decoded at all; the finally block still runs
				// with decodedFrame null.
				if (_consumerRegistry.consumers.Count < 1) return;

				_consumerRegistry.PrepareFrameBeforeDecode(frameRef);
				_preferences.ApplySubscribersParams(frameRef, _consumerRegistry.consumers);
			}

			var status = DecodeFrame(frameRef, out decodedFrame);

			// NeedLowQuality means nothing is dispatched for this frame.
			if (status != DecodedFrameStatus.NeedLowQuality)
				DistributeFrame(status, decodedFrame);
		}
		finally
		{
			// Runs after every Dispatch call has returned, or after a throw, so the decoded frame
			// is disposed exactly once here.
			if (decodedFrame != null)
				decodedFrame.Dispose();
		}
	}

	protected void ResetChannel()
	{
		lock (_sync)
		{
			_consumerRegistry.ResetBuffers();
		}
	}


	/// <summary>
	/// Раздать декодированный фрейм всем подписчикам
	/// </summary>
	/// <param name="status">Статус раздачи - было декодирование или нет</param>
	/// <param name="decodedFrame">Фрейм, который получился раздать</param>
	protected void DistributeFrame(DecodedFrameStatus status, DecodedFrame decodedFrame)
	{
		DecodingSubscriber[] sList;
		lock (_sync)
		{
			// A snapshot lets consumers be added or removed while frames are being dispatched; the
			// check below skips any removed in the meantime.
			sList = _consumerRegistry.consumers.ToArray();
		}

		try
		{
			foreach (var subInfo in sList)
			{
				lock (_sync)
				{
					if (!_consumerRegistry.consumers.Contains(subInfo)) continue;

					// Если фрейм есть, то пропускаем подписчиков, которым не подходит требуемый тип
					// или которые ещё не готовы его принять
					var vRequiredType = _preferences.GetVideoRequiredType(subInfo.Descriptor.SubInfo);

					// A null frame skips both filters and goes to every consumer still registered.
					if (decodedFrame != null)
					{
						// HasFlag needs all of the subscriber's bits: combined Video|Audio passes
						// a subscriber wanting Audio, while combined Audio skips one wanting
						// Video.
						if (!vRequiredType.HasFlag(subInfo.Descriptor.DecodingPreferences.VideoRequiredType)) continue;
						if (_framePool.IsWaitingForKeyFrame(subInfo.Descriptor.SubInfo)) continue;
					}
				}

				// Called outside the lock so a slow subscriber does not block registration.
				subInfo.Source.Dispatch(status, decodedFrame);
			}

			ClearDeadSubscribes();
		}
		catch (Exception ex)
		{
			// An exception ends the pass, so later subscribers in the snapshot get nothing, and it
			// is logged rather than rethrown.
			ErrorLog.ProcessException(ex, "figkgmglfgdl");
		}
	}


	/// <summary>
	/// Очистить старые подписки, чтобы не висели в памяти
	/// </summary>
	private void ClearDeadSubscribes()
	{
		// Without any semaphores in the pool there is nothing to clean up.
		if (_framePool.SemaphoreCount == 0) return;

		lock (_sync)
		{
			_framePool.ClearTroubled(_consumerRegistry.consumers);
		}
		_framePool.ClearUnusedSemaphores();
	}


	/// <summary>
	/// Декодирует переданный фрейм согласно параметрам подписки и подготавливает фрейм для раздачи.
	/// </summary>
	/// <param name="frameRef">Фрейм для декодирования</param>
	/// <param name="decodedFrame">Подготовленный к отправке фрейм</param>
	/// <returns>Status for transfer decoded frame</returns>
	private DecodedFrameStatus DecodeFrame(FrameRef frameRef, out DecodedFrame decodedFrame)
	{
		decodedFrame = null;
		var status = DecodedFrameStatus.CanNotDecode;
		try
		{
			// From here on a thrown exception returns Decoding rather than CanNotDecode, unless
			// BeDecoded was already reached.
			status = DecodedFrameStatus.Decoding;

			bool isDecode;
			var subInfo = _consumerRegistry.effectiveParams;
			// ret decides whether frames are actually decoded, and isDecode decides whether they
			// are converted at all.
			var ret = _preferences.IsShouldDecode(frameRef, subInfo.DecodingPreferences, out isDecode);

			if (isDecode)
			{
				// Dependencies are decoded in order and only the last one yields decodedFrame; a
				// break leaves status Decoding with a null frame, which is then dispatched as
				// null.
				for (int i = 0; i < frameRef.FrameWithDepends.Length; i++)
				{
					var rawFrame = frameRef.FrameWithDepends[i];

					var newFrame = _consumerRegistry.ConvertRawFrameToFrame(rawFrame, frameRef.SrcId, subInfo);
					if (newFrame == null)
					{
						Logger.LogError(
							$@"ConvertRawFrameToFrame: SeqId={rawFrame.Id.SeqId}, " +
							$@"NumInSeq={rawFrame.Id.NumInSeq}, Time={rawFrame.TimeStamp:o}, SrcId={frameRef.SrcId}");
						break;
					}

					if (ret)
					{
						try
						{
							// Full by default, Partly when the subscriber asks for audio only.
							FrameDecodings decodedStatus = FrameDecodings.Full;

							var preFrame = newFrame as DecodedFrameBase;
							var isShouldResize = preFrame is RealTimeFrameBase;
							var isShouldRestoreAudio = false;

							if (preFrame != null)
							{
								preFrame.SourceRequiredTypes = subInfo.DecodingPreferences.VideoRequiredType;
								if (preFrame.SourceRequiredTypes == VideoRequiredTypes.Audio)
									decodedStatus = FrameDecodings.Partly;

								var preferedVideoType = _preferences.GetVideoRequiredType();
								// When no subscriber wants audio, the audio bit is cleared for
								// decoding and restored afterwards for mixed requests, so
								// Video|Audio decodes as Video and then reads Video|Audio again.
								if (!preferedVideoType.HasFlag(VideoRequiredTypes.Audio))
								{
									if (preFrame.SourceRequiredTypes.HasFlag(VideoRequiredTypes.Audio) &&
										preFrame.SourceRequiredTypes != VideoRequiredTypes.Audio)
										isShouldRestoreAudio = true;

									preFrame.SourceRequiredTypes &= ~VideoRequiredTypes.Audio;
								}

								var videParams = subInfo.DecodingPreferences.PostDecodingParameters;
								if (videParams != null)
									preFrame.ColorMode = new FrameSize(videParams.ScaledWidth, videParams.ScaledHeight);
							}

							var isOk = newFrame.TryDecode(decodedStatus);

							if (isShouldRestoreAudio)
								preFrame.SourceRequiredTypes |= VideoRequiredTypes.Audio;
							// For real-time frames the subscriber's original type is put back in
							// every case.
							if (isShouldResize)
								preFrame.SourceRequiredTypes = subInfo.DecodingPreferences.VideoRequiredType;

							if (!isOk)
							{
								Logger.LogError(
									$@"newFrame.Decode: SeqId={rawFrame.Id.SeqId}, NumInSeq={rawFrame.Id.NumInSeq}, Time={rawFrame.TimeStamp:o}, SrcId={frameRef.SrcId}");
								
								break;
							}

							if (i == frameRef.FrameWithDepends.Length - 1)
							{
								status = DecodedFrameStatus.BeDecoded;

								// Добавляем владельца, чтобы фрейм остался у нас, пока идёт его раздача
								newFrame.AddConsumers(1);

								if (preFrame != null)
								{
									// The Image test comes first, so a resizable frame with Image
									// set always gets the extended wrapper, even when Audio or
									// Video bits are also set.
									var vType = preFrame.DecodedRequiredTypes;
									if (isShouldResize && vType.HasFlag(VideoRequiredTypes.Image))
										decodedFrame = new ExtendedDecodedFrame(preFrame);
									else if (vType == VideoRequiredTypes.Audio)
										decodedFrame = new PartialDecodedFrame(preFrame);
									else if (vType == VideoRequiredTypes.Video)
										decodedFrame = new ConvertedDecodedFrame(preFrame);
									else
										decodedFrame = new DefaultDecodedFrame(preFrame);

									if (decodedFrame is EventDecodedFrame)
										_framePool.SubscribeTrigerer(decodedFrame as EventDecodedFrame);
								}
								else
								{
									// Any other frame type leaves decodedFrame null even though
									// status is BeDecoded.
									var soundFrame = newFrame as Gardalor.Sound.SoundFrame;

									// На всякий случай
									if (soundFrame != null)
										decodedFrame = new SoundDecodedFrame(soundFrame);
								}
							}
						}
						finally
						{
							// Снимаем своё владение фреймом
							newFrame.DelConsumers(1);
						}
					}
					else
						newFrame.DelConsumers(1);
				}
				
			}

			// Overrides any earlier status so the caller skips distribution.
			if (!ret)
			{
				status = DecodedFrameStatus.NeedLowQuality;
				return status;
			}
		}
		catch (Exception ex)
		{
			// Такого быть не должно
			if (frameRef.FrameWrapper != null)
			{
				Logger.LogException(ex,
					$@"Unknown error: SeqId={frameRef.FrameWrapper.Id.SeqId}, " +
					$@"NumInSeq={frameRef.FrameWrapper.Id.NumInSeq}, Time={frameRef.FrameWrapper.TimeStamp:o}, SrcId={frameRef.SrcId}");
			}

			ErrorLog.ProcessException(ex, "fidkfdmgdllll");
			return status;
		}

		return status;
	}
}
