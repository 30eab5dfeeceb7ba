using System;
using System.Threading;

/// <summary>
/// Hands on the archive's frames (ArchiveSubStream4) at the playback speed: each frame after the time its timestamp
/// lies after the previous one's, divided by the speed; a wait is at most one second (a gap between two record files
/// is not waited out).
/// </summary>
internal class FramePacer
{
    private static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(1);
    private readonly double _speed;
    private readonly Action<Gardalor.Frames.Video.RawVideoFrame> _deliverFrame;
    private DateTime? _lastTimeStamp;

    public FramePacer(double speed, Action<Gardalor.Frames.Video.RawVideoFrame> deliverFrame)
    {
        _speed = speed;
        _deliverFrame = deliverFrame;
    }

    public void EnqueueFrame(Gardalor.Frames.Video.RawVideoFrame frame)
    {
        if (_lastTimeStamp.HasValue && _speed > 0)
        {
            var wait = TimeSpan.FromTicks((long)((frame.TimeStamp - _lastTimeStamp.Value).Ticks / _speed));
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait < MaxWait ? wait : MaxWait);
        }
        _lastTimeStamp = frame.TimeStamp;
        _deliverFrame(frame);
    }
}
