/*
 * Receives camera video and audio over RTSP, first through RtspOverHttpClient3 on a port derived
 * with "80" and, if that attempt returns false, through RtspOverTcpClient3 with "554". Video
 * packets go to a stateful H264FrameSplitter, its output is cut at MJPEG start bytes, and each
 * piece goes to FrameDecoder with StreamId and a FrameIndex the decoder can advance. Audio follows
 * the same encoding-name dispatch as HttpTunnelCameraStream, except that parameter text is decoded
 * as ASCII. Connect, the callback-registration hook and the release hook share _rtspClient, so
 * registration needs a connected client.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Gardalor.Frames.Sound;
using Gardalor.Frames;
using MideDor.DevCon.J2000.Basic.RTP.Core;
using Gardalor.Frames.Video;
using Gardalor.Config;
using Basic.Utils.Network;
using Basic.Deprecated;
using System.Globalization;

namespace MideDor.DevCon 
{
    public abstract class TcpFallbackCameraStream : _4pVxt18GAX9DFqypjzJqALTYCnk 
    {
        protected bool _clientOption;
        protected RtspClient _rtspClient;

        #region QA
        /// <summary>
        /// Получения стрима в Real-Only режиме
        /// </summary>
        protected bool _isRealOnly = true;
        /// <summary>
        /// Пропуск ключевых кадров для 1/2 и 1/4
        /// </summary>
        protected bool _skipKeyFrames = true;
        /// <summary>
        /// Отправляем ping-сообзения
        /// </summary>
        protected bool _sendPing = true;
        #endregion

        /// <summary>
        /// Keeps state between OnVideoData calls; it gets the same _YNIhfQNIH0dmt0M38bFPSfYjKbe
        /// call on every Connect and on every empty packet.
        /// </summary>
        protected H264FrameSplitter Splitter 
            = new H264FrameSplitter();
        protected FixedBlockBuffer _g711Decoder 
            = new FixedBlockBuffer(RawG711UFrame.Granularity());
        public TcpFallbackCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams) 
        {
        }

        protected override bool Connect() 
        {
            RtspStreamType streamType = RtspStreamType.None;
            if (conParams.IsSoundOn) 
            {
                streamType = RtspStreamType.VideoAndAudio;
            } 
            else 
            {
                streamType = RtspStreamType.VideoOnly;
            }
            base.Connect();
            // The same Splitter call that an empty packet triggers runs here, before any packet of
            // the new connection arrives.
            Splitter._YNIhfQNIH0dmt0M38bFPSfYjKbe();
            var result = false;
            #region 1.Параметры подключения смещаем на 80 порт
            Port = int.Parse(NetworkAddressHelper._CgtwW64BXJcQyEJAqDf49HaeiSM(conParams.Address, AddressPart.Port, "80"));
            ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);
            _rtspClient = new RtspOverHttpClient3(
                conParams.Login, conParams.Password, streamType,
                Host, Port, Path,
                conParams.IsNarrow, _skipKeyFrames, _clientOption, _isRealOnly, _sendPing,
                conParams.IsIpv6Enabled);
            // If the HTTP-based client throws here, the exception propagates, so only a false
            // result leads to the fallback.
            result = _rtspClient._fxjccNED6jprLmMEJEd0c92HXNy();
            #endregion
            #region 2.Если подключится не получилось по RTP over HTTP, Параметры подключения смещаем на 554 порт
            if (!result)
            {
                Logger._VtswobqXQCXTwXFCmRtcgAtHVCh("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
                // Port and ContentBase are recomputed the same way with "554", and _rtspClient is
                // replaced by the TCP client.
                Port = int.Parse(NetworkAddressHelper._CgtwW64BXJcQyEJAqDf49HaeiSM(conParams.Address, AddressPart.Port, "554"));
                ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);
                _rtspClient = new RtspOverTcpClient3(
                conParams.Login, conParams.Password, streamType,
                Host, Port, Path,
                conParams.IsNarrow, _skipKeyFrames, _clientOption, _isRealOnly, _sendPing,
                conParams.IsIpv6Enabled);
                 result = _rtspClient._fxjccNED6jprLmMEJEd0c92HXNy();
            }
            #endregion
            // True if either attempt succeeded, and _rtspClient then holds the client that
            // succeeded.
            return result;
        }

        /// <summary>
        /// Same release rule as HttpTunnelCameraStream: nothing happens when no client exists, and
        /// when the client call throws, the field is cleared before the exception is rethrown.
        /// </summary>
        protected override void _56NJlTbynd4yykBaciQu0ZhGCqg() 
        {
            try 
            {
                if (_rtspClient != null) 
                {
                    _rtspClient._ERUxRT0wUQAhYBczM3PtdMPSO6d();
                    _rtspClient = null;
                }
            } 
            catch (Exception) 
            {
                _rtspClient = null;
                throw;
            }
        }

        /// <summary>
        /// Requires the client created by Connect; with a null _rtspClient this throws.
        /// </summary>
        protected override void _QGhb7XG065vwXonpxTuXBsPlFaN() 
        {
            _rtspClient._XAR4VgBqR8iLsTpnMwb38NFZX8f(
                OnVideoData,
                OnAudioData,
                OnExtraData);
        }

        protected virtual void OnVideoData(byte[] data, bool marker) 
        {
            // A null or empty packet triggers the same Splitter call that Connect makes and
            // decodes nothing.
            if (data == null || data.Length == 0) 
            {
                Splitter._YNIhfQNIH0dmt0M38bFPSfYjKbe();
                return;
            }                

            // Splitter receives each packet with its marker flag; a null return means nothing is
            // ready to decode, and the packet produces no output for now.
            byte[] bt = Splitter._Fyo1LB6mcClazK7feTPPvz4d16i(data, marker);
            if (bt != null) 
            {
                // The ready buffer is cut at the start bytes that FrameStartCodes gives for
                // VideoStreamFormats.Mjpeg, so one buffer can yield several frames.
                List<byte[]> frames = H264FrameSplitter._4bNBWC5GAiMCNnGMHGDJQCr1DVe(
                    bt, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.Mjpeg));
                foreach (var newBt in frames) 
                {
                    if (newBt == null || newBt.Length == 0) 
                    {
                        continue;
                    }
                    // FrameIndex is passed by ref, so the decoder can change it and the next piece
                    // sees the updated value.
                    FrameDecoder._ggPtDpevs1Q5kinBU9WAG9rUrac(
                        newBt, 0, newBt.Length, StreamId, ref FrameIndex);
                }
            }                
        }

        /// <summary>
        /// Аудио кадр приходит не такой какой структуры Gardalor,обернуть.
        /// </summary>
        protected virtual void OnAudioData(byte[] data, bool marker) 
        {            
            if (data == null || data.Length == 0) 
            {
                return;
            }			
            // Same layout as in HttpTunnelCameraStream: a 4-byte length, then that many UTF-8
            // bytes of encoding name, then parameter text. A length of 4 puts the name at bytes 4
            // to 7 and the parameters from byte 8.
            int sizeLength = BitConverter.ToInt32(_rtspClient._7UkZvKRMRr1yArfclQI7iheF6YB._tdbjvgEBf6OljiWsjKQfiBjo1Bb, 0);
            string encodingFormat = Encoding.UTF8.GetString(_rtspClient._7UkZvKRMRr1yArfclQI7iheF6YB._tdbjvgEBf6OljiWsjKQfiBjo1Bb, 4, sizeLength).Trim();
            RawSoundFrame soundFrame = null;
            if (string.Compare(encodingFormat, EncodingFormats.AAC.ToString(), true) == 0) 
            {
                // Parameter text is decoded as ASCII, which gives the same string as UTF-8 for
                // ASCII-only input.
                string text = Encoding.ASCII.GetString(_rtspClient._7UkZvKRMRr1yArfclQI7iheF6YB._tdbjvgEBf6OljiWsjKQfiBjo1Bb,
                            4 + sizeLength, _rtspClient._7UkZvKRMRr1yArfclQI7iheF6YB._tdbjvgEBf6OljiWsjKQfiBjo1Bb.Length - 4 - sizeLength);
                // config is parsed as hex, so config=A0 gives 160. The length fields are decimal,
                // and int.Parse throws when any of them is malformed, which aborts this callback.
                int configSizeLength = int.Parse(text.ExtractValue("config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier);
                int lengthSizeLength = int.Parse(text.ExtractValue("SizeLength", new char[] { '=' }, new char[] { ';' }));
                int indexLengthSizeLength = int.Parse(text.ExtractValue("IndexLength", new char[] { '=' }, new char[] { ';' }));
                int indexDeltaLengthSizeLength = int.Parse(text.ExtractValue("IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
                int bitrate = 0;
                // A missing or invalid bitrate leaves 0.
                int.TryParse(text.ExtractValue("bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
                soundFrame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(data),
                    configSizeLength, indexDeltaLengthSizeLength, indexLengthSizeLength, lengthSizeLength,
                    bitrate);
            } 
            else if (string.Compare(encodingFormat, EncodingFormats.MuLow.ToString(), true) == 0) 
            {
                // Both G.711 branches push into the one shared buffer; a null result means this
                // packet yields no frame.
                byte[] newBytes = _g711Decoder.Push(data);
                if (newBytes == null) 
                {
                    return;
                }
                soundFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(newBytes));
            } 
            else if (string.Compare(encodingFormat, EncodingFormats.ALow.ToString(), true) == 0) 
            {
                byte[] newBytes = _g711Decoder.Push(data);
                if (newBytes == null) 
                {
                    return;
                }
                soundFrame = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(newBytes));
            } 
            else if (string.Compare(encodingFormat, EncodingFormats.G726.ToString(), true) == 0) 
            {
                string text = Encoding.ASCII.GetString(_rtspClient._7UkZvKRMRr1yArfclQI7iheF6YB._tdbjvgEBf6OljiWsjKQfiBjo1Bb,
                            4 + sizeLength, _rtspClient._7UkZvKRMRr1yArfclQI7iheF6YB._tdbjvgEBf6OljiWsjKQfiBjo1Bb.Length - 4 - sizeLength);
                // The entire parameter text is parsed as one integer and multiplied by 1000, so
                // text 24 gives 24000.
                soundFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data),
                    int.Parse(text) * 1000, GBitOrder.NetOrder);
            } 
            else if (string.Compare(encodingFormat, EncodingFormats.AMR.ToString(), true) == 0) 
            {
                soundFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
            }            
            // Each branch that builds a frame reaches these two calls, and the first of them is a
            // static member of FrameProviderBase2.
            FrameProviderBase2._joqA0EV3BA2IctdtcOF4qUTF5TaA(soundFrame);
            _mhQgqYh6fSKkL45V915ju4nhpgh(soundFrame);
        }

        /// <summary>
        /// Empty here; derived classes may override it.
        /// </summary>
        protected virtual void OnExtraData(byte[] data) 
        {
        }
    }
}
