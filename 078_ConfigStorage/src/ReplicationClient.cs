using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// One answer of the replication client: the next archive frame (with the frames it depends on), or no frame
/// when the archive has ended (IsCompleted) or the server stopped sending.
/// </summary>
internal interface IFrameResult
{
	FrameRef frame { get; }
}

internal class FrameResult : IFrameResult
{
	public FrameResult(FrameRef frame, bool? isCompleted)
	{
		this.frame = frame;
		IsCompleted = isCompleted;
	}

	public FrameRef frame { get; }

	public bool? IsCompleted { get; }
}

/// <summary>
/// Reads one channel's archive frame after frame from the server that records it (ChannelReplicator,
/// CheckArchiveProcessor): each RequestNextFrames answers once, on a pool thread, with the next frame
/// (FramesReceived), the end of the archive, or, when nothing comes in time, RequestFailed with no result.
/// </summary>
internal interface IReplicationClient : IDisposable
{
	void AddFramesReceivedHandler(Action<Guid, FrameResult> handler);

	void AddRequestFailedHandler(Action<Guid, FrameResult> handler);

	/// <summary>
	/// A start time (re)starts the reading there; null takes the next frame of the reading already started.
	/// rotatedFirst: forward; active: frames may be skipped; wait: with the sound.
	/// </summary>
	void RequestNextFrames(bool rotatedFirst, double speed, bool active, bool wait, int maxBufferedFrames,
		Guid sessionId, SearchTypes searchType, DateTime? startTime, bool forceOnlyI, bool forceOnlyIfromDb,
		bool oneVideoFrameOnly);

	/// <summary>
	/// RequestNextFrames waited on: the same arguments in its order (packetMode: forward, timeoutSec: the speed,
	/// dropAllFrames: active, getPreviousFrame: with the sound, fieldsPerSecond: the frames buffered, userSessionId,
	/// searchType, searchTime: the start, andOr/sensorDetecting: only I-frames (of the database), isMirror: one video
	/// frame only), the answer waited for timeoutMs; null when none came.
	/// </summary>
	IFrameResult GetNextFrames(bool packetMode, double timeoutSec, bool dropAllFrames, bool getPreviousFrame,
		int fieldsPerSecond, int timeoutMs, Guid userSessionId, SearchTypes searchType, DateTime? searchTime, bool andOr,
		bool sensorDetecting, bool isMirror);

	void Stop();
}

/// <summary>
/// The replication client over the archive frames receiver fabric: one receiver streams the channel's
/// archive from the start time on into a bounded queue, and each request takes the next message of it.
/// </summary>
internal class ReplicationClient : IReplicationClient
{
	private const int AnswerTimeoutMs = 60000;

	private readonly ArchiveFramesReceiverFabric _framesReceiverFabric;
	private readonly Guid _channelId;
	private readonly User _user;
	private readonly string _forceServerUrl;
	private readonly bool _disableOldArchive;
	private readonly object _sync = new object();
	private ArchiveFramesReceiverBase _receiver;
	private FramesQueue _frames;
	private Action<Guid, FrameResult> _framesReceived;
	private Action<Guid, FrameResult> _requestFailed;

	public ReplicationClient(ArchiveFramesReceiverFabric framesReceiverFabric, Guid channelId, User user,
		string forceServerUrl, bool disableOldArchive)
	{
		if (framesReceiverFabric == null)
			throw new ArgumentNullException("framesReceiverFabric");
		_framesReceiverFabric = framesReceiverFabric;
		_channelId = channelId;
		_user = user;
		_forceServerUrl = forceServerUrl;
		_disableOldArchive = disableOldArchive;
	}

	void IReplicationClient.AddFramesReceivedHandler(Action<Guid, FrameResult> handler)
	{
		_framesReceived += handler;
	}

	void IReplicationClient.AddRequestFailedHandler(Action<Guid, FrameResult> handler)
	{
		_requestFailed += handler;
	}

	void IReplicationClient.RequestNextFrames(bool rotatedFirst, double speed, bool active, bool wait,
		int maxBufferedFrames, Guid sessionId, SearchTypes searchType, DateTime? startTime, bool forceOnlyI,
		bool forceOnlyIfromDb, bool oneVideoFrameOnly)
	{
		FramesQueue frames = Request(rotatedFirst, speed, active, wait, maxBufferedFrames, sessionId, searchType,
			startTime, forceOnlyI, forceOnlyIfromDb, oneVideoFrameOnly);
		ThreadPool.QueueUserWorkItem(state => Answer(frames));
	}

