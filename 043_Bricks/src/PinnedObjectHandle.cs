/*
 * Pins an object for as long as this handle lives and exposes its address. Dispose frees the pin
 * and zeroes Address, so any later Dispose call does nothing.
 */
using System.Runtime.InteropServices;

internal class PinnedObjectHandle : System.IDisposable {
    private readonly GCHandle handle;
    private nint address;
    internal PinnedObjectHandle(object inData) {
        this.handle = GCHandle.Alloc(inData, GCHandleType.Pinned);
        this.Address = this.handle.AddrOfPinnedObject();
    }
    internal nint Address { get => this.address; private set => this.address = value; }

    public void Dispose() {
        if (this.Address == System.IntPtr.Zero) {
            return;
        }
        this.handle.Free();
        this.Address = System.IntPtr.Zero;
    }
}
