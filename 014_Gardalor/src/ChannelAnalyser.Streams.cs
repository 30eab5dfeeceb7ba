using System;
using System.Collections.Generic;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.DecodingSystem;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The analyser's inputs as the real-time channel manager wires them to its channel: the archive queues of the
/// channel's main and alternative video (GetChannelStreams, also the channel's archive controller), the sound queue,
/// the event queue, the motion detector's decoded frames (MotionDetectionCollector, decoded as MotionDecodingRequest
/// asks) and the sound processor's decoded sound. The analyser's thread takes what comes in while it runs
/// (ProcessInputs): frames of the stream the channel archives and the channel's events are counted as the
/// analyser's own (the frames counted are recorded, ChannelAnalyser.Recording.cs), everything is released once taken; a halted or switched-off analyser releases what comes
/// without counting it. Stopping the analyser for good (Dispose) detaches its decoders, stops its analysts and releases
/// what is queued.
/// </summary>
internal partial class ChannelAnalyser
{
	private const int ArchiveQueueSize = 250;
	private const int SoundQueueSize = 250;
	private const int EventQueueSize = 1000;
	private const int InputWaitMs = 100;

	/// <summary>Frames a second the motion detector's stream is decoded at.</summary>
	private const int MotionDetectionFps = 5;

	private readonly ChannelStreams _channelStreams = new ChannelStreams();
	private readonly AnalyserFrameQueue _soundFrameQueue = new AnalyserFrameQueue(SoundQueueSize);
	private readonly DataQueue<CoreEvent> _eventQueue = new DataQueue<CoreEvent>(EventQueueSize) { IsAnalyserQueue = true };
	private readonly Guid _motionDetectionQueueId = Guid.NewGuid();
	private readonly VideoDecodingRequest _motionDecodingRequest = new VideoDecodingRequest(MotionDetectionFps);
	private readonly ChannelSoundProcessor _soundProcessor = new ChannelSoundProcessor();
	private volatile FrameDecoder _motionDetectionCollector;
	private long _archivedFrameCount;
	private long _soundFrameCount;
	private long _eventCount;
	private long _motionFrameCount;

	public ChannelStreams GetChannelStreams()
	{
		return _channelStreams;
	}

	public ChannelStreams GetArchiveController()
	{
		return _channelStreams;
	}

	public Guid MotionDetectionQueueId
	{
		get { return _motionDetectionQueueId; }
	}

	public VideoDecodingRequest MotionDecodingRequest
	{
		get { return _motionDecodingRequest; }
	}

	/// <summary>
	/// The motion detector's decoded frames; a decoder set again replaces (and disposes) the one before.
	/// </summary>
	public FrameDecoder MotionDetectionCollector
	{
		get { return _motionDetectionCollector; }
		set
		{
			var previous = Interlocked.Exchange(ref _motionDetectionCollector, value);
			if (previous != null && previous != value)
				previous.Dispose();
		}
	}

	public ChannelSoundProcessor SoundProcessor
	{
		get { return _soundProcessor; }
	}

	public IQueueWriter<FrameRef> SoundFrameQueue
	{
		get { return _soundFrameQueue; }
	}

	public IQueueWriter<CoreEvent> EventQueue
	{
		get { return _eventQueue; }
	}

	/// <summary>Frames of the archived stream the analyser has taken while analysing.</summary>
	public long ArchivedFrameCount
	{
		get { return Interlocked.Read(ref _archivedFrameCount); }
	}

	/// <summary>Sound frames the analyser has taken while analysing.</summary>
	public long SoundFrameCount
	{
		get { return Interlocked.Read(ref _soundFrameCount); }
	}

	/// <summary>Channel events the analyser has taken while analysing.</summary>
	public long EventCount
	{
		get { return Interlocked.Read(ref _eventCount); }
	}

	/// <summary>Decoded frames the motion detector's decoder has given the analyser while analysing.</summary>
	public long MotionFrameCount
	{
		get { return Interlocked.Read(ref _motionFrameCount); }
	}

