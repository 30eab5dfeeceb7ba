/*
 * Keeps a bounded, oldest-first history of ArchiveDbData frames plus a reset timestamp. Add drops
 * the oldest frame once the limit is reached, and Reset empties the history and sets the timestamp
 * one minute before the current UTC time.
 */
using System;
using System.Collections.Generic;

public class ArchiveDbDataHistory
{
    private readonly int _maxLength;
    private DateTime _lastResetTime;

    private readonly Queue<ArchiveDbData> _frames = new Queue<ArchiveDbData>(1024);

    public Queue<ArchiveDbData> Frames
    {
        get { return _frames; }
    }

    public ArchiveDbDataHistory(int maximumOldExtentsIpsLength)
    {
        _maxLength = maximumOldExtentsIpsLength;
    }

    public DateTime LastResetTime
    {
        get { return _lastResetTime; }
        set { _lastResetTime = value; }
    }

    public void Reset()
    {
        _lastResetTime = DateTime.UtcNow.AddMinutes(-1);
        _frames.Clear();
    }

    public void Add(ArchiveDbData data)
    {
        // Drops at most one frame per call: with a limit of 3 and frames A, B, C, adding D leaves
        // B, C, D.
        if (_frames.Count == _maxLength)
        {
            _frames.Dequeue();
        }

        _frames.Enqueue(data);
    }

    public int Count
    {
        get { return _frames.Count; }
    }
}
