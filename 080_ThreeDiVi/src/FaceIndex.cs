/*
 * Owns one native face-index handle and exposes the SDK's save, load, compare and release calls on
 * it. Serialize has the SDK write into a managed array through SdkPinnedBuffer's Allocate
 * callback. FromBytes pins serialized bytes for the load and wraps the new handle. Dispose or the
 * finalizer releases the handle once and then zeroes it.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using FaceRecognition;
using FaceRecognition.Server.ThreeDiVi;

internal class FaceIndex : IDisposable, FaceRecognition.Common.IFaceIndex
{
    private IntPtr indexPtr;

    public FaceIndex(IntPtr unmanagedFaceIndexPtr)
    {
        // A zero handle is rejected, so FromBytes or a DetectedFace with a null index pointer
        // throws ArgumentException here.
        if (unmanagedFaceIndexPtr == IntPtr.Zero) throw new ArgumentException("unmanagedFaceIndexPtr");
        indexPtr = unmanagedFaceIndexPtr;
    }

    ~FaceIndex()
    {
        try
        {
            Dispose();
        }
        catch (Exception e)
        {
            // Exceptions are logged rather than rethrown, because an exception escaping a
            // finalizer terminates the process.
            LogManager.LogException(e, "~FaceIndex");
        }
    }

    public byte[] Serialize()
    {
        using (SdkPinnedBuffer p = new SdkPinnedBuffer())
        {
            // p.Allocate is passed as a callback that creates and pins a managed array of a
            // requested size; GetBytes then returns that array.
            uint rc = NativeMethods.ThreediviSaveIndex(indexPtr, p.Allocate);
            if (rc != 0) throw new ThreeDiViException(
                string.Format("Не удалось сохранить индекс ErrorCode:{0}", rc));

            return p.GetBytes();
        }
    }

    #region IDisposable Members

    public void Dispose()
    {
        // A zero handle marks the index as already released, so a second call returns without
        // calling native code again.
        if (indexPtr == IntPtr.Zero) return;
        NativeMethods.ThreediviRemoveIndex(indexPtr);
        indexPtr = IntPtr.Zero;
        GC.SuppressFinalize(this);
    }

    #endregion

    public static double ComputeDistance(FaceIndex first, FaceIndex second)
    {
        uint rc = NativeMethods.ThreediviCompareIndexes(first.indexPtr, second.indexPtr, out double distance);
        if (rc != 0) throw new ThreeDiViException(string.Format("Не удалось сравнить индексы ErrorCode:{0}", rc));
        return distance;
    }

    public static FaceIndex FromBytes(byte[] data)
    {
        IntPtr loadedPtr;
        // The data is pinned only for the duration of the load call and is unpinned before the
        // handle is wrapped.
        GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
        try
        {
            uint rc = NativeMethods.ThreediviLoadIndex(h.AddrOfPinnedObject(), data.Length, out loadedPtr);
            if (rc != 0) throw new ThreeDiViException(string.Format("Не удалось загрузить индекс ErrorCode:{0}", rc));
        }
        finally
        {
            h.Free();
        }
        return new FaceIndex(loadedPtr);
    }
}
