/*
 * Base for streams that can change their frame source while running. SwitchTo only records a
 * pending source under a lock and raises a flag. The receive loop sees the flag and returns, and
 * the next TryConnectSource installs the pending source and connects it. After every receive and
 * every failed connect, the derived class is notified so it can request a switch.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using System.Threading;

public abstract class SourceSwitchingStreamBase : RealTimeStreamBase
{
	/// <summary>
	/// Volatile because RunReceiveLoop polls it without taking the lock.
	/// </summary>
	private volatile bool _switchRequested;

	private IFrameSource _currentSource;

	private IFrameSource _pendingSource;

	protected abstract void OnSourceUsed(IFrameSource source);

	protected abstract void OnSourceFailed(IFrameSource source);

	private readonly object _switchLock = new object();

	protected SourceSwitchingStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		_switchRequested = false;
	}

	protected override bool TryConnectSource()
	{
		lock (_switchLock)
		{
			if (_switchRequested)
			{
				_currentSource = _pendingSource;
				_pendingSource = null;
				_switchRequested = false;
			}
		}
		// The connect runs outside the lock, so a SwitchTo arriving during it takes effect on the
		// next connect.
		bool result = _currentSource.TryConnect();
		if (!result)
		{
			OnSourceFailed(_currentSource);
		}
		return result;
	}

	protected override void DisconnectSource()
	{
		_currentSource.LeaveMulticastGroup();
	}

	protected override void RunReceiveLoop()
	{
		while (!_switchRequested)
		{
			RawFrameWrapper rawFrameWrapper = _currentSource.ReceiveFrame();
			OnSourceUsed(_currentSource);
			
			// A null frame (timeout or undeserializable data) gets a 5 ms pause before the next
			// receive.
			if(rawFrameWrapper == null)
				Thread.Sleep(5);
			else if (rawFrameWrapper.IsVideoFrame()) 
				OnVideoFrameReceived((RawVideoFrame)rawFrameWrapper.Frame);
			else if (rawFrameWrapper.IsSoundFrame()) 
				OnSoundFrameReceived((RawSoundFrame)rawFrameWrapper.Frame);
		}
	}

	protected override string GetEndpointDescription()
	{
		return _currentSource.GetEndpointDescription();
	}

	protected void SwitchTo(IFrameSource source)
	{
		lock (_switchLock)
		{
			_pendingSource = source;
			_switchRequested = true;
		}
	}
}
