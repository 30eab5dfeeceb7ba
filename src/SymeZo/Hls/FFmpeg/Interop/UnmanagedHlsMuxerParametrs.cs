using System;

namespace SymeZo.Hls.FFmpeg.Interop
{
    /// <summary>
    /// Структура - предназначена для настройки MPNGTS фасовщика
    /// </summary>
    internal struct UnmanagedHlsMuxerParametrs
    {
        #region Видео параметры 

        /// <summary>
        /// Указатель на фабрику формирования ввода/вывода (вывод пакетов сегментированного потока)
        /// </summary>
        public IntPtr _CustomIoFactoryPtr;

        /// <summary>
        /// Указатель на данные настроек кодека для декодирования потока
        /// </summary>
        public IntPtr _VideoExtradataBufferPtr;

        /// <summary>
        /// Размер данных настроек кодека для декодирования потока
        /// </summary>
        public int _VideoExtradataBufferSize;

        public int _VideoFpsDen;
        public int _VideoFpsNum;
        public int _VideoWidth;
        public int _VideoHeight;

        #endregion

        #region Аудио параметры

        /// <summary>
        /// Параметр, включает / выключает аудиопоток в HLS.
        /// </summary>
        public bool _IsSoundOn;

        /// <summary>
        /// Неиспользуемый параметр. 
        /// </summary>
        public int _AudioReserverd1;

        /// <summary>
        /// Неиспользуемый параметр.
        /// </summary>
        public int _AudioReserverd2;

        /// <summary>
        /// Количество каналов. 
        /// </summary> 
        public int _AudioChannels;

        /// <summary>
        /// Частота дискретизации аудиосигнала.
        /// </summary>
        public int _AudioSamplerate;

        /// <summary>
        /// Максимально допустимый битрейт аудиопотока.
        /// </summary>
        public int _AudioBitrate;

        /// <summary>
        /// Количество бит на сэмпл
        /// </summary>
        public int _AudioBitpersample;

        #endregion

        /// <summary>
        /// "Конструктор класса - InteropMuxerParametr"
        /// </summary>
        /// <param name="factoryIoPtr">Указатель на фабрику методов ввода/вывода</param>
        /// <param name="videoCodecExtradataPtr">Указатель на данные настроек декодера видеопотока</param>
        /// <param name="videoCodecExtradataSize">Размер данных</param>
        /// <param name="hlsPackingOptions">Параметры фасовки</param>
        public UnmanagedHlsMuxerParametrs(IntPtr factoryIoPtr,
            IntPtr videoCodecExtradataPtr,
            int videoCodecExtradataSize,
            HlsPackingOptions hlsPackingOptions)
        {
            HlsVideoStreamPackingOptions videoPo = hlsPackingOptions.VideoStreamPackingOptions;
            HlsAudioStreamPackingOptions audioPo = hlsPackingOptions.AudioStreamPackingOptions;

            // The factory and extradata pointers are stored as given; the caller keeps them valid.
            _CustomIoFactoryPtr = factoryIoPtr;
            _VideoExtradataBufferPtr = videoCodecExtradataPtr;
            _VideoExtradataBufferSize = videoCodecExtradataSize;
            _IsSoundOn = hlsPackingOptions.IsSoundOn;

            _VideoFpsDen = videoPo.FpsDen;
            _VideoFpsNum = videoPo.FpsNum;
            _VideoWidth = videoPo.Width;
            _VideoHeight = videoPo.Height;

            #region audio настройки

            // Reserved values are forwarded unchanged to preserve the native layout.
            _AudioReserverd1 = audioPo.Reserverd1;
            _AudioReserverd2 = audioPo.Reserverd2;
            _AudioChannels = audioPo.Channels;
            _AudioSamplerate = audioPo.Samplerate;
            _AudioBitrate = audioPo.Bitrate;
            _AudioBitpersample = audioPo.Bitpersample;

            #endregion
        }
    }
}
