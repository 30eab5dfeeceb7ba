using System;

namespace SymeZo.Hls.FFmpeg.Interop
{
    /// <summary>
    /// Структура - предназначена передачи в нативную часть
    /// информации о данных сжатых видео или аудио кадров.
    /// </summary>
    internal struct UnmanagedHlsPaketData
    {
        /// <summary>
        /// Тип медиа потока, аудио/видео, камеры/эфира
        /// </summary>
        public HlsStreamType _hlsStreamType;

        /// <summary>
        /// Специальные метки пакета
        /// </summary>
        public int _flags;

        /// <summary>
        /// Для HLS не используется
        /// </summary>
        public int _duration;

        /// <summary>
        /// Метка презентации
        /// </summary>
        public Int64 _pts;

        /// <summary>
        /// Метка декодирования
        /// </summary>
        public Int64 _dts;

        /// <summary>
        /// Указатель на сжатые данные фрейма
        /// </summary>
        public IntPtr _frameBufferPtr;

        /// <summary>
        /// Размер данных фрейма
        /// </summary>
        public int _frameBufferSize;

        /// <summary>
        /// The same value goes into PTS and DTS, which assumes frames arrive in decoding order.
        /// </summary>
        public UnmanagedHlsPaketData(HlsStreamType hlsStreamType, IntPtr frameBufferPtr, int frameBufferSize,
            int flags, Int64 ticks)
        {
            _flags = flags;
            // Duration is always 0 here.
            _duration = 0x00;
            _hlsStreamType = hlsStreamType;
            _pts = ticks; //До сих пор 11.2016 попытки объяснить ffmpeg смысл метки обречены на неудачу.
            _dts = ticks;
            _frameBufferPtr = frameBufferPtr;
            _frameBufferSize = frameBufferSize;
        }
    }
}
