using System;

/// <summary>
/// What the daemon connection opens for the server: it hands out the channel the server's
/// scheduled tasks run under (their owner context).
/// </summary>
public class FrameSource
{
	public FrameChannel GetChannel()
	{
		return new FrameChannel();
	}
}

/// <summary>
/// The owner context of the server's scheduled tasks. Closed once the server's start has set it
/// up, released when the server stops.
/// </summary>
public class FrameChannel
{
	private volatile bool _isClosed;
	private volatile bool _isReleased;

	public bool IsClosed
	{
		get { return _isClosed; }
	}

	public bool IsReleased
	{
		get { return _isReleased; }
	}

	public void Close()
	{
		_isClosed = true;
	}

	public void Release()
	{
		_isClosed = true;
		_isReleased = true;
	}
}
