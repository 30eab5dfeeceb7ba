/*
 * Base for managed streams that native ffmpeg code reads, writes and seeks through callbacks. The
 * constructor wraps the three abstract callbacks in delegates and has CustomIo.Create build a
 * native I/O context around them, and each subclass supplies the stream behind them.
 * BoxingToOpaque stores a GCHandle to the object in that context so a native callback site can
 * recover it with UnboxingFromOpaque, which also frees the handle, so each boxing pairs with
 * exactly one unboxing. Dispose, or the finalizer, releases the native context.
 */
using System;
using System.Runtime.InteropServices;
using SymeZo.Hls.FFmpeg.Interop;

namespace SymeZo.Hls.FFmpeg
{
    /// <summary>
    /// Базовый класс пользовательского ввода-вывода для нативного контекста ffmpeg
    /// </summary>
    internal abstract class CustomIoBase : IDisposable
    {
        /// <summary>
        /// Запрос размера потока (AVSEEK_SIZE)
        /// </summary>
        protected const int AvSeekSize = 0x10000;

        /// <summary>
        /// Флаг принудительного позиционирования (AVSEEK_FORCE)
        /// </summary>
        protected const int AvSeekForce = 0x20000;

        protected readonly IHlsResult HlsReceiver;
        /// <summary>
        /// Nonzero means writing; it is passed to CustomIo.Create unchanged, and CustomIoFileStream
        /// picks its file mode from it.
        /// </summary>
        protected readonly int WriteFlag;
        protected readonly string Name;

        /// <summary>
        /// The delegates are held in fields so they stay reachable for as long as this object
        /// lives; native code holds only function pointers to them, and those do not keep them from
        /// being collected.
        /// </summary>
        private Read _read;
        private Write _write;
        private Seek _seek;

        /// <summary>
        /// Native I/O context filled in by CustomIo.Create, returned by GetPtr and released in
        /// Dispose.
        /// </summary>
        private IntPtr _contextPtr;
        private bool _disposed;

        /// <summary>
        /// Получение накопленных данных
        /// </summary>
        /// <returns>Данные</returns>
        public abstract byte[] GetDataBytes();

        protected abstract int ReadPacket(IntPtr opaquePtr, IntPtr bufferPtr, int bufferSize);

        protected abstract int WritePacket(IntPtr opaquePtr, IntPtr bufferPtr, int bufferSize);

        protected abstract Int64 Seek(IntPtr opaquePtr, Int64 offset, int whence);

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="factoryPtr">Указатель на фабрику ввода-вывода</param>
        /// <param name="hlsReceiver">Получатель результатов</param>
        /// <param name="writeFlag">Признак записи</param>
        /// <param name="name">Имя ввода-вывода</param>
        protected CustomIoBase(IntPtr factoryPtr, IHlsResult hlsReceiver, int writeFlag, string name)
        {
            Name = name;
            HlsReceiver = hlsReceiver;
            WriteFlag = writeFlag;

            _read = ReadPacket;
            _write = WritePacket;
            _seek = Seek;

            // Subclass constructor bodies run after this call, so their fields are still unset if
            // native code invokes a callback during Create.
            CustomIo.Create(factoryPtr, ref _contextPtr, writeFlag, _read, _write, _seek);
        }

        /// <summary>
        /// Извлечение управляемого объекта из нативного контекста
        /// </summary>
        /// <param name="contextPtr">Указатель на контекст ввода-вывода</param>
        public static CustomIoBase UnboxingFromOpaque(IntPtr contextPtr)
        {
            IntPtr opaquePtr = IntPtr.Zero;
            // Reads back the opaque pointer that BoxingToOpaque stored in this context.
            CustomIo.GetOpaque(ref contextPtr, ref opaquePtr);

            GCHandle handle = GCHandle.FromIntPtr(opaquePtr);
            CustomIoBase customIo = handle.Target as CustomIoBase;
            // Once the handle is freed, the native context no longer keeps the object alive, and
            // only the returned reference does; a context can be unboxed once per boxing.
            handle.Free();

            return customIo;
        }

        /// <summary>
        /// Сохранение управляемого объекта в нативном контексте
        /// </summary>
        /// <param name="customIo">Объект ввода-вывода</param>
        /// <returns>Указатель на контекст ввода-вывода</returns>
        public static IntPtr BoxingToOpaque(CustomIoBase customIo)
        {
            IntPtr contextPtr = customIo.GetPtr();
            // A Normal handle keeps the object alive while only native code refers to it, until
            // UnboxingFromOpaque frees it.
            IntPtr opaquePtr = GCHandle.ToIntPtr(GCHandle.Alloc(customIo, GCHandleType.Normal));
            CustomIo.SetOpaque(ref contextPtr, ref opaquePtr);
            // The returned pointer is the context the object already owns, which now carries the
            // handle.
            return contextPtr;
        }

        public string GetResourceName()
        {
            return Name;
        }

        public IntPtr GetPtr()
        {
            return _contextPtr;
        }

        public void SelfTestRead()
        {
            IntPtr bufferPtr = IntPtr.Zero;
            try
            {
                byte[] buffer = new byte[1024];
                // SizeOf of a byte is 1, so size is 1024.
                int size = Marshal.SizeOf(buffer[0]) * buffer.Length;
                bufferPtr = Marshal.AllocHGlobal(size);
                Marshal.Copy(buffer, 0, bufferPtr, buffer.Length);

                // Hands a zero-filled 1024-byte native buffer to a native test routine for this
                // context; the finally block frees the buffer even if the call throws.
                CustomIo.TestReadPacketAvIoCustomContetx(_contextPtr, bufferPtr, Convert.ToUInt32(size));
            }
            finally
            {
                Marshal.FreeHGlobal(bufferPtr);
            }
        }

        public void SelfTestWrite()
        {
            IntPtr bufferPtr = IntPtr.Zero;
            try
            {
                byte[] buffer = new byte[1024];
                for (int i = 0; i < buffer.Length; i++)
                {
                    buffer[i] = 0x09;
                }

                int size = Marshal.SizeOf(buffer[0]) * buffer.Length;
                bufferPtr = Marshal.AllocHGlobal(size);
                Marshal.Copy(buffer, 0, bufferPtr, buffer.Length);

                // Same as SelfTestRead, but the buffer holds 0x09 bytes and goes to the native
                // write test.
                CustomIo.TestWritePacketAvIoCustomContext(_contextPtr, bufferPtr, Convert.ToUInt32(size));
            }
            finally
            {
                Marshal.FreeHGlobal(bufferPtr);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed delegate references are dropped only when disposing, but the native context is
        /// released on both paths; _disposed turns repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _read = null;
                    _write = null;
                    _seek = null;
                }

                CustomIo.Release(ref _contextPtr);
                _disposed = true;
            }
        }

        ~CustomIoBase()
        {
            Dispose(false);
        }
    }
}
