using System;
using System.Collections.Generic;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.ClientServer.Push
{
	/// <summary>
	/// Takes the frames of one or more streams of a channel into one queue, in the order they come: each attached
	/// stream feeds it under the multiplexer's own subscription, and Receive hands out what came since the last call.
	/// The frames handed out stay the multiplexer's: they are given back at the next Receive or on detach.
	/// </summary>
	public class ChannelStreamMultiplexer : IQueueWriter<FrameRef>
	{
		/// <summary>
		/// How long Receive waits for a frame before it returns an empty list, so its caller can see a stop.
		/// </summary>
		private const int ReceiveWaitMs = 500;

		private readonly Guid _subscriptionId = Guid.NewGuid();
		private readonly Queue<FrameRef> _frames = new Queue<FrameRef>();
		private List<FrameRef> _handedOut = new List<FrameRef>();

		public void AttachStream(RealTimeCameraChannel channel, ChannelStreamTypes streamType)
		{
			channel.AttachFrameQueue(streamType, _subscriptionId, this);
		}

		/// <summary>
		/// Detaches every stream of the channel and drops the frames not yet received.
		/// </summary>
		public void DetachStream(RealTimeCameraChannel channel)
		{
			channel.FullDetachFrameQueue(_subscriptionId);
			lock (_frames)
			{
				while (_frames.Count > 0)
					_frames.Dequeue().Dispose();
				ReleaseHandedOut();
				Monitor.PulseAll(_frames);
			}
		}

		/// <summary>
		/// The frames that came since the last call; waits for the first one a while, then returns none.
		/// </summary>
		public List<FrameRef> Receive()
		{
			lock (_frames)
			{
				ReleaseHandedOut();
				if (_frames.Count == 0)
					Monitor.Wait(_frames, ReceiveWaitMs);
				_handedOut = new List<FrameRef>(_frames);
				_frames.Clear();
				return _handedOut;
			}
		}

		private void ReleaseHandedOut()
		{
			foreach (var frame in _handedOut)
				frame.Dispose();
			_handedOut = new List<FrameRef>();
		}

		bool IQueueWriter<FrameRef>.IsDisposed
		{
			get { return false; }
		}

		void IQueueWriter<FrameRef>.Enqueue(FrameRef frame)
		{
			lock (_frames)
			{
				_frames.Enqueue(frame);
				Monitor.PulseAll(_frames);
			}
		}
	}
}
