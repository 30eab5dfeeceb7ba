/*
 * Ties a shared-memory view to a NotifyEnd counter. Each lease, copy or slice adds one reference
 * when built and releases it on its first Dispose; later Dispose calls do nothing.
 */
using Gardalor;
using Gardalor.Util;
using System;
using System.Collections.Concurrent;

class MessageLease : IDisposable, IReferencedData, ISharedImage
{
    private readonly SharedMemoryAccessor _source;
    private readonly NotifyEnd _notifyEnd;
    private bool _disposed;
    public MessageLease(SharedMemoryAccessor source, NotifyEnd notifyEnd)
    {
        _source = source;
        _notifyEnd = notifyEnd;
        _notifyEnd.AddRef();
    }
    public void Dispose()
    {
        lock (this)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _notifyEnd.Release();
        }
    }

    public IReferencedData CreateReferencedCopy()
    {
        return new MessageLease(_source, _notifyEnd);
    }


    public RefCountedByteView GetPlaneData()
    {
        return _source.CreateView();
    }


    /// <summary>
    /// The slice shares the same NotifyEnd, so it holds the frame just like a plain copy.
    /// </summary>
    public ISharedImage CreateReferencedImage(int jpegOffset)
    {
        return new MessageLease(_source.Slice(jpegOffset), _notifyEnd);
    }
}
