using System;
using System.Linq;
using System.Threading;

using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

namespace MideDor
{
    /// <summary>
    /// Звуковой поток.
    /// </summary>
    public abstract class SoundStreamProvider : HttpStreamProviderBase
    {
        /// <summary>
        /// Created on each PumpFrames call; RawFrameServer depends on it being set before the first
        /// chunk arrives.
        /// </summary>
        private SoundFrameSource _soundFrameSource;

        public SoundStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override void PlaybackLoop(System.Threading.CancellationToken b)
        {
            _soundFrameSource = new SoundFrameSource(memoryManager);
            // Frames assembled by the source are raised through the base class event, so
            // subscribers of the provider receive them unchanged.
            _soundFrameSource.FrameReceived += base.PushSecondaryFrame;

            var chunkReader = new LegacyHttpParser(streamClient.ResponseStream);

            // Основной блок получения и обработки потоковых данных
            while (!isRunning && !b.IsCancellationRequested)
            {
                // Примечание 2: ожидание получения очередного фрейма заблокирует пока не будет получен блок данных, так что если сервер
                // перестанет присылать блоки данных, то программа также приостановится.
                var chunk = chunkReader.ReadChunk(b);

                // Chunks whose content type lacks "g726" are read and dropped, keeping the stream
                // position in step without decoding them.
                if (chunkReader.ContentType.Contains("g726")) //если кодек g726
                    RawFrameServer(chunk);
            }
        }

        /// <summary>
        /// Each block is decoded as G.726 at 32000 bit/s, little-endian bit order, 8000 Hz; partial
        /// frames stay buffered in the source until completed.
        /// </summary>
        private void RawFrameServer(Basic.Data.ByteDataChunk b)
        {
            // Добавление данных в ридер: обрабатываются полные фреймы и ждётся получения полного кадра если прислано меньше данных
            _soundFrameSource.PushPayload(b, new G726Codec(32000, GBitOrder.LittleEndian, 8000));
        }
    }
}
