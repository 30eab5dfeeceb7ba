/*
 * Abstract base stream that reads video, and sound when enabled, from the camera through an
 * EpnClient. OpenStream builds the client from Host, Port and the device settings and connects it.
 * PlaybackLoop then creates the frame and sound channels and passes the client callbacks that feed
 * received segments into them, together with the cancellation token. ClearSources disconnects and
 * drops the client. StreamClient is the state the three methods share, so PlaybackLoop relies on
 * OpenStream having set it first.
 */
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using StreamHelpers;
using MideDor.DevCon.EverFocus.Models.EvFocusEpn.Video;
using Basic;
using Basic.Utils.Network;
using System;
using System.Threading;

namespace CameraStreaming
{
    /// <summary>
    /// Класс фрейм-провайдера EvFocus.
    /// </summary>
    public abstract class StreamDriverBase2 : LegacyHttpCameraStream
    {
        /// <summary>
        /// Низкоуровневый API устройства.
        /// </summary>
        protected EpnClient StreamClient;

        /// <summary>
        /// Индекс канала.
        /// </summary>
        protected int ChannelIndex;

        /// <summary>
        /// Видеопоток.
        /// </summary>
        private FrameChannel videoChannel;
        /// <summary>
        /// Аудиопоток.
        /// </summary>
        private SoundChannel soundChannel;

        /// <summary>
        /// The same trigger instance is passed with every video segment for the whole lifetime of
        /// this driver.
        /// </summary>
        private readonly AlarmTriggerSink alarmTrigger = new AlarmTrigger();

        /// <summary>
        /// Звуковой кодек.
        /// </summary>
        private readonly SoundDecoder soundDecoder = new RawSoundDecoder(8000, GBitOrder.BigEndian);

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="StreamDriverBase2"/>
        /// </summary>
        public StreamDriverBase2(ConnectionParameters connectionParams, SubStreamParameters subStreamParams)
            : base(connectionParams, subStreamParams)
        { }

        /// <summary>
        /// Подключает к камере.
        /// </summary>
        /// <param name="token">Токен отмены.</param>
        /// <returns>Успешность операции.</returns>
        protected override bool OpenStream(CancellationToken token)
        {
            // The base timeout is 15000; on a slow network it is tripled to 45000.
            int timeout = 15000;
            if (IsSlowNetwork())
            {
                timeout *= 3;
            }

            var streamType = EpnStreamType.VideoOnly;
            // Audio is requested only when sound is enabled in the device settings; otherwise the
            // client is asked for video only.
            if (DeviceSettings.IsSoundOn)
            {
                streamType = EpnStreamType.VideoAndAudio;
            }

            // Host and Port are read as they are at this moment, so they must already hold the
            // camera's address when OpenStream runs.
            StreamClient = new EpnClient(
                ConnectionContext,
                Host,
                Port,
                DeviceSettings.IsNarrow,
                timeout,
                streamType,
                new byte[] { 0x88 },
                0x84,
                DeviceSettings.IsIpv6Enabled);

            return StreamClient.Connect();
        }

        /// <summary>
        /// Отключает камеру, если она подключена.
        /// </summary>
        protected override void ClearSources()
        {
            try
            {
                // The null check lets ClearSources run before any connection exists, or twice in a
                // row, without failing.
                if (StreamClient != null)
                {
                    StreamClient.Disconnect();
                    StreamClient = null;
                }
            }
            catch (Exception)
            {
                // The client is dropped even when Disconnect throws, so a later ClearSources does
                // not try it again. The exception still reaches the caller.
                StreamClient = null;
                throw;
            }
        }

        /// <summary>
        /// Работа с потоками.
        /// </summary>
        /// <param name="token">Токен отмены.</param>
        protected override void PlaybackLoop(CancellationToken token)
        {
            // Нужно создать объекты для работы с видеопотоками.
            videoChannel = new FrameChannel(this.BufferConverter);
            // Both channels and their handlers are created before ReceiveData starts, because the
            // data callbacks use these fields directly.
            videoChannel.VideoFrameReady += OnVideoFrameReceived;
            soundChannel = new SoundChannel(this.BufferConverter);
            soundChannel.SoundFrameReady += OnSoundFrameReceived;
            StreamClient.ReceiveData(OnVideoData, OnSoundData, null, token);
        }

        /// <summary>
        /// Video segments go to the frame channel with a true flag and the shared alarm trigger.
        /// Sound segments are decoded by the raw 8000 big-endian decoder created once per driver.
        /// </summary>
        private void OnVideoData(Basic.Data.ByteDataChunk segment) { videoChannel.ProcessVideoSegment(segment, true, this.alarmTrigger); }

        private void OnSoundData(Basic.Data.ByteDataChunk segment) { soundChannel.ProcessSoundSegment(segment, this.soundDecoder); }
    }
}
