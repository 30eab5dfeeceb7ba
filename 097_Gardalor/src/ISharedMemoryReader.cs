/*
 * Reads decoding sessions from shared memory, either waiting or trying once.
 */
using System;

using System.Threading;

internal interface ISharedMemoryReader : IDisposable
{
    IDecodingSession Read(int timeout, CancellationToken cancellationToken);
    bool TryRead(out IDecodingSession session);
}
