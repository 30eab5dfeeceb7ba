/*
 * Receives one RTP camera stream and turns its packets into frames. Connect first opens an HTTP
 * connection, and if Open returns false it logs the error and opens a TCP connection with the same
 * arguments. RegisterCallbacks then routes the connection's video, sound, metadata and event data
 * into the handlers below, so it depends on Connect having set _activeConnection. Video packets
 * build up in frameSplitter until a whole buffer is ready, which is cut at H.264 start codes and
 * decoded. Sound packets are read by the codec name found in the connection's SoundInfo header.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MideDor.DevCon.GallaDor.Basic.RTP
{
    using MideDor.DevCon.GallaDor.Basic.RTP.Core;

    public abstract class RtpAutoTransportStream : RtpStreamBase
    {
        /// <summary>
        /// These flags are read only in Connect, where they are passed to the connection
        /// constructor, so a change takes effect on the next Connect.
        /// </summary>
        protected bool _isReconnecting = false;
        protected IRtpConnection _activeConnection = null;
        protected bool _isVideoEnabled = true;
        protected bool _isSoundEnabled = true;
        protected bool _isKeepAliveEnabled = true;
        protected bool _isRetryEnabled = true;
        /// <summary>
        /// Holds video packets across callbacks until AddPacket returns a complete buffer; Connect
        /// and an empty video packet both reset it.
        /// </summary>
        protected FrameSplitter4 frameSplitter = new FrameSplitter4();
        /// <summary>
        /// Both G.711 branches share this sound buffer, and Connect replaces it with a new
        /// G711Decoder built with the same u-law granularity.
        /// </summary>
        protected FixedBlockBuffer g711Transcoder = new FixedBlockBuffer(Gardalor.Frames.Sound.RawG711UFrame.Granularity());

        public RtpAutoTransportStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        protected override bool Connect()
        {
            // Worked cases: sound on with camera motion detection on gives
            // VideoaAndAudioAndMetadata, and both off gives VideoOnly. None is only a starting
            // value and is always overwritten.
            NetworkStreamType networkStream = NetworkStreamType.None;
            if (this.conParams.IsSoundOn) networkStream = NetworkStreamType.VideoAndAudio;
            else networkStream = NetworkStreamType.VideoOnly;
            if (this.conParams.IsCamMDEnabled)
            {
                if (networkStream == NetworkStreamType.VideoAndAudio) networkStream = NetworkStreamType.VideoaAndAudioAndMetadata;
                else networkStream = NetworkStreamType.VideoAndMetadata;
            }
            // base.Connect runs before the new connection is created, and the splitter is cleared
            // so bytes left from an earlier session cannot join the first frame of this one.
            base.Connect();
            this.frameSplitter.Reset();
            this.g711Transcoder = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());
            bool flag = false;
            // HTTP is tried first. The TCP Open result is what Connect returns after a failed HTTP
            // Open, and an exception thrown by Open is not caught here.
            this._activeConnection = new HttpRtpConnection(this.conParams.Login, this.conParams.Password, networkStream, this.Host, this.Port, this.Path, this.conParams.IsNarrow, this._isSoundEnabled, this._isReconnecting, this._isVideoEnabled, this._isRetryEnabled, this._isKeepAliveEnabled, this.conParams.IsIpv6Enabled);
            flag = this._activeConnection.Open();
            if (!flag)
            {
                Logger.Error("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
                this._activeConnection = new TcpRtpConnection(this.conParams.Login, this.conParams.Password, networkStream, this.Host, this.Port, this.Path, this.conParams.IsNarrow, this._isSoundEnabled, this._isReconnecting, this._isVideoEnabled, this._isRetryEnabled, this._isKeepAliveEnabled, this.conParams.IsIpv6Enabled);
                flag = this._activeConnection.Open();
            }
            return flag;
        }

        protected override void Disconnect()
        {
            // The field is cleared even when Close throws, and the exception is rethrown, so a
            // later Disconnect does nothing and Connect starts from a null connection.
            try
            {
                if (this._activeConnection != null)
                {
                    this._activeConnection.Close();
                    this._activeConnection = null;
                }
            }
            catch (Exception)
            {
                this._activeConnection = null;
                throw;
            }
        }

        protected override void RegisterCallbacks()
        {
            // Needs the _activeConnection set by Connect; called before Connect it throws
            // NullReferenceException.
            this._activeConnection.SetCallbacks(new Action<byte[], bool>(this.OnVideoDataReceived), new Action<byte[], bool>(this.OnSoundDataReceived), new Action<byte[], bool>(this.OnMetadataReceived), new Action<byte[]>(this.OnEventReceived));
        }

        protected virtual void OnVideoDataReceived(byte[] b, bool c)
        {
            // A null or empty packet throws away any partly built frame in the splitter.
            if (b == null || b.Length == 0)
            {
                this.frameSplitter.Reset();
                return;
            }
            byte[] inArr = this.frameSplitter.AddPacket(b, c);
            if (inArr != null)
            {
                // A completed buffer may hold several units, so each non-empty piece is decoded on
                // its own. FrameIndex is passed by reference so the decoder can advance the shared
                // counter.
                List<byte[]> list = FrameSplitter4.Split(inArr, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264));
                foreach (byte[] byteFrame in list)
                {
                    if (byteFrame != null && byteFrame.Length != 0)
                        FrameDecoder.Decode(byteFrame, 0, byteFrame.Length, this.StreamId, ref this.FrameIndex);
                }
                
            }
        }

        protected virtual void OnSoundDataReceived(byte[] b, bool c)
        {
            if (b == null || b.Length == 0) return;

            // Header layout as read here: a 4-byte Int32 length N in machine byte order, then N
            // bytes of UTF-8 codec name, then ASCII format parameters. It is parsed again for
            // every packet.
            int iHeaderLength = BitConverter.ToInt32(this._activeConnection.SoundInfo.Header, 0);
            string sEncoding = System.Text.Encoding.UTF8.GetString(this._activeConnection.SoundInfo.Header, 4, iHeaderLength).Trim();

            Gardalor.Frames.Sound.RawSoundFrame frame = null;
            // Names are compared ignoring case. A name that matches no branch leaves frame null,
            // so the packet is dropped.
            if (string.Compare(sEncoding, global::Basic.Deprecated.EncodingFormats.aac.ToString(), true) == 0)
            {
                string sHeader = System.Text.Encoding.ASCII.GetString(this._activeConnection.SoundInfo.Header, 4 + iHeaderLength, this._activeConnection.SoundInfo.Header.Length - 4 - iHeaderLength);
                // config is read as hex, so config=1210 gives 0x1210 = 4624. int.Parse throws on a
                // missing or non-numeric config, SizeLength, IndexLength or IndexDeltaLength,
                // while bitrate goes through TryParse and is 0 on failure.
                int iSoundType = int.Parse(TextParser.ExtractBetweenChars(sHeader, "config", new char[1] {
                '='
            }, new char[1] {
                ';'
            }), System.Globalization.NumberStyles.AllowHexSpecifier);
                int iSizeLength = int.Parse(TextParser.ExtractBetweenChars(sHeader, "SizeLength", new char[1] {
                '='
            }, new char[1] {
                ';'
            }));
                int iIndexLength = int.Parse(TextParser.ExtractBetweenChars(sHeader, "IndexLength", new char[1] {
                '='
            }, new char[1] {
                ';'
            }));
                int iIndexDeltaLength = int.Parse(TextParser.ExtractBetweenChars(sHeader, "IndexDeltaLength", new char[1] {
                '='
            }, new char[1] {
                ';'
            }));
                int iBitRate = 0;
                int.TryParse(TextParser.ExtractBetweenChars(sHeader, "bitrate", new char[1] {
                '='
            }, new char[1] {
                ';'
            }), out iBitRate);
                frame = new Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), iSoundType, iIndexDeltaLength, iIndexLength, iSizeLength, iBitRate);
            }
            else if (string.Compare(sEncoding, global::Basic.Deprecated.EncodingFormats.ulaw.ToString(), true) == 0)
            {
                // Push returns null while a block is still incomplete, and then this packet yields
                // no frame yet.
                byte[] target = this.g711Transcoder.Push(b);
                if (target == null) return;
                frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(target));
            }
            else if (string.Compare(sEncoding, global::Basic.Deprecated.EncodingFormats.alaw.ToString(), true) == 0)
            {
                byte[] target = this.g711Transcoder.Push(b);
                if (target == null) return;
                frame = new Gardalor.Frames.Sound.RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(target));
            }
            else if (string.Compare(sEncoding, global::Basic.Deprecated.EncodingFormats.g726.ToString(), true) == 0)
            {
                string sHeader = System.Text.Encoding.ASCII.GetString(this._activeConnection.SoundInfo.Header, 4 + iHeaderLength, this._activeConnection.SoundInfo.Header.Length - 4 - iHeaderLength);
                // The whole parameter text must be an integer, which is scaled by 1000: a value of
                // 32 gives 32000.
                frame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(sHeader) * 1000, Gardalor.Frames.Sound.GBitOrder.left_to_right);
            }
            else if (string.Compare(sEncoding, global::Basic.Deprecated.EncodingFormats.amr.ToString(), true) == 0)
            {
                frame = new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
            }

            if (frame == null) return;
            // Each frame goes to FrameProviderBase2 first and is then reported through the base
            // class.
            FrameProviderBase2.AddFrame(frame);
            base.OnFrameReceived(frame);
        }

        protected virtual void OnMetadataReceived(byte[] b, bool c)
        {
            // Metadata and event payloads are ignored here, and a subclass can override these
            // handlers to use them.
            if (b == null || b.Length == 0)
                return;
        }

        protected virtual void OnEventReceived(byte[] b)
        {
            if (b == null || b.Length == 0)
                return;
        }
    }
}