	IFrameResult IReplicationClient.GetNextFrames(bool packetMode, double timeoutSec, bool dropAllFrames,
		bool getPreviousFrame, int fieldsPerSecond, int timeoutMs, Guid userSessionId, SearchTypes searchType,
		DateTime? searchTime, bool andOr, bool sensorDetecting, bool isMirror)
	{
		FramesQueue frames = Request(packetMode, timeoutSec, dropAllFrames, getPreviousFrame, fieldsPerSecond,
			userSessionId, searchType, searchTime, andOr, sensorDetecting, isMirror);
		return frames == null ? null : frames.Take(timeoutMs);
	}

	private FramesQueue Request(bool rotatedFirst, double speed, bool active, bool wait, int maxBufferedFrames,
		Guid sessionId, SearchTypes searchType, DateTime? startTime, bool forceOnlyI, bool forceOnlyIfromDb,
		bool oneVideoFrameOnly)
	{
		FramesQueue frames;
		lock (_sync)
		{
			if (startTime.HasValue)
			{
				StopReceiver();
				var link = new FrameLink(_channelId, startTime.Value, null);
				var receiverParams = new ArchiveFramesReceiverParams(Guid.NewGuid(), _channelId, link, wait ? link : null,
					sessionId == Guid.Empty ? Guid.NewGuid() : sessionId, rotatedFirst, speed, active, forceOnlyI,
					forceOnlyIfromDb, oneVideoFrameOnly, searchType, _disableOldArchive);
				_frames = new FramesQueue(maxBufferedFrames);
				_receiver = _framesReceiverFabric.GetFramesReceiver(receiverParams, _frames, maxBufferedFrames, _user, _forceServerUrl);
				_receiver.Run();
			}
			frames = _frames;
		}
		return frames;
	}

	void IReplicationClient.Stop()
	{
		lock (_sync)
			StopReceiver();
	}

	public void Dispose()
	{
		((IReplicationClient)this).Stop();
	}

	private void Answer(FramesQueue frames)
	{
		// With no reading started (no start time yet) or none answering in time, the request failed.
		FrameResult result = frames == null ? null : frames.Take(AnswerTimeoutMs);
		if (result == null)
			_requestFailed?.Invoke(_channelId, null);
		else
			_framesReceived?.Invoke(_channelId, result);
	}

	private void StopReceiver()
	{
		if (_receiver != null)
		{
			_receiver.Stop();
			_receiver = null;
		}
		if (_frames != null)
		{
			_frames.Close();
			_frames = null;
		}
	}

	/// <summary>
	/// What the receiver hands its messages to: each frame (a copy, the message is disposed after it is sent), then
	/// the end: completed when the archive ended, not completed when the receiver stopped otherwise.
	/// </summary>
	private sealed class FramesQueue : Gardalor.Archiving.FrameCallback
	{
		private readonly Queue<FrameResult> _results = new Queue<FrameResult>();
		private readonly int _capacity;
		private bool _ended;

		public FramesQueue(int capacity)
		{
			_capacity = Math.Max(1, capacity);
		}

		public void SendMessage(ArchiveFramesMessage message)
		{
			if (message.frame != null)
				Add(new FrameResult(message.frame.GetCopy(), null));
			else if (message.isEndOfData)
				End(true);
		}

		public void SetCompleted(bool completed)
		{
			End(completed);
		}

		public bool CanAcceptFrames()
		{
			lock (_results)
				return _results.Count < _capacity;
		}

		public FrameResult Take(int timeoutMs)
		{
			lock (_results)
			{
				var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
				while (_results.Count == 0)
				{
					var left = deadline - DateTime.UtcNow;
					if (left <= TimeSpan.Zero || !Monitor.Wait(_results, left))
						return null;
				}
				var result = _results.Peek();
				// The end stays in the queue, so every later request is answered with it too.
				if (result.frame != null)
					_results.Dequeue();
				return result;
			}
		}

		public void Close()
		{
			End(false);
		}

		private void Add(FrameResult result)
		{
			lock (_results)
			{
				if (_ended)
				{
					result.frame.Dispose();
					return;
				}
				_results.Enqueue(result);
				Monitor.PulseAll(_results);
			}
		}

		private void End(bool completed)
		{
			lock (_results)
			{
				if (_ended)
					return;
				_ended = true;
				_results.Enqueue(new FrameResult(null, completed));
				Monitor.PulseAll(_results);
			}
		}
	}
}
