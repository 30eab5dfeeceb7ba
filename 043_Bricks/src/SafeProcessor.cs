/*
 * Ties a native handle's lifetime to IDisposable: Dispose frees the handle through
 * NativeDetector.Dispose at most once, guarded by the disposed flag. NativeDetector declares the
 * native calls that act on such a handle, from processing and updating to releasing results and
 * the handle itself.
 */
using Analysis.Bricks;
using System;
using System.Runtime.InteropServices;


public abstract class NativeHandleBase : IDisposable
{
    public void Dispose()
    {
        ReleaseHandle(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Subclasses build the native object from an options pointer and return its handle.
    /// </summary>
    protected abstract unsafe IntPtr CreateHandle(IntWrapper* opt);

    #region fields
    protected IntPtr handle;
    bool disposed;
    #endregion

    #region protected methods
    protected NativeHandleBase() { }
    #endregion

    #region private methods
    protected virtual void ReleaseHandle(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        // With disposing false, the flag is set but the native handle is left alone.
        if (disposing)
        {
            NativeDetector.Dispose(this.handle);
        }

        this.disposed = true;
    }
    #endregion
}


public class NativeDetector
{
    public const string LibraryName = "Bricks.Invokators32.dll";

    [DllImport(LibraryName, EntryPoint = "Process", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern void Process(IntPtr h, HeaderRef* sdata, SafeSODOptionsData* sopt);

    [DllImport(LibraryName, EntryPoint = "DisposeResult", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern void DisposeResult(IntPtr h, SafeSODOptionsData* sopt);

    [DllImport(LibraryName, EntryPoint = "Update", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern UpdateState Update(IntPtr h, BaseRef* img);

    [DllImport(LibraryName, EntryPoint = "GetUpdateResult", CallingConvention = CallingConvention.Cdecl)]
    public static unsafe extern void GetUpdateResult(IntPtr h, IdWrapper* sopt);

    [DllImport(LibraryName, EntryPoint = "Dispose", CallingConvention = CallingConvention.Cdecl)]
    public static extern void Dispose(IntPtr h);
}
