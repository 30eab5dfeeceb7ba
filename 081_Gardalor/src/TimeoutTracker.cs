/*
 * Stores the Environment.TickCount of the last Touch and asks TimeoutHelper whether 2000 ms have
 * run out since it; before any Touch the stored tick is 0. Identifier holds a frame id that
 * SetIdentifier replaces.
 */
using System;

internal sealed class TimeoutTracker
{
    private const Int32 TimeoutMs = 2000;
    private Int32 _lastTouchTick;
    private Guid _identifier;

    public TimeoutTracker(Guid safeFrameId) => Identifier = safeFrameId;

    public Guid Identifier
    {
        get => _identifier;
        private set => _identifier = value;
    }

    public Boolean IsTimedOut() =>
        TimeoutHelper.IsTimeout(_lastTouchTick, TimeoutMs);

    public void Touch() => _lastTouchTick = Environment.TickCount;

    public void SetIdentifier(Guid safeFrameId) => Identifier = safeFrameId;
}
