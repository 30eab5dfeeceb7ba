/*
 * Presents a byte array to native ffmpeg code as a read-only, seekable input. It registers with
 * write flag 0, serves reads and seeks from a MemoryStream over the array, and throws on writes
 * and on GetDataBytes.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SymeZo.Hls.FFmpeg
{
    internal sealed class CustomMemoryReader : CustomIoBase
    {
        private readonly MemoryStream _memoryStream;

        private bool _disposed;

        public CustomMemoryReader(IntPtr factoryPtr, IHlsResult hlsReceiver, byte[] bytes, string name) : base(factoryPtr, hlsReceiver, 0, name)
        {
            // The stream wraps the caller's array without copying it, so its length is fixed at
            // the array's length and later changes to the array show up in reads.
            _memoryStream = new MemoryStream(bytes, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _memoryStream.Close();
                    _memoryStream.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        protected override int ReadPacket(IntPtr opaquePtr, IntPtr bufferPtr, int bufferSize)
        {
            // Capped by the array length, and returns 0 at the end.
            long count = Math.Min(bufferSize, _memoryStream.Length);
            byte[] buffer = new byte[count];

            int nRead = _memoryStream.Read(buffer, 0, Convert.ToInt32(count));
            if (nRead == 0)
            {
                return nRead;
            }

            if (nRead > 0)
            {
                Marshal.Copy(buffer, 0, bufferPtr, nRead);
                return nRead;
            }

            return -1;
        }

        protected override int WritePacket(IntPtr opaquePtr, IntPtr bufferPtr, int bufferSize)
        {
            // Any write request from native code throws, since this input only reads.
            throw new NotSupportedException();
        }

        protected override Int64 Seek(IntPtr opaquePtr, Int64 offset, int whence)
        {
            whence &= ~AvSeekForce;

            if (whence == AvSeekSize)
            {
                // A size request returns the array length without moving the position.
                return _memoryStream.Length;
            }

            return _memoryStream.Seek(offset, (SeekOrigin)whence);
        }

        public override byte[] GetDataBytes()
        {
            throw new NotSupportedException();
        }
    }
}
