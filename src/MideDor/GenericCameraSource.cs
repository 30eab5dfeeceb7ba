/*
 * Receives a camera's RTSP stream, sends video to an MJPEG frame assembler and wraps audio in
 * sound frames chosen by codec. OpenStream picks the stream type from the sound and metadata
 * settings and lets the base class renew the session ids. It then builds an RtspSourcePlain and
 * connects. PlaybackLoop hands four callbacks to that connection, which calls them as data
 * arrives. OnSoundData reads the codec from the session's AudioDecoderConfig on every packet.
 * Connection is shared by these methods, so OpenStream must succeed before PlaybackLoop or any
 * callback runs, and ClearSources closes and drops it.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Windows;

using Newtonsoft.Json;

using MacroscopDriver.MacroscopSDK;

using Basic.Deprecated;

using MideDor.DevCon.Acumen.Basic.RTP.Core;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.Frames.MetaData;
using Gardalor.Frames.Events;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding.Cameras;


namespace MideDor
{
    public abstract class GenericCameraSource : MjpegFrameSource
    {
        /// <summary>
        /// IsTcpTransport defaults to false, so the client is built with this flag off unless a
        /// derived class sets it before OpenStream.
        /// </summary>
        protected bool IsTcpTransport;
        protected RtspClientBase14 Connection;//rtsp клиент
        /// <summary>
        /// These switches default to true and are copied into the client when OpenStream builds it,
        /// so a change made later reaches only the next connection.
        /// </summary>
        protected bool IsFrameSyncEnabled = true;
        protected bool IsKeepAliveEnabled = true;
        protected bool IsTimestampEnabled = true;
        protected bool IsReconnectEnabled = true;

        /// <summary>
        /// Decoder gathers G.711 bytes into blocks of RawG711UFrame.Granularity() bytes. It lives
        /// as long as the object and OpenStream does not reset it, so bytes left over from one
        /// packet are kept for the next.
        /// </summary>
        protected FixedBlockBuffer Decoder = new FixedBlockBuffer(RawG711UFrame.Granularity());

        public GenericCameraSource(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams) { }
        /// <summary>
        /// функция установления соединения с камерой
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>возвращает состояние 
        ///успешное/не успешное 
        ///установления соединения с камерой</returns>
        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            // Sound adds audio, and camera motion detection adds metadata on top of whichever
            // video type was chosen. For example, sound on with detection on gives
            // VideoaAndAudioAndMetadata, and sound off with detection on gives VideoAndMetadata.
            RtspStreamType streamType = RtspStreamType.None;
            if (conParams.IsSoundOn)
            {
                streamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                streamType = RtspStreamType.VideoOnly;
            }
            if (conParams.IsCamMDEnabled)
            {
                if (streamType == RtspStreamType.VideoAndAudio)
                    streamType = RtspStreamType.VideoaAndAudioAndMetadata;
                else
                    streamType = RtspStreamType.VideoAndMetadata;
            }

            // The base call gives the session and stream new ids and zeroes the tick counters
            // before the new connection delivers data. Its result is not checked because that base
            // always returns true.
            base.OpenStream(cancellationToken);
            Connection = new RtspSourcePlain(
                conParams.Login,
                conParams.Password,
                streamType,
                host,
                port,
                Path2,
                conParams.IsNarrow,
                IsKeepAliveEnabled,
                IsTcpTransport,
                IsFrameSyncEnabled,
                IsReconnectEnabled,
                IsTimestampEnabled,
                conParams.IsIpv6Enabled
                );

            // Connect's result becomes the method's result. Exceptions from building or connecting
            // the client are not caught here and reach the caller.
            return Connection.Connect();
        }
        /// <summary>
        /// процедура закрытия соединения с камерой
        /// </summary>
        protected override void ClearSources()
        {
            try
            {
                if (Connection != null)
                {
                    Connection.CloseConnections();
                    Connection = null;
                }

            }
            catch (Exception)
            {
                // If CloseConnections throws, the reference is still dropped so a later
                // ClearSources will not try to close the same client again, and the exception is
                // then rethrown.
                Connection = null;
                throw;
            }
        }
        /// <summary>
        /// Process the video stream
        /// </summary>
        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            // Запуск обработки потоков
            Connection.StartReceiving(
                        OnVideoData,
                        OnSoundData,
                        OnMetadataReceived,
                        OnRawDataReceived,
                        cancellationToken);
        }


        /// <summary>
        ///  Получение видео фреймов
        /// </summary>
        /// <param name="frameData"></param>
        /// <param name="isKeyFrame"></param>
        protected virtual void OnVideoData(byte[] frameData, bool isKeyFrame)
        {
            // Null or empty payloads never reach the assembler, which is given the whole array
            // from offset 0.
            if (frameData == null || frameData.Length == 0)
                return;
            VideoBuffer.ProcessData(frameData, 0, frameData.Length);
        }
        /// <summary>
        ///  Получение аудио фреймов
        /// </summary>
        /// <param name="frameData"></param>
        /// <param name="isMarker"></param>
        protected virtual void OnSoundData(byte[] frameData, bool isMarker)
        {
            if (frameData == null || frameData.Length == 0)
                return;
            //Подговка данных аудиопотока
            int codecNameLength = BitConverter.ToInt32(Connection.Session.AudioDecoderConfig, 0);
            // AudioDecoderConfig starts with a 4-byte length in machine byte order, then that many
            // bytes of codec name, then codec-specific text. For example, length 3 followed by
            // "AAC" puts the parameters at offset 7. The trimmed name is compared
            // case-insensitively with the EncodingFormats names.
            string codecName = Encoding.UTF8.GetString(Connection.Session.AudioDecoderConfig, 4, codecNameLength).Trim();
            RawSoundFrame frame = null;
            if (string.Compare(codecName, EncodingFormats.AAC.ToString(), true) == 0)
            {
                // The text after the name holds name=value fields separated by ';'.
                string fmtp = Encoding.UTF8.GetString(Connection.Session.AudioDecoderConfig, 4 + codecNameLength, Connection.Session.AudioDecoderConfig.Length - 4 - codecNameLength);
                // config is read as hexadecimal, so "config=1210" gives 0x1210 = 4624, while the
                // three length fields are decimal. A field that does not parse as a number makes
                // Int32.Parse throw, and no frame is produced for that packet.
                Int32 config = Int32.Parse(TextParser.GetFieldValue(fmtp, "config", new char[1] { '=' }, new char[1] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
                Int32 sizeLength = Int32.Parse(TextParser.GetFieldValue(fmtp, "SizeLength", new char[1] { '=' }, new char[1] { ';' }));
                Int32 indexLength = Int32.Parse(TextParser.GetFieldValue(fmtp, "IndexLength", new char[1] { '=' }, new char[1] { ';' }));
                Int32 indexDeltaLength = Int32.Parse(TextParser.GetFieldValue(fmtp, "IndexDeltaLength", new char[1] { '=' }, new char[1] { ';' }));
                int bitrate = 0;
                // bitrate is optional: when it is missing or not a number, it stays 0.
                int.TryParse(TextParser.GetFieldValue(fmtp, "bitrate", new char[1] { '=' }, new char[1] { ';' }), out bitrate);

                frame = new RawRTPAACFrame(
                        memoryManager.CreateReferencedBytesFrom(frameData),
                        config,
                        indexDeltaLength,
                        indexLength,
                        sizeLength,
                        bitrate);
            }
            else if (string.Compare(codecName, EncodingFormats.G711U.ToString(), true) == 0)
            {
                // Only the block returned by Push is wrapped, not frameData itself, so one packet
                // may yield no frame or a frame holding bytes from earlier packets.
                byte[] g711uData = Decoder.Push(frameData);
                if (g711uData == null)
                    return; // Окна пакетирования данных не хватило
                frame = new RawG711UFrame(
                       memoryManager.CreateReferencedBytesFrom(g711uData));
            }
            else if (string.Compare(codecName, EncodingFormats.G726.ToString(), true) == 0)
            {
                // For G.726 the text after the name is a number that is multiplied by 1000. For
                // example, "32" gives 32000, passed on with big-endian bit order.
                string bitRateText = Encoding.UTF8.GetString(Connection.Session.AudioDecoderConfig, 4 + codecNameLength, Connection.Session.AudioDecoderConfig.Length - 4 - codecNameLength);
                frame = new RawG726Frame(
                   memoryManager.CreateReferencedBytesFrom(frameData), int.Parse(bitRateText) * 1000, GBitOrder.BigEndian);
            }
            else if (string.Compare(codecName, EncodingFormats.GSMAMR.ToString(), true) == 0)
            {
                frame = new RawGSMAMRFrame(
                   memoryManager.CreateReferencedBytesFrom(frameData));
            }

            // With an unmatched codec (G.711 A-law included), frame stays null and nothing is passed
            // on.
            if (frame == null) return;
            // The frame is first published through the static PublishRawFrame, then pushed as a
            // secondary frame through the base class.
            FrameProviderBase3.PublishRawFrame(frame);
            base.PushSecondaryFrame(frame);
        }
        /// <summary>
        /// Получение метаданных
        /// </summary>
        /// <param name="frameData"></param>
        /// <param name="isMarker"></param>
        protected virtual void OnMetadataReceived(byte[] frameData, bool isMarker)
        {
        }
        /// <summary>
        ///  Внестетка
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnRawDataReceived(byte[] data)
        {
        }
    }
}
