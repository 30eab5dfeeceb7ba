/*
 * Owns a native factory that native code calls to open and close I/O objects, and each one it
 * opens here is a CustomIoMemoryWriter. On open, ProduceInstance creates the writer and returns
 * its boxed context. On close, DestroyInstance unboxes and disposes the writer, and for chunk
 * objects it wraps the gathered bytes and the segment's restored UTC times into a segment for the
 * result receiver. The shared HlsTimeStampStorage must already hold the frames whose pts the
 * native side reports. Disposal releases the factory and then the ANSI copy of the playlist name.
 */
using System;
using System.Runtime.InteropServices;
using SymeZo.Hls.FFmpeg.Interop;
using SymeZo.Hls.Utils;

namespace SymeZo.Hls.FFmpeg
{
    /// <summary>
    /// Фабрика создания и уничтожения одиночных файлов
    /// </summary>
    internal class CustomIoFabric : IDisposable
    {
        private readonly IHlsResult _hlsReceiver;

        /// <summary>
        /// The callback delegates are held in fields so the garbage collector cannot collect them
        /// while native code may still call them.
        /// </summary>
        private ProduceCustomIo _produceCustomIo;
        private DestoryCustomIo _destoryCustomIo;

        /// <summary>
        /// ANSI copy of the playlist name on the unmanaged heap, passed to Factory.Create and freed
        /// only after the factory is released.
        /// </summary>
        private IntPtr _strPrt;
        private IntPtr _factoryPtr;

        private bool _disposed;

        private readonly HlsTimeStampStorage _hlsTimeStampStorage;

        ~CustomIoFabric()
        {
            Dispose(false);
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="playListName">Имя файла плейлиста</param>
        /// <param name="hlsTimeStampStorage">Утилита, для сохранения временных меток.</param>
        public CustomIoFabric(IHlsResult hlsReceiver, string playListName, HlsTimeStampStorage hlsTimeStampStorage)
        {
            _hlsTimeStampStorage = hlsTimeStampStorage;
            _hlsReceiver = hlsReceiver;

            ProduceCustomIo createCustomIo = ProduceInstance;
            _produceCustomIo = createCustomIo;

            DestoryCustomIo destroyCustomIo = DestroyInstance;
            _destoryCustomIo = destroyCustomIo;

            _strPrt = Marshal.StringToHGlobalAnsi(playListName);
            // Factory.Create fills _factoryPtr, and ProduceInstance later passes it to every
            // writer it creates.
            Factory.Create(ref _factoryPtr, _produceCustomIo, _destoryCustomIo, _strPrt);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _produceCustomIo = null;
                    _destoryCustomIo = null;
                }

                // The factory is released before the name buffer it was given is freed, and this
                // runs on both the Dispose and the finalizer path.
                Factory.Release(ref _factoryPtr);
                Marshal.FreeHGlobal(_strPrt);
                _disposed = true;
            }
        }


        public void TestFabric()
        {
            Factory.TestCreateCustomIo(_factoryPtr);
        }

        public IntPtr GetCustomIoFabricPtr()
        {
            return _factoryPtr;
        }

        /// <summary>
        /// Создание инстанции ввода-вывода
        /// </summary>
        /// <param name="customIoPtr">Указатель для предоставления контекста ввода-вывода</param>
        /// <param name="namePtr">Имя ввода вывода</param>
        /// <returns>Статус</returns>
        protected int ProduceInstance(ref IntPtr customIoPtr, IntPtr namePtr, IoType iotype)
        {
            // Declared outside try so the log message can still show the name if the failure comes
            // after conversion.
            string name = string.Empty;
            try
            {
                // A null name pointer yields a null name.
                name = Marshal.PtrToStringAnsi(namePtr);

                CustomIoMemoryWriter customIoMemoryWriter = new CustomIoMemoryWriter(_factoryPtr, _hlsReceiver, name,  iotype);
                // The pointer given back to native code carries a GCHandle to the writer, which
                // keeps it alive until DestroyInstance unboxes it.
                customIoPtr = CustomIoBase.BoxingToOpaque(customIoMemoryWriter);


            }
            catch (Exception ex)
            {
                MainLoggerService.AddException(ex, string.Format("Custom io fabric, produce instance.name {0} iotype {1}", name,iotype));
                // Logged and reported to the native side as an error status.
                return -1;
            }

            // 0 reports success; the catch above returns -1.
            return 0;
        }

        /// <summary>
        /// Разрушение инстанции ввода-вывода
        /// </summary>
        /// <param name="customIoPtr">Указатель на контекст ввода-вывод</param>
        /// <param name="segmentStartUtcPts">Метка начала ролика</param>
        /// <param name="segmentEndUtcPts">Метка окончания ролика</param>
        /// <param name="segmentFlags">"Флаги сегмента: 1 - во-первых, 2 - в последний, 0 - иначе"</param>
        /// <returns>Статус</returns>
        protected int DestroyInstance(ref IntPtr customIoPtr, double segmentDurationSecs, IoType iotype, long segmentStartUtcPts, long segmentEndUtcPts, int segmentFlags)
        {
            try
            {
                // Unboxing frees the GCHandle, and the using block then disposes the writer, which
                // releases its native context and memory stream, so the data must be copied out
                // inside the block.
                using (CustomIoBase customIO = CustomIoBase.UnboxingFromOpaque(customIoPtr))
                {
                    // The caller's pointer is cleared because the context it names is released
                    // when the block ends.
                    customIoPtr = IntPtr.Zero;
                    CustomIoMemoryWriter imw = customIO as CustomIoMemoryWriter;
                    // A ToArray copy of everything written, taken before disposal.
                    byte[] data = imw.GetDataBytes();
                    string name = imw.GetResourceName();

                    // Only chunk objects become segments; for any other type the written data is
                    // dropped when the writer is disposed.
                    if (iotype == IoType.Chunk)
                    {
                        // Current UTC time is the fallback when the segment timestamps cannot be
                        // restored.
                        DateTime utcStart = DateTime.UtcNow;
                        DateTime utcEnd = DateTime.UtcNow;
                        try
                        {
                            // Looks up the start and end pts and prunes older entries; a missing
                            // pts throws, and the empty catch leaves both times unchanged.
                            _hlsTimeStampStorage.RestoreInfo(segmentStartUtcPts, segmentEndUtcPts, out utcStart, out utcEnd);
                        }
                        catch (Exception)
                        {
                        }

                        // Name, data, duration and flags pass through unchanged.
                        MpegTranportStreamSegment tstSegment = new MpegTranportStreamSegment(name, data, segmentDurationSecs, utcStart, utcEnd, segmentFlags);

                        _hlsReceiver.MpegTsSegmentReady(tstSegment);
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown by the receiver, is only logged.
                MainLoggerService.AddException(ex, string.Format("Custom io fabric, destroy instance. Call params segment duration ms: {0} iotype: {1}"
                    + "segment start pts: {2} segment end pts: {3} segment flags {4} ",
                    segmentDurationSecs, iotype, segmentStartUtcPts, segmentEndUtcPts, segmentFlags));
            }

            // Returns 0 on every path, so native code never sees a failure status from here.
            return 0;
        }

    }
}
