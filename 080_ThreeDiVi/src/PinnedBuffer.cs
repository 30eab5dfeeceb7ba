/*
 * Holds a managed byte array pinned for native writes. Allocate replaces any previous array and
 * pin and returns the new address, and Dispose unpins the last array.
 */
using System;
using System.Runtime.InteropServices;

public class SdkPinnedBuffer : IDisposable
{
    private byte[] buffer = new byte[0];
    private GCHandle? handle;

    public IntPtr Allocate(int size)
    {
        buffer = new byte[size];

        // Frees the earlier pin before pinning the new array, so the old array is no longer held
        // in place.
        handle?.Free();

        handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        return handle.Value.AddrOfPinnedObject();
    }

    public byte[] GetBytes()
    {
        return buffer;
    }

    public void Dispose()
    {
        handle?.Free();
    }
}
