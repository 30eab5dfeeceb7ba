/*
 * Turns a channel's live or archived frames into RTP packets for an RTSP session. The constructor
 * starts a background thread that looks up the channel, starts a live or archive provider that
 * fills a frame queue, and then runs FramesLoop. That loop converts each frame, rebuilds the
 * stream's track list from H.264 key frames or MJPEG frames, packetizes the frame and hands the
 * result to the FrameArrived subscribers. The track list in _mediaSourceInfo is shared with
 * callers of ChannelState under _syncRoot. WaitForFrame lets a caller block until the first video
 * frame has described the tracks. Dispose stops the loop after its current dequeue returns, and
 * SessionEnded fires when the thread finishes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

using Gardalor;
using Gardalor.Config;
using Gardalor.Util;
using Gardalor.Queues;
using Gardalor.NewArchive;
using Gardalor.ClientServer.Rtsp.MediaSources;
using Gardalor.ClientServer.Rtsp.Utils;
using Gardalor.RealTimeFrameProviding;

using SecObjectId = System.Guid;

#pragma warning disable 420

internal class RtspFrameReceiver : IDisposable, IFrameHeaderReader
{
	/// <summary>
	/// Supplies the channel lookup, user authorization, MJPEG permission and channel descriptions
	/// used by the receiving thread.
	/// </summary>
	private readonly IChannelAccess _serverCore;
	private readonly IBytesMemoryManager _bytesMemoryManager;
	private readonly ArchiveFramesReceiverFabric _archiveReader;
	private readonly FrameDecodingService _frameDecodingService;
	/// <summary>
	/// Serves both as the dequeue wait and as the longest allowed gap between video frames, so one
	/// value governs both timeouts.
	/// </summary>
	private readonly int _receivingVideoFramesTimeoutMs;
	private volatile bool _disposed;
	/// <summary>
	/// Stays null until the receiving thread has found the channel, so ChannelState can return null
	/// before then.
	/// </summary>
	private RtspStreamParams _mediaSourceInfo;
	/// <summary>
	/// Separate RTP sequence counters for H.264, MJPEG and sound; the packetizers advance them by
	/// ref and ReadUShortField reports their current values.
	/// </summary>
	private ushort _sequenceNumber;
	private ushort _sequenceNumberForMjpeg;
	private ushort _sequenceNumberForSound;
	private Action<RtpPackedFrame> _framesReceived;
	/// <summary>
	/// Uses the standard 90 kHz RTP video clock; it is shared by H.264, MJPEG and ReadUIntHeader,
	/// so each call takes the next timestamp from the same sequence.
	/// </summary>
	private readonly RtpClock _deterministicTimestampCounter = new RtpClock(90000d);
	private readonly SequenceGenerator _deterministicTimestampCounterForSound = new SequenceGenerator();
	/// <summary>
	/// Signalled when a video frame has filled in the track list, and also on Dispose so that
	/// waiters are released.
	/// </summary>
	private readonly ManualResetEvent _frameReceivedEvent = new ManualResetEvent(false);
	private readonly object _syncRoot = new object();
	/// <summary>
	/// The channel's own sound setting at session start, compared later to detect a configuration
	/// change.
	/// </summary>
	private bool _channelSoundOn;

	public RtspFrameReceiver(RtspSourceParams mediaSourceCreationParameters, IChannelAccess serverCore, IBytesMemoryManager bytesMemoryManager,
		ArchiveFramesReceiverFabric archiveReader, FrameDecodingService frameDecodingService, int receivingVideoFramesTimeoutMs)
	{
		if (frameDecodingService == null)
			throw new ArgumentNullException("frameDecodingService");

		_serverCore = serverCore;
		_bytesMemoryManager = bytesMemoryManager;
		_archiveReader = archiveReader;
		_frameDecodingService = frameDecodingService;
		_receivingVideoFramesTimeoutMs = receivingVideoFramesTimeoutMs;

		// The thread runs in the background at below-normal priority. Its name gets an empty time
		// when StartTime is DateTime.MinValue, which the live case passes.
		new Thread(ReceivingFrames) { Name = string.Format("RtspSource: id={0},num={1},time={2}", mediaSourceCreationParameters.ChannelId, mediaSourceCreationParameters.ChannelNum, mediaSourceCreationParameters.StartTime == DateTime.MinValue ? "" : mediaSourceCreationParameters.StartTime.ToString("o")), IsBackground = true, Priority = ThreadPriority.BelowNormal }.Start(mediaSourceCreationParameters);
	}

	public event Action SessionEnded;

	/// <summary>
	/// Only sets flags and clears handlers. The loop sees _disposed after its current Dequeue
	/// returns, which can take up to the timeout.
	/// </summary>
	public void Dispose()
	{
		if (_disposed)
			return;

		_disposed = true;
		_frameReceivedEvent.Set();
		SessionEnded = null;
		_framesReceived = null;
	}

	/// <summary>
	/// Calling this takes a timestamp from the shared video clock, so the next packetized frame
	/// gets a later one.
	/// </summary>
	uint IFrameHeaderReader.ReadUIntHeader()
	{
		return _deterministicTimestampCounter.NextTimestamp();
	}

	event Action<RtpPackedFrame> IFrameHeaderReader.FrameArrived
	{
		add { AddPacketHandler(value); }
		remove { RemovePacketHandler(value); }
	}

	/// <summary>
	/// Sound is checked first, then MJPEG, so a track supporting several types reports the sound
	/// counter.
	/// </summary>
	ushort IFrameHeaderReader.ReadUShortField(TrackDescription track)
	{
		if (track.SupportsFrameType(RtpFrameTypes.G711U))
			return _sequenceNumberForSound;

		if (track.SupportsFrameType(RtpFrameTypes.Mjpeg))
			return _sequenceNumberForMjpeg;

		return _sequenceNumber;
	}

	public bool WaitForFrame(int timeoutMs)
	{
		return _frameReceivedEvent.WaitOne(timeoutMs);
	}

	/// <summary>
	/// Any exception ends the session. The inner finally still raises SessionEnded, and a
	/// TimeoutException is logged only at debug level.
	/// </summary>
	private void ReceivingFrames(object value)
	{
		try
		{
			var mediaSourceCreationParameters = (RtspSourceParams)value;

			try
			{
				IFrameSink mediaSourceProcessing;
				var frameQueue = new DependentAndSoundFrameQueue(150, 30);

				var channelDescription = RtspRequestValidator.FindChannel(mediaSourceCreationParameters, _serverCore);
				if (channelDescription == null)
					throw new RtspException("RtspSource->Not found Channel.");

				var channelId = channelDescription.Id;
				// Sound is sent only when both the channel and the request enable it; archive mode
				// also needs sound recording to be on.
				var hasSound = channelDescription.IsSoundOn && mediaSourceCreationParameters.IsSoundOn;
				_channelSoundOn = channelDescription.IsSoundOn;

				if (mediaSourceCreationParameters.IsArchiveMode) // Экспорт
				{
					if (!channelDescription.ArchiveEnabled)
						throw new RtspException("RtspSource->Archiving disabled.");

					hasSound = hasSound && channelDescription.IsSoundRecOn;
					var authorizedUser = _serverCore.TryGetAuthorizedUser(mediaSourceCreationParameters.Login, mediaSourceCreationParameters.Password);
					if (authorizedUser == null)
						throw new RtspException("RtspSource->Not found user.");

					var startParameters = new ArchiveFramesParams(channelId, mediaSourceCreationParameters.StartTime,
						authorizedUser, mediaSourceCreationParameters.Speed,
						mediaSourceCreationParameters.IsForward, hasSound, SearchTypes.All);
					mediaSourceProcessing = new ArchiveFramesProvider(_archiveReader, startParameters, frameQueue);
				}
				else // Live
				{
					var startParameters = new LiveFramesParams(channelId, hasSound, mediaSourceCreationParameters.StreamType);
					mediaSourceProcessing = new LiveFramesProvider(startParameters, frameQueue);
				}

				lock (_syncRoot)
					_mediaSourceInfo = new RtspStreamParams
					{
						ChannelId = channelId,
						IsArchive = mediaSourceCreationParameters.IsArchiveMode,
						StartTime = mediaSourceCreationParameters.StartTime,
						Speed = mediaSourceCreationParameters.Speed,
						IsSoundOn = hasSound,
						IsAudioEnabled = mediaSourceCreationParameters.IsForward,
						StreamType = mediaSourceCreationParameters.StreamType,
					};

				try
				{
					FramesLoop(frameQueue);
				}
				finally
				{
					// The empty using disposes the provider once the loop ends, whether it
					// returned or threw.
					using (mediaSourceProcessing)
					{ }
				}
			}
			finally
			{
				var handler = SessionEnded;
				if (handler != null)
					handler();
			}
		}
		catch (TimeoutException exception)
		{
			Logger.WriteExceptionDebug(exception, "Rtsp->MediaSource");
		}
		catch (Exception exception)
		{
			Logger.WriteExceptionInfo(exception, "Rtsp->MediaSource");
		}
	}

	private void FramesLoop(DependentAndSoundFrameQueue frameQueue)
	{
		using (var soundTranscoder = new SoundTranscoder(FrameEncodingFormats.Pcm16bitMonoSignedLeSampleRate11025Hz, _frameDecodingService))
		{
			var receivingFramesContext = new ReceivingContext(soundTranscoder);

			// A dequeue timeout or a missing-video timeout is not caught here, so it ends the
			// whole session. Errors in conversion or packetizing only skip the frame.
			while (!_disposed)
			{
				using (var frameRef = frameQueue.Dequeue(_receivingVideoFramesTimeoutMs))
				{
					// The flag is read again after the blocking dequeue so that a Dispose during
					// the wait exits quietly instead of raising the null-frame timeout.
					var exitThread = _disposed;
					if (exitThread)
						return;

					if (frameRef == null)
						throw new TimeoutException("RtspSource-> Dequeue Timeout");

					CheckReceivingVideoFramesTimeout(frameRef, receivingFramesContext);

					// The channel configuration is re-checked only when IsTimeElapsed reports that
					// the timeout interval has passed since lastFrameTick.
					if (TimeHelper.IsTimeElapsed(ref receivingFramesContext.lastFrameTick, _receivingVideoFramesTimeoutMs))
						CheckChannelConfiguration(_mediaSourceInfo);

					try
					{
						using (var convertedFrame = TryConvertFrame(frameRef, receivingFramesContext))
						{
							if (convertedFrame == null)
								continue;

							// Every frame is dropped until the first H.264 I-frame or allowed
							// MJPEG frame, so a session never starts on a dependent frame or on
							// sound alone.
							if (receivingFramesContext.waitingForKeyFrame)
								continue;

							// Must run before packetizing, because each packetizer returns null
							// when the track list lacks its track type.
							FillMediaSourceInfo(convertedFrame);

							using (var rtpDatagrams = TryPacketizeFrame(convertedFrame))
							{
								if (rtpDatagrams == null || rtpDatagrams.Count == 0)
									continue;

								using (var packetizedFrame = new RtpPackedFrame(DetermineRtpFrameTypes(convertedFrame), rtpDatagrams))
								{
									// Handlers run synchronously, and the packed frame and its
									// datagrams are disposed as soon as they return.
									var handler = _framesReceived;
									if (handler != null)
										handler(packetizedFrame);
								}
							}
						}
					}
					catch (RtspHuffmanCoeffsException)
					{
						// From now on MJPEG frames are re-encoded by the transcoder; nothing shown
						// resets this flag.
						receivingFramesContext.needsMjpegTranscode = true;
					}
					catch (Exception exception)
					{
						Logger.WriteExceptionInfo(exception, "Rtsp raw frames receiving->TryConvertFrame");
					}
				}
			}
		}
	}

	/// <summary>
	/// An H.264 I-frame whose SPS or PPS differs from the current track, or an MJPEG frame arriving
	/// without an MJPEG track, replaces the whole track list, with an audio track as trackID=1 when
	/// sound is on. Sound frames leave the list untouched.
	/// </summary>
	private void FillMediaSourceInfo(FrameRef fr)
	{
		if (fr.FrameWrapper.IsH264 && fr.FrameWrapper.IsIFrame)
		{
			var bytes = fr.FrameWrapper.GetAdditionalData();
			using (var referencedBytes = _bytesMemoryManager.CreateReferencedBytesFrom(bytes))
			using (var enumerableAnnexB = NalUnitSplitter.SplitNalUnits(referencedBytes, false))
			{
				var lstAnnexB = enumerableAnnexB.ToList();
				// The first two NAL units of the additional data are taken as SPS and PPS. With
				// fewer than two, the RtspException is caught and logged in FramesLoop and the
				// frame is dropped.
				if (lstAnnexB.Count < 2)
					throw new RtspException("RtspSource->Not found correct H.264 SPS PPS");

				lock (_syncRoot)
				{
					var sps = lstAnnexB[0];
					var pps = lstAnnexB[1];

					// Set before the comparison, so any H.264 key frame or MJPEG frame releases
					// WaitForFrame even when the tracks don't change.
					_frameReceivedEvent.Set();

					var h264I = _mediaSourceInfo.Tracks.Find(track => track.SupportsFrameType(RtpFrameTypes.H264I)) as H264TrackDescription;
					if (h264I == null ||
						!BytesHelper.AreEqual(h264I.SpsBytes, sps) ||
						!BytesHelper.AreEqual(h264I.PpsBytes, pps))
					{
						_mediaSourceInfo.Tracks.Clear();
						_mediaSourceInfo.Tracks.Add(new H264TrackDescription("trackID=0", sps, pps));

						if (_mediaSourceInfo.IsSoundOn)
							_mediaSourceInfo.Tracks.Add(new AudioTrackDescription("trackID=1"));
					}
				}
			}
		}
		else
			if (fr.FrameWrapper.IsMjpeg())
		{
			lock (_syncRoot)
			{
				_frameReceivedEvent.Set();
				if (_mediaSourceInfo.Tracks.Find(track => track.SupportsFrameType(RtpFrameTypes.Mjpeg)) != null)
					return;

				_mediaSourceInfo.Tracks.Clear();
				_mediaSourceInfo.Tracks.Add(new JpegTrackDescription("trackID=0"));

				if (_mediaSourceInfo.IsSoundOn)
					_mediaSourceInfo.Tracks.Add(new AudioTrackDescription("trackID=1"));
			}
		}
	}

	/// <summary>
	/// Frames of any other kind return null and are skipped by the loop.
	/// </summary>
	private ReferencedList<RtpPacket> TryPacketizeFrame(FrameRef convertedFrame)
	{
		if (convertedFrame.FrameWrapper.IsH264)
			return TryPacketizeH264(convertedFrame);
		if (convertedFrame.FrameWrapper.IsMjpeg())
			return TryPacketizeMjpeg(convertedFrame);
		if (convertedFrame.FrameWrapper.IsSoundFrame)
			return TryPacketizeG711U(convertedFrame);

		return null;
	}

	private ReferencedList<RtpPacket> TryPacketizeH264(FrameRef frameRef)
	{
		using (var annexB = NalUnitSplitter.SplitNalUnits(frameRef.FrameWrapper.Frame.UndecodedRefData, true))
		{
			if (_mediaSourceInfo.Tracks.FirstOrDefault(track => track.SupportsFrameType(RtpFrameTypes.H264I)) == null)
				return null;

			// One timestamp covers every NAL unit of the frame, while each fragment advances
			// _sequenceNumber.
			var timestamp = _deterministicTimestampCounter.NextTimestamp();
			using (var rtpDatagramsList = new ReferencedList<RtpPacket>())
			{
				foreach (var referencedBytes in annexB)
					using (var datagrams = NalFragmenter.FragmentNal(
						_bytesMemoryManager, referencedBytes, ref _sequenceNumber, timestamp, 1440))
						foreach (var datagram in datagrams)
							rtpDatagramsList.Add(datagram);

				// A copy is returned because the local list is disposed when the using block
				// exits.
				return rtpDatagramsList.CreateReferencedListCopy();
			}
		}
	}

	private ReferencedList<RtpPacket> TryPacketizeMjpeg(FrameRef frameRef)
	{
		var undecodedFrame = frameRef.FrameWrapper.Frame.UndecodedRefData;
		if (_mediaSourceInfo.Tracks.FirstOrDefault(track => track.SupportsFrameType(RtpFrameTypes.Mjpeg)) == null)
			return null;

		// MJPEG is packetized only while the server allows it, even if an MJPEG track exists.
		if (!_serverCore.IsMjpegAllowed())
			return null;

		var timestamp = _deterministicTimestampCounter.NextTimestamp();
		using (var rtpDatagramsList = new ReferencedList<RtpPacket>())
		{
			using (var datagrams = MjpegPacketizer.Packetize(_bytesMemoryManager, undecodedFrame, ref _sequenceNumberForMjpeg, timestamp, 255u, 255, 1440))
				foreach (var datagram in datagrams)
					rtpDatagramsList.Add(datagram);

			return rtpDatagramsList.CreateReferencedListCopy();
		}
	}

	private ReferencedList<RtpPacket> TryPacketizeG711U(FrameRef frameRef)
	{
		if (_mediaSourceInfo.Tracks.FirstOrDefault(track => track.SupportsFrameType(RtpFrameTypes.G711U)) == null)
			return null;

		var undecodedFrame = frameRef.FrameWrapper.Frame.UndecodedRefData;

		// The sound timestamp comes from its own generator, which is stepped by the frame's byte
		// length rather than by the 90 kHz video clock.
		var timestamp = _deterministicTimestampCounterForSound.NextSequence(undecodedFrame.Length);
		using (var rtpDatagramsList = new ReferencedList<RtpPacket>())
		{
			using (var datagrams = RtpPacketizer.Packetize(undecodedFrame, ref _sequenceNumberForSound, timestamp, 1440))
				foreach (var datagram in datagrams)
					rtpDatagramsList.Add(datagram);

			return rtpDatagramsList.CreateReferencedListCopy();
		}
	}

	/// <summary>
	/// Throws when only non-video frames have arrived for longer than the timeout. With a 5000 ms
	/// timeout, a video frame at tick 1000 and a sound frame at tick 7000 give 6000 &gt; 5000, so
	/// it throws. A stored time above the current tick, as after TickCount wraps, just resets the
	/// mark.
	/// </summary>
	private void CheckReceivingVideoFramesTimeout(FrameRef fr, ReceivingContext receivingFramesContext)
	{
		var currentRef = System.Environment.TickCount;
		if (fr.FrameWrapper.IsVideoFrame() || receivingFramesContext.lastVideoFrameTime > currentRef)
		{
			receivingFramesContext.lastVideoFrameTime = currentRef;
			return;
		}
		if (currentRef - receivingFramesContext.lastVideoFrameTime > _receivingVideoFramesTimeoutMs)
			throw new RtspException("RtspSource->No Video frames timeout");
	}

	/// <summary>
	/// Archive sessions are never re-checked. A live session ends if its channel is gone or its
	/// sound setting has flipped since the session started.
	/// </summary>
	private void CheckChannelConfiguration(RtspStreamParams mediaSourceInfo)
	{
		if (mediaSourceInfo.IsArchive)
			return;

		var channelDescription = _serverCore.GetChannelDescription(mediaSourceInfo.ChannelId);
		if (channelDescription == null || _channelSoundOn != channelDescription.IsSoundOn)
			throw new RtspException("MediaSource->Channel configuration changed.");
	}

	/// <summary>
	/// Returns a new frame for the caller to dispose, or null to drop it. An H.264 I-frame or
	/// allowed MJPEG frame clears the key-frame wait. A frame that matches no case, such as an
	/// H.264 P-frame or disallowed MJPEG, is copied unchanged.
	/// </summary>
	private FrameRef TryConvertFrame(FrameRef fr, ReceivingContext receivingFramesContext)
	{
		if (fr.FrameWrapper.IsH264 && fr.FrameWrapper.IsIFrame)
		{
			receivingFramesContext.waitingForKeyFrame = false;
			return fr.GetCopy();
		}

		if (fr.FrameWrapper.IsMjpeg() && _serverCore.IsMjpegAllowed())
		{
			receivingFramesContext.waitingForKeyFrame = false;
			if (receivingFramesContext.needsMjpegTranscode)
			{
				// Засор очереди преобразованиями в случае битого кадра может привести к 100% загрузке CPU
				if (TimeHelper.IsTimeElapsed(ref receivingFramesContext.lastTranscodeTime, 450d))
					return MjpegTranscoder.TranscodeMjpeg(fr);

				return null;
			}

			return fr.GetCopy();
		}

		if (fr.FrameWrapper.IsSoundFrame)
		{
			try
			{
				return receivingFramesContext.soundTranscoder.CreateConvertedFrame(fr);
			}
			catch (Exception exception)
			{
				var currentRef = System.Environment.TickCount;
				var elapsedTime = currentRef - receivingFramesContext.lastSoundErrorTime;
				// Transcoding errors are logged at most once per 10 seconds. A negative
				// difference, after TickCount wraps, also logs and restarts the interval.
				if (elapsedTime > 10000 || elapsedTime < 0)
				{
					receivingFramesContext.lastSoundErrorTime = System.Environment.TickCount;
					Logger.WriteExceptionInfo(exception, "RtspSource->SoundTranscoding");
				}
			}
			return null;
		}

		return fr.GetCopy();
	}

	/// <summary>
	/// Any frame that is neither H.264 nor MJPEG is labelled G711U.
	/// </summary>
	private static RtpFrameTypes DetermineRtpFrameTypes(FrameRef convertedFrame)
	{
		var rtpFrameTypes = RtpFrameTypes.G711U;

		if (convertedFrame.FrameWrapper.IsH264)
			rtpFrameTypes = convertedFrame.FrameWrapper.IsIFrame ? RtpFrameTypes.H264I : RtpFrameTypes.H264Pbe;

		if (convertedFrame.FrameWrapper.IsMjpeg())
			rtpFrameTypes = RtpFrameTypes.Mjpeg;

		return rtpFrameTypes;
	}

	/// <summary>
	/// Lock-free subscribe: if another thread changed the delegate between the read and the
	/// CompareExchange, the loop retries with the newer value.
	/// </summary>
	public void AddPacketHandler(Action<RtpPackedFrame> handler)
	{
		var current = _framesReceived;
		Action<RtpPackedFrame> observed;
		do
		{
			observed = current;
			var combined = (Action<RtpPackedFrame>)Delegate.Combine(observed, handler);
			current = Interlocked.CompareExchange(ref _framesReceived, combined, observed);
		}
		while (current != observed);
	}

	/// <summary>
	/// Same compare-and-swap retry as AddPacketHandler, using Delegate.Remove.
	/// </summary>
	public void RemovePacketHandler(Action<RtpPackedFrame> handler)
	{
		var current = _framesReceived;
		Action<RtpPackedFrame> observed;
		do
		{
			observed = current;
			var reduced = (Action<RtpPackedFrame>)Delegate.Remove(observed, handler);
			current = Interlocked.CompareExchange(ref _framesReceived, reduced, observed);
		}
		while (current != observed);
	}

	public RtspStreamParams ChannelState
	{
		get
		{
			lock (_syncRoot)
			{
				// Checked inside the lock, so a disposed receiver never hands out its stream
				// parameters.
				if (_disposed)
					throw new ObjectDisposedException("Rtsp dggdfdlgdfg");

				return _mediaSourceInfo;
			}
		}
	}

	/// <summary>
	/// Per-loop state used only by the receiving thread, so it needs no locking.
	/// </summary>
	private class ReceivingContext
	{
		public readonly SoundTranscoder soundTranscoder;
		public bool needsMjpegTranscode;
		public int lastSoundErrorTime;
		public int lastTranscodeTime;
		public int lastVideoFrameTime = System.Environment.TickCount;
		public int lastFrameTick = System.Environment.TickCount;
		/// <summary>
		/// Starts true so that output waits for the first key frame.
		/// </summary>
		public bool waitingForKeyFrame = true;

		public ReceivingContext(SoundTranscoder mediaSourceSoundTranscoder)
		{
			if (mediaSourceSoundTranscoder == null)
				throw new ArgumentNullException("soundTranscoder");

			soundTranscoder = mediaSourceSoundTranscoder;
		}
	}
}
