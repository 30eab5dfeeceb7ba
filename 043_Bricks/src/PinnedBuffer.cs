/*
 * Pins an object on construction so its address stays fixed for native code until Dispose frees
 * the handle; a second Dispose does nothing because the address has been zeroed.
 */
using System;
using System.Runtime.InteropServices;


internal class PinnedBuffer : IDisposable
{
    internal PinnedBuffer(object obj)
    {
        pinHandle = GCHandle.Alloc(obj, GCHandleType.Pinned);
        address = pinHandle.AddrOfPinnedObject();
    }
    internal IntPtr Address
    {
        get { return address; }
    }
    public void Dispose()
    {
        if (address != IntPtr.Zero)
        {
            pinHandle.Free();
            address = IntPtr.Zero;
        }
    }

    #region fields
    GCHandle pinHandle;
    IntPtr address;
    #endregion
}
