/*
 * Exposes a file on disk to native ffmpeg code as a seekable stream: the read, write and seek
 * callbacks go straight to a FileStream opened in the constructor. The file stays open until
 * Dispose, which closes it before the base releases the native context, and its data is not
 * collected in memory.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SymeZo.Hls.FFmpeg
{
    /// <summary>
    /// Класс выгрузки данных из файла - Заказчик: ffmpeg
    /// </summary>
    internal sealed class CustomIoFileStream : CustomIoBase
    {
        private readonly FileStream _fileStream;
        private bool _disposed;

        public CustomIoFileStream(IntPtr factoryPtr, IHlsResult hlsReceiver, int writeFlag, string path, string name)
            : base(factoryPtr, hlsReceiver, writeFlag, name)
        {
            // Without the write flag the file is opened read-only and must already exist; any
            // nonzero flag opens or creates it for reading and writing.
            FileMode fm = FileMode.Open;
            FileAccess fa = FileAccess.Read;
            if (Convert.ToBoolean(WriteFlag))
            {
                fm = FileMode.OpenOrCreate;
                fa = FileAccess.ReadWrite;
            }

            _fileStream = new FileStream(path, fm, fa);
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // The file is closed before base.Dispose releases the native context that
                    // calls into it.
                    _fileStream.Close();
                    _fileStream.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        #region Реализация базового класса

        protected override Int64 Seek(IntPtr opaquePtr, Int64 offset, int whence)
        {
            // The force bit is cleared first, so 0x30000 (a size request with force) still matches
            // the size request.
            whence &= ~AvSeekForce;

            if (whence == AvSeekSize)
            {
                // A size request returns the file length without moving the position.
                return _fileStream.Length;
            }

            // The cast maps 0, 1 and 2 to SeekOrigin.Begin, Current and End.
            return _fileStream.Seek(offset, (SeekOrigin)whence);
        }


        protected override int ReadPacket(IntPtr opaquePtr, IntPtr bufferPtr, int bufferSize)
        {
            // The read is capped by the whole file length, not by the bytes left: a bufferSize of
            // 32768 on a 1000-byte file reads at most 1000. At end of file it returns 0.
            long count = Math.Min(bufferSize, _fileStream.Length);
            byte[] buffer = new byte[count];

            int nRead = _fileStream.Read(buffer, 0, Convert.ToInt32(count));
            if (nRead > 0)
            {
                Marshal.Copy(buffer, 0, bufferPtr, nRead);
                return nRead;
            }

            return nRead;
        }

        protected override int WritePacket(IntPtr opaquePtr, IntPtr bufferPtr, int bufferSize)
        {
            byte[] buffer = new byte[bufferSize];
            Marshal.Copy(bufferPtr, buffer, 0, bufferSize);
            _fileStream.Write(buffer, 0, bufferSize);
            // Reports the whole buffer as written, because FileStream.Write either writes
            // everything or throws.
            return bufferSize;

        }


        public override byte[] GetDataBytes()
        {
            // The data stays in the file and is not held in memory.
            throw new NotSupportedException();
        }

        #endregion
    }
}
