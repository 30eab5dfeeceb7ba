/*
 * Feeds frames from one of several IFrameSource objects and replaces the active source on request.
 * SetPendingSource records the next source under a lock and raises a volatile flag. ReceiveLoop
 * returns once it sees that flag, and the next ConnectActiveSource swaps the pending source in
 * before testing availability. A derived class must set a pending source before the first connect,
 * because the active source starts out null.
 */
namespace Gardalor.RealTimeFrameProviding
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Threading;
	using Gardalor.Bridge;
	using Gardalor.Core.Logging;
	using Gardalor.Frames.Sound;
	using Gardalor.Frames.Video;
	using Gardalor.Util;

	public abstract class StreamSourceSwitcherBase : StreamProviderBase
	{
		/// <summary>
		/// Volatile so that ReceiveLoop sees it without taking the lock.
		/// </summary>
		private volatile bool _switchPending;

		private IFrameSource _activeSource;

		private IFrameSource _pendingSource;

		private readonly object _switchLock = new object();

		protected StreamSourceSwitcherBase(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams)
		{
			_switchPending = false;
		}

		protected override bool ConnectActiveSource()
		{
			lock (_switchLock)
			{
				if (_switchPending)
				{
					_activeSource = _pendingSource;
					_pendingSource = null;
					_switchPending = false;
				}
			}
			// Availability is tested outside the lock, so a SetPendingSource made during this call
			// only takes effect on the next connect.
			bool result = _activeSource.IsAvailable();
			if (!result)
			{
				OnConnectFailed(_activeSource);
			}
			return result;
		}

		protected abstract void OnFrameReceived(IFrameSource p0);

		protected abstract void OnConnectFailed(IFrameSource p0);

		protected override void StopActiveSource()
		{
			_activeSource.Stop();
		}

		protected override void ReceiveLoop()
		{
			while (!_switchPending)
			{
				RawFrameWrapper rawFrameWrapper = _activeSource.ReceiveFrame();
				// Runs after every receive, including a null result, so derived checks still run
				// when no frame arrives.
				OnFrameReceived(_activeSource);
				if (rawFrameWrapper == null)
				{
					// Keeps the loop from spinning when the source returns nothing; frames that
					// are neither video nor sound are dropped.
					Thread.Sleep(5);
				}
				else if (rawFrameWrapper.IsVideoFrame())
				{
					OnVideoFrame((RawVideoFrame)rawFrameWrapper.Frame);
				}
				else if (rawFrameWrapper.IsSoundFrame())
				{
					OnSoundFrame((RawSoundFrame)rawFrameWrapper.Frame);
				}
			}
		}

		protected override string GetEndpointString()
		{
			return _activeSource.GetEndpointString();
		}

		protected void SetPendingSource(IFrameSource b)
		{
			lock (_switchLock)
			{
				_pendingSource = b;
				_switchPending = true;
			}
		}
	}
}
