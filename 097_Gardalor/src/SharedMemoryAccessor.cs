/*
 * Guards a shared memory region with a named event that acts as a lock. SharedMemoryHandle waits
 * on the event, resets it, and returns a SharedMemoryLock whose Dispose sets the event again,
 * letting the next waiter through. SharedMemoryAccessor takes such a lock, rejects the region when
 * its status byte is nonzero, and passes the lock to the view it returns. Slices share the source
 * and the status byte.
 */
using System;

using Gardalor.DecodingProviding;
using Gardalor.Util;

class SharedMemoryAccessor
{
    public RefCountedByteView CreateView()
    {
        SharedMemoryLock memoryLock;
        try
        {
            // Waits up to 30 000 ms. A timeout, including one caused by an already disposed
            // handle, becomes a SharedMemoryAccessException.
            memoryLock = _source.GetFrame(_timeout);
        }
        catch (TimeoutException)
        {
            throw new SharedMemoryAccessException("Не удалось получить токен на доступ к шаред мемори.");
        }

        // Если память закрыта - обломится.
        byte status = 0;
        // With no status pointer, status stays 0 and the check always passes.
        if (_statusPointer != IntPtr.Zero)
            status = MarshalUtil.ReadByte(_statusPointer);
        if (status != 0)
        {
            // Disposing sets the event again, so other callers are not left waiting until their
            // own timeout.
            memoryLock.Dispose();
            throw new SharedMemoryAccessException("Статус шаред мемори не равен нулю. Скорее всего память закрыта.");
        }

        return
            new RefCountedByteView(_pointer, _length, memoryLock);
    }

    public SharedMemoryAccessor(QuabeTec.DecodingServer.IFrameSource source, IntPtr pointer, int length, IntPtr statusPointer)
    {
        _source = source;
        _pointer = pointer;
        _length = length;
        _statusPointer = statusPointer;
    }

    public SharedMemoryAccessor Slice(int offset)
    {
        // Example: length 100 and offset 16 give an 84-byte region starting 16 bytes in, still
        // locked through the same source.
        return new SharedMemoryAccessor(
            _source,
            _pointer + offset,
            _length - offset,
            _statusPointer);
    }

    private readonly QuabeTec.DecodingServer.IFrameSource _source;
    private readonly IntPtr _pointer;
    private readonly int _length;
    private readonly IntPtr _statusPointer;
    private readonly int _timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds;
}

class SharedMemoryLock : IDisposable
{
    public static SharedMemoryLock Empty()
    {
        return new SharedMemoryLock(null);
    }

    public void AddRef()
    {
        System.Threading.Interlocked.Increment(ref _refCount);
    }

    public void Release()
    {
        // The count starts at 0, so one AddRef followed by one Release disposes the lock. A
        // Release with no AddRef gives −1 and does not dispose.
        if (System.Threading.Interlocked.Decrement(ref _refCount) == 0)
            Dispose();
    }

    public SharedMemoryLock(System.Threading.EventWaitHandle waitHandle)
    {
        _waitHandle = waitHandle;
    }

    public void Dispose()
    {
        lock (_syncRoot)
        {
            // A second Dispose throws, whether it comes directly or through Release.
            if (_disposed)
                throw new ObjectDisposedException("Разрушение уже разрушенного объекта.");
            _disposed = true;
            _waitHandle?.Set();
        }
    }

    private readonly object _syncRoot = new object();
    private readonly System.Threading.EventWaitHandle _waitHandle;
    private bool _disposed;
    private int _refCount; // Счетчик для единичного разрушения.
}

class SharedMemoryHandle : IDisposable, QuabeTec.DecodingServer.IFrameSource
{
    public SharedMemoryHandle(string name, QuabeTec.DecodingServer.Common.SharedMemory.SharedMemoryFileMode mode)
    {
        _waitHandle = mode == QuabeTec.DecodingServer.Common.SharedMemory.SharedMemoryFileMode.Create ? NamedEventHelper.CreateEventWaitHandle(name, true) : NamedEventHelper.OpenEventWaitHandle(name);
    }

    public SharedMemoryLock GetFrame(int timeout)
    {
        var acquired = default(bool);
        try
        {
            acquired = _waitHandle.WaitOne(timeout);
        }
        catch (ObjectDisposedException)
        {
            // A disposed handle is treated like a failed wait.
            acquired = false;
        }
        if (!acquired)
            throw new TimeoutException("Открытие объекта синхронизации.");
        // Returning the event to unsignaled makes later GetFrame calls wait until this lock's
        // Dispose sets it.
        _waitHandle.Reset();
        return
            new SharedMemoryLock(_waitHandle);
    }

    public void Dispose()
    {
        _waitHandle.Dispose();
    }

    private readonly System.Threading.EventWaitHandle _waitHandle;
}
