using System;
using System.Runtime.InteropServices;

namespace Basic.Utils.Structure
{
    /// <summary>Reads a fixed-layout struct from a byte array (the DVRIP headers of MideDor.6.cs/VideoStreamProtocols.cs).</summary>
    public class StructureDeserializer<T> where T : struct
    {
        public int UnmanagedSize { get; } = Marshal.SizeOf(typeof(T));

        public T Deserialize(byte[] data)
        {
            return Deserialize(data, 0, UnmanagedSize);
        }

        public T Deserialize(byte[] data, int offset, int size)
        {
            if (size < UnmanagedSize || offset < 0 || offset + UnmanagedSize > data.Length)
                throw new ArgumentOutOfRangeException(nameof(size));
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, typeof(T)); }
            finally { handle.Free(); }
        }
    }

    /// <summary>Writes a fixed-layout struct into a byte array; returns the bytes written.</summary>
    public class StructureSerializer<T> where T : struct
    {
        public int UnmanagedSize { get; } = Marshal.SizeOf(typeof(T));

        public int Serialize(byte[] buffer, T value)
        {
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try { Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false); }
            finally { handle.Free(); }
            return UnmanagedSize;
        }
    }
}
