using System;

/// <summary>
/// This class provides bridge to C++ memory data.
/// Base for all bridged classes.
/// </summary>
public abstract class NativeHandleHolder : IDisposable
{
    protected IntPtr NativeHandle;


    bool disposed = false;
    protected abstract unsafe IntPtr CreateNativeInstance(RawValue* options);

    public void Dispose()
    {
        // Called with true so the native instance is released on explicit disposal.
        ReleaseNative(true);
        // Nothing remains for a finalizer to do once disposal has run.
        GC.SuppressFinalize(this);
    }

    protected virtual void ReleaseNative(bool disposing)
    {
        // The flag makes repeated Dispose calls release the native handle only once.
        if (!this.disposed)
        {
            if (disposing)
            {
                NativeInvokers.Dispose(NativeHandle);
            }

            this.disposed = true;
        }
    }
}
