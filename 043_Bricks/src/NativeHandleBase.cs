/*
 * Holds a native handle for subclasses that implement CreateHandle. Dispose passes nativeHandle to
 * NativeProcessor.Dispose at most once, guarded by the disposed flag, then suppresses
 * finalization.
 */
using System;
using System.Windows;
using Gardalor;

public abstract class NativeHandleBase : IDisposable
{
    protected IntPtr nativeHandle = IntPtr.Zero;
    private bool disposed = false;

    protected abstract unsafe IntPtr CreateHandle(HandleCreationArgs* args);

    public void Dispose()
    {
        ReleaseNative(true);

        GC.SuppressFinalize(this);
    }

    protected NativeHandleBase()
    {
    }

    protected virtual void ReleaseNative(bool disposing)
    {
        if (disposed)
            return;

        // With disposing false, the flag is set but the handle is not passed on.
        if (disposing)
            NativeProcessor.Dispose(nativeHandle);

        disposed = true;
    }
}
