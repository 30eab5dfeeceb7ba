/*
 * Frame source whose GetFrame returns an empty lock at once and whose Dispose does nothing.
 */
using Gardalor.Util;
using System;
using System.Collections.Concurrent;

class NullLockProvider : IDisposable, QuabeTec.DecodingServer.IFrameSource
{
    public void Dispose()
    {
    }

    public SharedMemoryLock GetFrame(int timeOutMs)
    {
        return SharedMemoryLock.Empty();
    }
}
