using System;
using System.Runtime.InteropServices;
using SymeZo.Hls.FFmpeg.Interop;
using SymeZo.Hls.Utils;
using Gardalor.RealTimeFrameProviding;

namespace SymeZo.Hls.FFmpeg
{
    /// <summary>
    /// Класс - обертка над нативным объектом, который выполняет
    /// операции MPEGTS сегментации. Решение использует ffmpeg
    /// </summary>
    internal class CustomMuxer : IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Указатель на контекст hls muxer
        /// </summary>
        private IntPtr _hlsMuxerCtx;

        /// <summary>
        /// Буфер с данными для инициализации кодека.
        /// </summary>
        private readonly IntPtr _extradataHGlobal;

        /// <summary>
        /// Kept so the muxer shares the timestamp map used by the I/O factory.
        /// </summary>
        private readonly HlsTimeStampStorage _hlsTimeStampStorage;

        /// <summary>
        /// Инициализирует новый экземпляр класса CustomMuxer
        /// </summary>
        /// <param name="customIoFabric">Фабрика создания файлов</param>
        /// <param name="hlsPackingOptions">Настройки фасовки</param>
        public CustomMuxer(CustomIoFabric customIoFabric,
            HlsTimeStampStorage hlsTimeStampStorage,
            HlsPackingOptions hlsPackingOptions)
        {
            _hlsTimeStampStorage = hlsTimeStampStorage;

            //Зафикчено на функциональном тесте 6496
            byte[] videoCodecExtradata = hlsPackingOptions.VideoStreamPackingOptions.CodecRawExtradata;
            // Indexing the first element throws on empty extradata, so at least one byte is
            // required.
            int size = Marshal.SizeOf(videoCodecExtradata[0]) * videoCodecExtradata.Length;
            // Unmanaged copy must outlive the native muxer and is freed only after Release.
            _extradataHGlobal = Marshal.AllocHGlobal(size);
            Marshal.Copy(videoCodecExtradata, 0, _extradataHGlobal, videoCodecExtradata.Length);

            IntPtr customIoFactoryPtr = customIoFabric.GetCustomIoFabricPtr();

            // The factory pointer handed over here must remain valid while the muxer exists.
            UnmanagedHlsMuxerParametrs unmanagedHlsMuxerParametrs = new UnmanagedHlsMuxerParametrs(customIoFactoryPtr,
                _extradataHGlobal,
                size, hlsPackingOptions);

            HlsMuxer.Create(ref _hlsMuxerCtx, ref unmanagedHlsMuxerParametrs);
        }


        /// <summary>
        /// Hands one coded frame to the muxer: its time, kept in the timestamp storage (which the segments' times are
        /// restored from), becomes the packet's timestamp; a key frame is marked as one (flag 1).
        /// </summary>
        public void WriteFrame(RawFrameWrapper frame)
        {
            var data = frame.UndecodedRefData;
            long pts = _hlsTimeStampStorage.BackupFrameUtc(frame.TimeStamp, frame.IsIFrame);
            IntPtr buffer = Marshal.AllocHGlobal(data.Length);
            try
            {
                Marshal.Copy(data.Buffer, data.Offset, buffer, data.Length);
                var packet = new UnmanagedHlsPaketData(frame.IsSoundFrame ? HlsStreamType.Sound : HlsStreamType.Video,
                    buffer, data.Length, frame.IsIFrame ? 1 : 0, pts);
                HlsMuxer.WriteDataPacket(_hlsMuxerCtx, ref packet);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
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
                // Muxer is released before its extradata buffer is freed.
                HlsMuxer.Release(ref _hlsMuxerCtx);
                Marshal.FreeHGlobal(_extradataHGlobal);
                _disposed = true;
            }

        }

        ~CustomMuxer()
        {
            Dispose(false);
        }


    }
}
