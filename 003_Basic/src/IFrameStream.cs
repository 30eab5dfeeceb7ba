/*
 * Disposable source that reads frames with a status and can wait for one.
 */
using System;
using Basic.Parsing.ContentLevel;

public interface IFrameStream : IDisposable
{
    ReadFrameStatus ReadFrame(out Frame frame);

    void WaitForFrame(TimeSpan timeout);
}
