/*
 * Disposable frame reader that reads one frame with a status and seeks by time.
 */
using System;
using Basic.Parsing.ContentLevel;

public interface IFrameReader : IDisposable
{
    ReadFrameStatus ReadFrame(out FrameData frame);
    void SeekTo(TimeSpan position);
}
