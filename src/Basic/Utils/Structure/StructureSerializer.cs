using System;
using System.Runtime.InteropServices;

namespace Basic.Utils.Structure
{
    /// <summary>
    /// Writes a packet header structure (sequential layout) into a byte buffer as the machine lays it out, as 006's
    /// binary protocol clients (DvripClient.cs's DvripClient) build their requests.
    /// </summary>
    public class StructureSerializer<T> where T : struct
    {
        public int UnmanagedSize
        {
            get { return Marshal.SizeOf(typeof(T)); }
        }

        /// <summary>
        /// Writes the structure at the buffer's start and returns the bytes written.
        /// </summary>
        public int Serialize(byte[] buffer, T value)
        {
            int size = UnmanagedSize;
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return size;
        }
    }

    /// <summary>
    /// Reads a packet header structure back from received bytes (the counterpart of StructureSerializer).
    /// </summary>
    public class StructureDeserializer<T> where T : struct
    {
        public int UnmanagedSize
        {
            get { return Marshal.SizeOf(typeof(T)); }
        }

        public T Deserialize(byte[] buffer)
        {
            return Deserialize(buffer, 0, UnmanagedSize);
        }

        /// <summary>
        /// Reads the structure from size bytes at offset; fewer bytes than the structure holds throw.
        /// </summary>
        public T Deserialize(byte[] buffer, int offset, int size)
        {
            if (size < UnmanagedSize || offset < 0 || offset + UnmanagedSize > buffer.Length)
            {
                throw new ArgumentOutOfRangeException("size");
            }
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