	/// <summary>
	/// The decoding the request asks for goes into the subscriber's settings: the request's frame rate.
	/// </summary>
	public static void RegisterVideoRequest(IFrameSubscriber subscriber, VideoDecodingRequest request)
	{
		if (subscriber == null)
			throw new ArgumentNullException("subscriber");
		if (request == null)
			throw new ArgumentNullException("request");

		subscriber.DecodingSettings.DecodingFps = request.EstimatedSourceFrameRate;
	}

	private bool IsAnalysing
	{
		get { return !_isHalted && _analysisSwitch._analysisEnabled; }
	}

	private WaitHandle[] GetInputWaitHandles()
	{
		return new[]
		{
			(WaitHandle)_stopRequested,
			_channelStreams.MainArchVideoFrameQueue.GetWaitHandle(),
			_channelStreams.AltArchVideoFrameQueue.GetWaitHandle(),
			_soundFrameQueue.GetWaitHandle(),
			_eventQueue.GetWaitHandle()
		};
	}

	/// <summary>
	/// One pass of the analyser's thread over its inputs. Frames of the stream the channel does not archive now (both
	/// archive queues are attached where the archive stream may change) are released uncounted.
	/// </summary>
	private void ProcessInputs()
	{
		var analysing = IsAnalysing;
		var archivesAltStream = _channelDef != null && _channelDef.ArchiveStreamType == StreamTypes.AltStream;

		Interlocked.Add(ref _archivedFrameCount, TakeFrames(_channelStreams.MainArchVideoFrameQueue, analysing && !archivesAltStream));
		Interlocked.Add(ref _archivedFrameCount, TakeFrames(_channelStreams.AltArchVideoFrameQueue, analysing && archivesAltStream));
		Interlocked.Add(ref _soundFrameCount, TakeFrames(_soundFrameQueue, analysing));

		var events = _eventQueue.DequeueAll();
		if (events != null && analysing)
		{
			Interlocked.Add(ref _eventCount, events.Count);
			foreach (var coreEvent in events)
				RecordEvent(coreEvent);
		}

		var motionDetectionCollector = _motionDetectionCollector;
		if (motionDetectionCollector != null)
		{
			IDecodedFrame decodedFrame;
			while ((decodedFrame = motionDetectionCollector.DecodeNext(true)) != null)
			{
				if (analysing)
				{
					Interlocked.Increment(ref _motionFrameCount);
					AnalyseFrame(decodedFrame);
				}
				var disposable = decodedFrame as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
		}
	}

	private int TakeFrames(AnalyserFrameQueue queue, bool count)
	{
		var frames = queue.DequeueAll();
		if (frames == null)
			return 0;
		foreach (var frame in frames)
		{
			if (count)
				RecordFrame(frame);
			frame.Dispose();
		}
		return count ? frames.Count : 0;
	}

	/// <summary>
	/// Detaches the analyser's decoders and releases what its queues still hold; the queues take nothing more.
	/// </summary>
	private void ReleaseInputs()
	{
		MotionDetectionCollector = null;
		ReleaseAnalysts();
		ReleaseIndexators();
		_soundProcessor.Dispose();
		_channelStreams.MainArchVideoFrameQueue.Dispose();
		_channelStreams.AltArchVideoFrameQueue.Dispose();
		_soundFrameQueue.Dispose();
		_eventQueue.Dispose();
	}

	/// <summary>
	/// The archive queues of the channel's main and alternative video, each under the id it is attached to the
	/// channel by.
	/// </summary>
	internal sealed class ChannelStreams
	{
		/// <summary>The live channel these queues are the archive controller of; it says whether it records.</summary>
		public RealTimeCameraChannel Channel { get; set; }

		private readonly Guid _mainArchiveQueueId = Guid.NewGuid();
		private readonly Guid _altArchiveQueueId = Guid.NewGuid();
		private readonly AnalyserFrameQueue _mainArchVideoFrameQueue = new AnalyserFrameQueue(ArchiveQueueSize);
		private readonly AnalyserFrameQueue _altArchVideoFrameQueue = new AnalyserFrameQueue(ArchiveQueueSize);

		public Guid GetMainArchiveQueueId()
		{
			return _mainArchiveQueueId;
		}

		public Guid GetAltArchiveQueueId()
		{
			return _altArchiveQueueId;
		}

		public AnalyserFrameQueue MainArchVideoFrameQueue
		{
			get { return _mainArchVideoFrameQueue; }
		}

		public AnalyserFrameQueue AltArchVideoFrameQueue
		{
			get { return _altArchVideoFrameQueue; }
		}
	}

	/// <summary>
	/// How the motion detector's stream is decoded: at the frame rate the source is taken to have.
	/// </summary>
	internal sealed class VideoDecodingRequest
	{
		private readonly int _estimatedSourceFrameRate;

		public VideoDecodingRequest(int estimatedSourceFrameRate)
		{
			_estimatedSourceFrameRate = estimatedSourceFrameRate;
		}

		public int EstimatedSourceFrameRate
		{
			get { return _estimatedSourceFrameRate; }
		}
	}

	/// <summary>
	/// The analyser's sound side: takes the decoded sound of every distributor handed to it (the channel's main or
	/// alternative sound) and counts it; disposing it detaches it from its distributors and disposes them.
	/// </summary>
	internal sealed class ChannelSoundProcessor : IDisposable
	{
		private readonly Guid _id = Guid.NewGuid();
		private readonly List<DecodedAsyncDistributor> _frameHandlers = new List<DecodedAsyncDistributor>();
		private long _decodedFrameCount;
		private bool _isDisposed;

		public Guid Id
		{
			get { return _id; }
		}

		public long DecodedFrameCount
		{
			get { return Interlocked.Read(ref _decodedFrameCount); }
		}

		public void AddProcessingFrameHandler(DecodedAsyncDistributor frameHandler)
		{
			if (frameHandler == null)
				throw new ArgumentNullException("frameHandler");

			lock (_frameHandlers)
			{
				if (_isDisposed)
					throw new ObjectDisposedException(GetType().Name);
				_frameHandlers.Add(frameHandler);
			}
			frameHandler.AddFrameDecodedHandler(OnFrameDecoded);
		}

		private void OnFrameDecoded(DecodedFrameStatus status, IDecodedFrame frame)
		{
			if (frame != null)
				Interlocked.Increment(ref _decodedFrameCount);
		}

		public void Dispose()
		{
			List<DecodedAsyncDistributor> frameHandlers;
			lock (_frameHandlers)
			{
				if (_isDisposed)
					return;
				_isDisposed = true;
				frameHandlers = new List<DecodedAsyncDistributor>(_frameHandlers);
				_frameHandlers.Clear();
			}
			foreach (var frameHandler in frameHandlers)
			{
				frameHandler.RemoveFrameDecodedHandler(OnFrameDecoded);
				frameHandler.Dispose();
			}
		}
	}

	/// <summary>
	/// A bounded frame queue of the analyser: past its size the oldest frames are dropped, and every frame it drops
	/// or still holds when cleared is released.
	/// </summary>
	internal sealed class AnalyserFrameQueue : DataQueue<FrameRef>
	{
		public AnalyserFrameQueue(int maxItemsSize)
			: base(maxItemsSize)
		{
			IsAnalyserQueue = true;
		}

		protected override bool _Shrink()
		{
			var shrinked = false;
			while (Items.Count > MaxItemsSize)
			{
				Items.Dequeue().Dispose();
				shrinked = true;
			}
			return shrinked;
		}

		protected override void _Clear()
		{
			foreach (var frame in Items)
				frame.Dispose();
			Items.Clear();
		}
	}
}
