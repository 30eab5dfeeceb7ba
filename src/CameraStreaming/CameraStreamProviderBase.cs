using System;
using System.Threading;
using System.Windows;
using Gardalor.EventsHold;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
    /// <summary>
    /// Класс, проводящий всю подготовительную работу для подключения камеры. Определяет схемы обработки данных в зависимости от настроек камеры
    /// </summary>
    public abstract class CameraStreamProviderBase : LegacyHttpCameraStream
    {
        //Соощения видеокамеры
        private StreamHelpers.FrameChannel frameChannel;

        //Звуковые сообщения
        protected RtspMediaClient mediaStream;

        //Метаданные
        protected RtspMetadataClient metadataStream;
        protected CameraMotionDetector motionDetector;

        //Метаданные включены?
        private bool motionDetectorReady;

        //Временное хранилище тегов, созданных встроенным детектором ЦВ
        private readonly StreamHelpers.AlarmTriggerSink alarmTriggerSink = new StreamHelpers.DefaultAlarmTriggerSink();

        public CameraStreamProviderBase(ConnectionParameters streamConnect, SubStreamParameters cacheStrmParams)
            : base(streamConnect, cacheStrmParams) { }

        //Последовательность действий, связанных со включением видеокамеры по протоколу RTSP
        protected override bool OpenStream(CancellationToken cancelToken)
        {
            //Подключение метаданных 
            if (DeviceSettings.IsCamMDEnabled)
            {
                motionDetector = new CameraMotionDetector(streamConnect, cacheParams, devConfig, OnMotionDetected, OnMotionEnded);
                motionDetectorReady = motionDetector.Initialize();
            }

            if (DeviceSettings.IsSoundOn)
            {
                mediaStream = new RtspMediaClient(streamConnect, cacheParams, devConfig, audioFormat, DeviceSettings.IsNarrow, MideDor.DevCon.Vidigi.Basic.Video.VdgStreamType.VideoAndAudio, new byte[] { 4 });
            }
            else
            {
                mediaStream = new RtspMediaClient(streamConnect, cacheParams, devConfig, audioFormat, DeviceSettings.IsNarrow, MideDor.DevCon.Vidigi.Basic.Video.VdgStreamType.VideoOnly, new byte[] { 4 });
            }
            return mediaStream.Connect();
        }

        //Последовательность действий, связанных с отключением видеокамеры по протоколу RTSP
        protected override void ClearSources()
        {
            try
            {
                if (mediaStream != null)
                {
                    mediaStream.Disconnect();
                    mediaStream = null;
                }
            }
            catch (Exception)
            {
                mediaStream = null;
                throw;
            }
            finally
            {
                if (motionDetector != null)
                {
                    motionDetectorReady = false;
                    ((object)motionDetector as IDisposable)?.Dispose();
                    motionDetector = null;
                }
            }
        }

        /// <summary>
        /// получение и обработка кадров с камеры
        /// </summary>
        /// <param name="cancelToken"></param>
        protected override void PlaybackLoop(CancellationToken cancelToken)
        {
            frameChannel = new StreamHelpers.FrameChannel(BufferConverter);
            frameChannel.FrameReady += OnVideoFrame;

            mediaStream.ReceiveMessages(
                OnFrameMessage,
                OnAlarmMessage,
                OnAnalyticsMessage,
                OnMetadataMessage,
                cancelToken);
        }

        //Когда поступают сообщения о вновь распознанных тегах
        private void OnFrameMessage(Basic.Data.ByteDataChunk msg)
        {
            frameChannel.ProcessMessage(msg, isIdrvOld: true, alarmTriggerSink);
        }

        //Когда возникают сообщения, в которых видеокамера сообщает о возникновении тревожных событий
        private void OnAlarmMessage(Basic.Data.ByteDataChunk msg)
        {
        }

        //Когда в обработку поступает сообщение с данными о детектировании событий модулем ЦВ
        private void OnAnalyticsMessage(Basic.Data.ByteDataChunk msg)
        {

        }

        //Когда в обработку поступает сообщение с метаданными 
        private void OnMetadataMessage(Basic.Data.ByteDataChunk msg)
        {
            if (DeviceSettings.IsCamMDEnabled && motionDetectorReady)
            {
                motionDetector.ProcessPacket(new PacketHeader2(
                    msg.GetHeader(), msg.GetPayload(), msg.GetTrailer()));
            }
        }
    }
}
