/*
 * Receives a camera's RTSP stream, turns video payloads into H.264 frames and wraps audio in sound
 * frames chosen by codec. OpenStream picks the stream type from the sound and metadata settings
 * and lets the base class reset the depacketizer and ids. It then builds an RtspSourceWithInit and
 * connects, logging any exception and returning false. PlaybackLoop gives the connection four
 * callbacks. Video payloads are split at H.264 start codes and fed to the inherited Assembler,
 * which raises completed frames. Audio is decoded according to the codec named in the session's
 * AudioDecoderConfig. Connection must be set by OpenStream before PlaybackLoop or any callback
 * runs.
 */
using System;
using System.Text;
using System.Collections.Generic;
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
    public abstract class H264CameraSource2 : H264FrameSource2
    {
        /// <summary>
        /// IsTcpTransport defaults to false, so the client gets this flag off unless a derived
        /// class sets it before OpenStream.
        /// </summary>
        protected bool IsTcpTransport;
        protected RtspClientBase14 Connection;//rtsp клиент
        /// <summary>
        /// These switches default to true and are copied into the client when it is built, so
        /// changing them affects only the next OpenStream.
        /// </summary>
        protected bool IsFrameSyncEnabled = true;
        protected bool IsKeepAliveEnabled = true;
        protected bool IsTimestampEnabled = true;
        protected bool IsReconnectEnabled = true;

        /// <summary>
        /// One Decoder serves both G.711 branches, with blocks sized by
        /// RawG711UFrame.Granularity(). Leftover bytes carry over between packets, and OpenStream
        /// does not reset them.
        /// </summary>
        protected FixedBlockBuffer Decoder = new FixedBlockBuffer(RawG711UFrame.Granularity());

        public H264CameraSource2(ConnectionParameters conParams, SubStreamParameters subParams)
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
            // Sound adds audio, and motion detection adds metadata. For example, sound off with
            // detection on gives VideoAndMetadata.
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

            // The base call resets the Assembler, creates new StreamId and MetadataStreamId values
            // and zeroes both timestamps before any new data arrives. Its result is not checked
            // because that base always returns true.
            base.OpenStream(cancellationToken);


            try
            {
                // Building the client and connecting both sit inside the try, so a failure in
                // either ends in the catch below.
                Connection = new RtspSourceWithInit(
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

                return Connection.Connect();
            }
            catch (Exception ex)
            {
                // The full exception is logged and turned into a false result, so the caller sees
                // a failed connection rather than an exception. If Connect threw, Connection still
                // refers to the client built just before.
                Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
                return false; ;
            }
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
                // When CloseConnections throws, Connection keeps its value, so a later
                // ClearSources will try to close the same client again.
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
            // Null or empty payloads are dropped before splitting.
            if (frameData == null || frameData.Length == 0)
                return;
            // The payload is cut wherever the H.264 start code bytes appear, so one packet
            // carrying several NAL units yields several parts.
            List<byte[]> parts = FrameAccumulator.SplitByMarker(frameData, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
            if (parts.Count > 0)
            {
                // Every part except the last is sent as a non-key unit, and the packet's key-frame
                // flag goes only to the last. For example, parts A, B and C give A false, B false
                // and C isKeyFrame. When there are no parts, nothing is sent.
                for (int i = 0; i < parts.Count - 1; i++)
                {
                    // startTicks is passed by reference, so the assembler can update the shared
                    // start time across calls.
                    Assembler.ProcessNalUnit(parts[i], 0, parts[i].Length, false, StreamId, ref startTicks);
                }
                Assembler.ProcessNalUnit(parts[parts.Count - 1], 0, parts[parts.Count - 1].Length, isKeyFrame, StreamId, ref startTicks);
            }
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
            // AudioDecoderConfig holds a 4-byte length in machine byte order, then that many bytes
            // of codec name, then codec-specific text. The trimmed name is matched
            // case-insensitively.
            string codecName = Encoding.UTF8.GetString(Connection.Session.AudioDecoderConfig, 4, codecNameLength).Trim();
            RawSoundFrame frame = null;
            if (string.Compare(codecName, EncodingFormats.AAC.ToString(), true) == 0)
            {
                // The parameter text is decoded as ASCII and holds name=value fields separated by
                // ';'.
                string fmtp = Encoding.ASCII.GetString(Connection.Session.AudioDecoderConfig, 4 + codecNameLength, Connection.Session.AudioDecoderConfig.Length - 4 - codecNameLength);
                // config is hexadecimal, so "config=1210" becomes 4624, while the length fields
                // are decimal. Any of these four fields that is not a number makes Int32.Parse
                // throw, and no frame is produced.
                Int32 config = Int32.Parse(TextParser.GetFieldValue(fmtp, "config", new char[1] { '=' }, new char[1] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
                Int32 sizeLength = Int32.Parse(TextParser.GetFieldValue(fmtp, "SizeLength", new char[1] { '=' }, new char[1] { ';' }));
                Int32 indexLength = Int32.Parse(TextParser.GetFieldValue(fmtp, "IndexLength", new char[1] { '=' }, new char[1] { ';' }));
                Int32 indexDeltaLength = Int32.Parse(TextParser.GetFieldValue(fmtp, "IndexDeltaLength", new char[1] { '=' }, new char[1] { ';' }));
                int bitrate = 0;
                // A missing or non-numeric bitrate leaves 0.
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
                // Only a completed block from Decoder is wrapped, so a packet may produce no frame
                // or one that includes bytes from earlier packets.
                byte[] g711uData = Decoder.Push(frameData);
                if (g711uData == null)
                    return; // Окна пакетирования данных не хватило
                frame = new RawG711UFrame(
                       memoryManager.CreateReferencedBytesFrom(g711uData));
            }
            else if (string.Compare(codecName, EncodingFormats.G711A.ToString(), true) == 0)
            {
                // A-law data uses the same Decoder and block size as the U-law branch above.
                byte[] g711aData = Decoder.Push(frameData);
                if (g711aData == null)
                    return; // Окна пакетирования данных не хватило
                frame = new RawG711AFrame(
                       memoryManager.CreateReferencedBytesFrom(g711aData));
            }
            else if (string.Compare(codecName, EncodingFormats.G726.ToString(), true) == 0)
            {
                // For G.726 the trailing text is a number multiplied by 1000. For example, "16"
                // becomes 16000, passed on with big-endian bit order.
                string bitRateText = Encoding.ASCII.GetString(Connection.Session.AudioDecoderConfig, 4 + codecNameLength, Connection.Session.AudioDecoderConfig.Length - 4 - codecNameLength);
                frame = new RawG726Frame(
                   memoryManager.CreateReferencedBytesFrom(frameData), int.Parse(bitRateText) * 1000, GBitOrder.BigEndian);
            }
            else if (string.Compare(codecName, EncodingFormats.GSMAMR.ToString(), true) == 0)
            {
                frame = new RawGSMAMRFrame(
                   memoryManager.CreateReferencedBytesFrom(frameData));
            }

            // With an unrecognised codec name, frame stays null and nothing is passed on.
            if (frame == null) return;
            // The frame is published through the static PublishRawFrame first, then pushed as a
            // secondary frame via the base class.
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
