/*
 * Receives a camera's RTP stream and turns it into video and sound frames. Connect picks the RTSP
 * stream type from the sound and camera motion-detection flags, resets the stream identity through
 * the base class, then tries an RTP-over-HTTP client and falls back to RTP over TCP.
 * StartReceiving hands the four callbacks to that client, so it needs a successful Connect first.
 * Video chunks are split into NAL units and fed to the shared depacketizer. Each audio chunk is
 * decoded according to the format name and parameters stored in the client's AudioConfig.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Gardalor.Frames.Video;
using MideDor.DevCon.Sanyo.Basic.RTP.Core;
using MideDor.DevCon.Sanyo.Basic.RTSPClient;
using Gardalor.Log;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;


namespace MideDor.DevCon.Sanyo.Common.Classes.VideoCapture
{
    public abstract class RtpHttpFrameProvider : RawFrameProviderBase
    {
        /// <summary>
        /// Круглая буферизация видеопотока вкл/выкл.
        /// </summary>
        protected Boolean circularBuffering;
        protected RtpClient rtpClient;
        protected Boolean audioLight = true; //-AudioLight
        protected Boolean aacLight = true; //-AACLight
        protected Boolean videoLight = true; //-VideoLight
        protected Boolean audioSampling = true; //-AudioSampling
        /// <summary>
        /// Both G.711 branches share this buffer. When Push returns null, that chunk emits no
        /// frame.
        /// </summary>
        protected FixedBlockBuffer g711Decoder = new FixedBlockBuffer(RawG711UFrame.Granularity());

        public RtpHttpFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        protected override Boolean Connect()
        {
            #region Параметры камеры
            RtspStreamType rtspStreamType = RtspStreamType.None;
            if (conParams.IsSoundOn)
            {
                rtspStreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                rtspStreamType = RtspStreamType.VideoOnly;
            }

            // Motion detection adds a metadata track. With sound on the type becomes
            // VideoaAndAudioAndMetadata, and with sound off it becomes VideoAndMetadata.
            if (conParams.IsCamMDEnabled == true)
            {
                if (rtspStreamType == RtspStreamType.VideoAndAudio)
                    rtspStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
                else
                    rtspStreamType = RtspStreamType.VideoAndMetadata;
            }
            #endregion

            // Runs before either client exists, so the depacketizer is reset and new IDs are made
            // even if both attempts fail. The HTTP and TCP attempts share this one StreamId.
            base.Connect();
            Boolean result = false;

            #region Коннект с камерой
            rtpClient = new RtpOverHttpClient5(conParams.Login, conParams.Password, rtspStreamType, Host, Port, Path, conParams.IsNarrow, this.aacLight,
                                                                             circularBuffering, audioLight, audioSampling, videoLight, conParams.IsIpv6Enabled);

            // Only a false return starts the TCP fallback. An exception thrown by Connect
            // propagates from this method without a second attempt.
            result = rtpClient.Connect();

            if (!result)
            {
                Logger.Error("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попытка подключения по RTP over TCP.");
                // Takes the same credentials, stream type and flags as the HTTP attempt, so only
                // the transport changes.
                rtpClient = new RtpOverTcpClient4(conParams.Login, conParams.Password, rtspStreamType, Host,
                                                                                Port, Path, conParams.IsNarrow, this.aacLight, circularBuffering,
                                                                                audioLight, audioSampling, videoLight, conParams.IsIpv6Enabled);

                result = rtpClient.Connect();
            }
            #endregion

            return result;
        }

        protected override void Disconnect()
        {
            // If the client's Disconnect throws, the field is still cleared before rethrowing, so
            // a later Disconnect does not call the same client again.
            try
            {
                if (rtpClient != null)
                {
                    rtpClient.Disconnect();
                    rtpClient = null;
                }
            }
            catch (Exception)
            {
                rtpClient = null;
                throw;
            }
        }

        protected override void StartReceiving()
        {
            // Dereferences rtpClient, which is null before Connect or after Disconnect.
            rtpClient.Start(OnVideoData, OnAudioData, OnMetadata, OnRawData);
        }

        protected virtual void OnVideoData(Byte[] data, Boolean isKey)
        {
            if (data == null || data.Length == 0)
                return;

            // Splits on the H.264 start code. All units but the last go in with isKey false, and
            // only the last carries the caller's flag. For three units, units 0 and 1 pass false
            // and unit 2 passes isKey. FrameIndex is passed by ref so the depacketizer can advance
            // the shared counter.
            List<Byte[]> arr = NalUnitSplitter2.Split(data, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264));
            if (arr.Count > 0)
            {
                for (int i = 0; i < arr.Count - 1; i++)
                {
                    depacketizer.Process(arr[i], 0, arr[i].Length, false, StreamId, ref FrameIndex);
                }
                depacketizer.Process(arr[arr.Count - 1], 0, arr[arr.Count - 1].Length, isKey, StreamId, ref FrameIndex);
            }
        }

        protected virtual void OnAudioData(Byte[] data, Boolean newConfig)
        {
            if (data == null || data.Length == 0)
                return;

            // AudioConfig.Data holds an Int32 name length at offset 0, the format name in UTF-8
            // from offset 4, and parameter text after that. With length 7, the name is bytes 4 to
            // 10 and the parameters start at 11. It is read again for every chunk, and newConfig
            // is not consulted.
            Int32 encodingFormatLength = BitConverter.ToInt32(rtpClient.AudioConfig.Data, 0);
            string encodingFormat = Encoding.UTF8.GetString(rtpClient.AudioConfig.Data, 4, encodingFormatLength).Trim();

            RawSoundFrame frame = null;
            //-------------------------------------------------------------
            if (String.Compare(encodingFormat, Basic.Deprecated.EncodingFormats.AAC_ADTS.ToString(), true) == 0)
            {
                string config = Encoding.ASCII.GetString(rtpClient.AudioConfig.Data, 4 + encodingFormatLength, rtpClient.AudioConfig.Data.Length - 4 - encodingFormatLength);

                // config is read as hexadecimal, so "1408" gives 5128. The three length fields use
                // plain Int32.Parse, and a failure there throws out of this callback. bitrate uses
                // TryParse and stays 0 when it does not parse.
                Int32 _audioConfig = Int32.Parse(TextParser.ExtractBetweenChars(config, "config", new Char[] { '=' }, new Char[] {';'}), System.Globalization.NumberStyles.AllowHexSpecifier);
                Int32 _audioSizeLength = Int32.Parse(TextParser.ExtractBetweenChars(config, "SizeLength", new Char[] { '=' }, new Char[] { ';' }));
                Int32 _audioIndexLength = Int32.Parse(TextParser.ExtractBetweenChars(config, "IndexLength", new Char[] { '=' }, new Char[] { ';' }));
                Int32 _audioIndexDeltaLenghth = Int32.Parse(TextParser.ExtractBetweenChars(config, "IndexDeltaLength", new Char[] { '=' }, new Char[] { ';' }));
                Int32 audioBitrate = 0;
                Int32.TryParse(TextParser.ExtractBetweenChars(config, "bitrate", new Char[] { '=' }, new Char[] { ';' }), out audioBitrate);

                frame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(data),
                                            _audioConfig, _audioIndexDeltaLenghth, _audioIndexLength, _audioSizeLength, audioBitrate);
            }
            else if (String.Compare(encodingFormat, Basic.Deprecated.EncodingFormats.G711U.ToString(), true) == 0)
            {
                Byte[] linearPCM = g711Decoder.Push(data);
                if (linearPCM == null)
                    return;

                frame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(linearPCM));
            }
            else if (String.Compare(encodingFormat, Basic.Deprecated.EncodingFormats.G711A.ToString(), true) == 0)
            {
                Byte[] linearPCM = g711Decoder.Push(data);
                if (linearPCM == null)
                    return;

                frame = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(linearPCM));
            }
            else if (String.Compare(encodingFormat, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
            {
                string config = Encoding.ASCII.GetString(rtpClient.AudioConfig.Data, 4 + encodingFormatLength, rtpClient.AudioConfig.Data.Length - 4 - encodingFormatLength);
                // The whole parameter text is one integer scaled by 1000, so "32" gives a rate of
                // 32000.
                frame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data), Int32.Parse(config) * 1000, GBitOrder.Forward);
            }
            else if (String.Compare(encodingFormat, Basic.Deprecated.EncodingFormats.AMRNB.ToString(), true) == 0)
            {
                frame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
            }
            //-------------------------------------------------------------

            if (frame == null)
                return;

            // Audio frames get the same preparation as video frames in OnH264Frame before they are
            // pushed.
            FrameProviderBase2.PrepareFrame(frame);

            PushSoundFrame(frame);
        }

        protected virtual void OnMetadata(Byte[] data, Boolean exportedMetadataFirstFrame)
        {
            if (data != null && data.Length != 0)
            {
            }
        }

        protected virtual void OnRawData(Byte[] data)
        {
            if (data != null && data.Length != 0)
            {
            }
        }
    }
}
