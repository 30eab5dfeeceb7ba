/*
 * Hands out a Guid that is replaced after a lifetime in hours, after maxUses IncrementUsage calls,
 * or on request; PeekId returns it without any check.
 */
using System;

internal class RotatingSessionId
{
	private readonly long _lifetimeMs;

	private readonly int _maxUses;

	private int _useCount;

	private Guid _currentId;

	private int _startTick = -1;

	public RotatingSessionId(int lifetimeHours, int maxUses)
	{
		_lifetimeMs = lifetimeHours * 1000L * 60L * 60L;
		_maxUses = maxUses;
		_currentId = Guid.NewGuid();
	}

	public void IncrementUsage()
	{
		_useCount++;
	}

	public Guid GetId(bool forceNew)
	{
		// The lifetime clock starts on the first GetId, not at construction.
		if (_startTick == -1)
		{
			_startTick = Environment.TickCount;
		}
		if ((TimeoutChecks.IsTimedOut(_startTick, (double)_lifetimeMs) || _useCount >= _maxUses) | forceNew)
		{
			_currentId = Guid.NewGuid();
			_startTick = Environment.TickCount;
			_useCount = 0;
		}
		return _currentId;
	}

	public Guid PeekId()
	{
		return _currentId;
	}
}
