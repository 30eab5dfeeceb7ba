/*
 * Receives camera video and audio through an HttpTunnelRtspClient, asking for video plus audio
 * when conParams.IsSoundOn is set and video only otherwise. Connect first resets the identifiers
 * in FrameStreamBase and then opens the client; _QGhb7XG065vwXonpxTuXBsPlFaN hands the client
 * three callbacks, and _56NJlTbynd4yykBaciQu0ZhGCqg releases it. Video packets go unchanged into
 * the inherited Receiver, while audio packets are wrapped in a frame type chosen by an encoding
 * name the client holds. These methods share _rtspClient, so registration must follow a successful
 * Connect and come before the release.
 */
using System;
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
    public abstract class HttpTunnelCameraStream : FrameStreamBase 
    {
        /// <summary>
        /// Passed to the client constructor in Connect; nothing here sets it, so it stays false
        /// unless a derived class changes it.
        /// </summary>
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
        /// Shared by the mu-law and A-law branches of OnAudioData; whenever Push returns null, that
        /// packet yields no frame.
        /// </summary>
        protected FixedBlockBuffer _g711Decoder 
            = new FixedBlockBuffer(RawG711UFrame.Granularity());
        public HttpTunnelCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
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
            // Runs before the client exists, so identifiers and counters are reset before any data
            // can arrive.
            base.Connect();
            _rtspClient = new HttpTunnelRtspClient(
                conParams.Login, conParams.Password, streamType,
                Host, Port, Path,
                conParams.IsNarrow, _skipKeyFrames, _clientOption, _isRealOnly, _sendPing,
                conParams.IsIpv6Enabled);
            // The client call's boolean becomes Connect's result; unlike TcpFallbackCameraStream,
            // no second transport is tried.
            return _rtspClient._fxjccNED6jprLmMEJEd0c92HXNy(); 
        }

        /// <summary>
        /// The null check makes repeated calls harmless. If the client call throws, the field is
        /// still cleared before rethrowing, so a later call won't touch that client again.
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
        /// Uses _rtspClient without a null check, so it must run after Connect and before the
        /// release method clears the field.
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
            if (data == null || data.Length == 0) 
            {
                return;
            }			
            Receiver._ggPtDpevs1Q5kinBU9WAG9rUrac(data, 0, data.Length);                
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
            // The client's _tdbjvgEBf6OljiWsjKQfiBjo1Bb buffer holds a 4-byte length in machine
            // byte order, then that many bytes of encoding name, then parameter text to the end;
            // if the length reads 3, the name is bytes 4 to 6 and the parameters start at byte 7.
            int sizeLength = BitConverter.ToInt32(_rtspClient._7UkZvKRMRr1yArfclQI7iheF6YB._tdbjvgEBf6OljiWsjKQfiBjo1Bb, 0);
            string encodingFormat = Encoding.UTF8.GetString(_rtspClient._7UkZvKRMRr1yArfclQI7iheF6YB._tdbjvgEBf6OljiWsjKQfiBjo1Bb, 4, sizeLength).Trim();
            RawSoundFrame soundFrame = null;
            // Names match ignoring case, so aac and AAC pick the same branch.
            if (string.Compare(encodingFormat, EncodingFormats.AAC.ToString(), true) == 0) 
            {
                string text = Encoding.UTF8.GetString(_rtspClient._7UkZvKRMRr1yArfclQI7iheF6YB._tdbjvgEBf6OljiWsjKQfiBjo1Bb,
                            4 + sizeLength, _rtspClient._7UkZvKRMRr1yArfclQI7iheF6YB._tdbjvgEBf6OljiWsjKQfiBjo1Bb.Length - 4 - sizeLength);
                // Parameters are key=value pairs ending with ';'. config is read as hex, so
                // config=1210 gives 4624, while the three length fields are decimal, and int.Parse
                // throws if any of them is malformed.
                int configSizeLength = int.Parse(text.ExtractValue("config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier);
                int lengthSizeLength = int.Parse(text.ExtractValue("SizeLength", new char[] { '=' }, new char[] { ';' }));
                int indexLengthSizeLength = int.Parse(text.ExtractValue("IndexLength", new char[] { '=' }, new char[] { ';' }));
                int indexDeltaLengthSizeLength = int.Parse(text.ExtractValue("IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
                int bitrate = 0;
                // bitrate is optional: TryParse leaves 0 when it is absent or not a number.
                int.TryParse(text.ExtractValue("bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
                soundFrame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(data),
                    configSizeLength, indexDeltaLengthSizeLength, indexLengthSizeLength, lengthSizeLength,
                    bitrate);
            } 
            else if (string.Compare(encodingFormat, EncodingFormats.MuLow.ToString(), true) == 0) 
            {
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
                string text = Encoding.UTF8.GetString(_rtspClient._7UkZvKRMRr1yArfclQI7iheF6YB._tdbjvgEBf6OljiWsjKQfiBjo1Bb,
                    4 + sizeLength, _rtspClient._7UkZvKRMRr1yArfclQI7iheF6YB._tdbjvgEBf6OljiWsjKQfiBjo1Bb.Length - 4 - sizeLength);
                // The whole parameter text must be one integer, scaled by 1000: text 32 gives
                // 32000.
                soundFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data),
                    int.Parse(text) * 1000, GBitOrder.NetOrder);
            } 
            else if (string.Compare(encodingFormat, EncodingFormats.AMR.ToString(), true) == 0) 
            {
                soundFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
            }            
            FrameProviderBase2._joqA0EV3BA2IctdtcOF4qUTF5TaA(soundFrame);
            _mhQgqYh6fSKkL45V915ju4nhpgh(soundFrame);
        }

        /// <summary>
        /// Does nothing here; derived classes may override it to use the extra data.
        /// </summary>
        protected virtual void OnExtraData(byte[] data) 
        {
        }		
    }
}
