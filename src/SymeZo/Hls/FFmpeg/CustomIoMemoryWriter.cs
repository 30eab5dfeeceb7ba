/*
 * Collects everything that native ffmpeg code writes into a growable MemoryStream, so an output
 * file ends up in memory. It always registers with write flag 1, and reads and seeks act on the
 * same stream. GetDataBytes and GetBytes both return a copy of its whole contents, which
 * CustomIoFabric takes when the native side closes the object.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SymeZo.Hls.FFmpeg.Interop;

namespace SymeZo.Hls.FFmpeg
{
    internal sealed class CustomIoMemoryWriter : CustomIoBase
    {
        private readonly IoType _iotype;
        private readonly MemoryStream _memoryStream;
        private bool _disposed;

        public CustomIoMemoryWriter(IntPtr factoryPtr, IHlsResult hlsReceiver, string name,IoType iotype)
            : base(factoryPtr, hlsReceiver, 1, name)
        {
            _iotype = iotype;
            // The stream is created only after the base constructor has registered the callbacks.
            _memoryStream = new MemoryStream();
        }

        public byte[] GetBytes()
        {
            // ToArray copies all bytes whatever the current position is.
            return _memoryStream.ToArray();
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
            // Reads from the current position, capped by the total length, and returns 0 once the
            // position reaches the end.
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
            byte[] buffer = new byte[bufferSize];
            Marshal.Copy(bufferPtr, buffer, 0, bufferSize);

            // Writes at the current position, so after a backward seek the existing bytes are
            // overwritten and the stream grows only past its end.
            _memoryStream.Write(buffer, 0, bufferSize);

            return bufferSize;

        }
        protected override Int64 Seek(IntPtr opaquePtr, Int64 offset, int whence)
        {
            whence &= ~AvSeekForce;

            if (whence == AvSeekSize)
            {
                // A size request returns the length without moving the position.
                return _memoryStream.Length;
            }

            // Seeking past the end is allowed, and a later write fills the gap with zeros.
            return _memoryStream.Seek(offset, (SeekOrigin)whence);
        }

        public override byte[] GetDataBytes()
        {
            return _memoryStream.ToArray();
        }
    }
}
