/*
 * Receives one RTP camera stream over a TcpRtpConnection and turns its packets into frames.
 * Connect picks the stream type, resets the video splitter and returns the result of a single
 * Open. RegisterCallbacks needs the connection Connect creates, and routes video, sound, metadata
 * and event data to the handlers below. Video packets collect in frameSplitter, then are split at
 * H.264 start codes and decoded. Sound packets are read by the codec name in the connection's
 * SoundInfo header, and codecs with no branch are dropped.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MideDor.DevCon.GallaDor.Basic.RTP
{
    using MideDor.DevCon.GallaDor.Basic.RTP.Core;

    public abstract class RtpOverHttpStream : RtpStreamBase
    {
        /// <summary>
        /// Read only in Connect and passed to the connection constructor, so changes apply on the
        /// next Connect.
        /// </summary>
        protected bool _isReconnecting = false;
        protected TcpRtpConnection _activeConnection = null;
        protected bool _isVideoEnabled = true;
        protected bool _isSoundEnabled = true;
        protected bool _isRetryEnabled = true;
        protected bool _isKeepAliveEnabled = true;
        /// <summary>
        /// Holds video packets until AddPacket returns a complete buffer; reset by Connect and by
        /// an empty packet.
        /// </summary>
        protected FrameSplitter4 frameSplitter = new FrameSplitter4();
        protected FixedBlockBuffer g711Transcoder = new FixedBlockBuffer(Gardalor.Frames.Sound.RawG711UFrame.Granularity());

        public RtpOverHttpStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        protected override bool Connect()
        {
            // Worked case: sound off with motion detection on gives VideoAndMetadata, and sound on
            // with it off gives VideoAndAudio.
            NetworkStreamType networkStream = NetworkStreamType.None;
            if (this.conParams.IsSoundOn) networkStream = NetworkStreamType.VideoAndAudio;
            else networkStream = NetworkStreamType.VideoOnly;
            if (this.conParams.IsCamMDEnabled)
            {
                if (networkStream == NetworkStreamType.VideoAndAudio) networkStream = NetworkStreamType.VideoaAndAudioAndMetadata;
                else networkStream = NetworkStreamType.VideoAndMetadata;
            }
            // The splitter is cleared after base.Connect, so old partial data cannot reach the new
            // session.
            base.Connect();
            this.frameSplitter.Reset();
            // There is no fallback: whatever Open returns becomes the result of Connect.
            this._activeConnection = new TcpRtpConnection(this.conParams.Login, this.conParams.Password, networkStream, this.Host, this.Port, this.Path, this.conParams.IsNarrow, this._isSoundEnabled, this._isReconnecting, this._isVideoEnabled, this._isRetryEnabled, this._isKeepAliveEnabled, this.conParams.IsIpv6Enabled);
            return this._activeConnection.Open();
        }

        protected override void Disconnect()
        {
            try
            {
                // The connection is cleared even when Close throws, and the exception still
                // reaches the caller.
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

        protected virtual void OnVideoDataReceived(byte[] b, bool c)
        {
            // A null or empty packet drops the partial frame held by the splitter.
            if (b == null || b.Length == 0)
            {
                this.frameSplitter.Reset();
                return;
            }
            byte[] inArr = this.frameSplitter.AddPacket(b, c);
            if (inArr != null)
            {
                // Each non-empty piece is decoded, with FrameIndex passed by reference so the
                // decoder can advance it.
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

            // Header layout: a 4-byte Int32 length N, then N bytes of UTF-8 codec name, then ASCII
            // parameters. It is read again for each packet.
            int iHeaderLength = BitConverter.ToInt32(this._activeConnection.SoundInfo.Header, 0);
            string sEncoding = System.Text.Encoding.UTF8.GetString(this._activeConnection.SoundInfo.Header, 4, iHeaderLength).Trim();

            Gardalor.Frames.Sound.RawSoundFrame frame = null;
            // Names are compared ignoring case. There is no A-law branch here, so an alaw stream,
            // like any unmatched name, yields no frames.
            if (string.Compare(sEncoding, global::Basic.Deprecated.EncodingFormats.aac.ToString(), true) == 0)
            {
                string sHeader = System.Text.Encoding.ASCII.GetString(this._activeConnection.SoundInfo.Header, 4 + iHeaderLength, this._activeConnection.SoundInfo.Header.Length - 4 - iHeaderLength);
                // config is hex, so config=1210 gives 4624. The next three fields use int.Parse
                // and throw on bad text, while bitrate falls back to 0 through TryParse.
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
                // Push returns null until it holds a full block, and then this packet makes no
                // frame.
                byte[] target = this.g711Transcoder.Push(b);
                if (target == null) return;
                frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(target));
            }
            else if (string.Compare(sEncoding, global::Basic.Deprecated.EncodingFormats.g726.ToString(), true) == 0)
            {
                string sHeader = System.Text.Encoding.ASCII.GetString(this._activeConnection.SoundInfo.Header, 4 + iHeaderLength, this._activeConnection.SoundInfo.Header.Length - 4 - iHeaderLength);
                // The parameter text must be an integer and is scaled by 1000, so 32 becomes
                // 32000.
                frame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(sHeader) * 1000, Gardalor.Frames.Sound.GBitOrder.left_to_right);
            }
            else if (string.Compare(sEncoding, global::Basic.Deprecated.EncodingFormats.amr.ToString(), true) == 0)
            {
                frame = new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
            }

            if (frame == null) return;
            // Frames are added to FrameProviderBase2 before the base class is notified.
            FrameProviderBase2.AddFrame(frame);
            base.OnFrameReceived(frame);
        }

        protected virtual void OnMetadataReceived(byte[] b, bool c)
        {
            // Metadata and event payloads are ignored here, and subclasses can override these
            // handlers.
            if (b == null || b.Length == 0)
                return;
        }

        protected virtual void OnEventReceived(byte[] b)
        {
            if (b == null || b.Length == 0)
                return;
        }

        protected override void RegisterCallbacks()
        {
            // Needs the connection from Connect, and throws NullReferenceException if called
            // earlier.
            this._activeConnection.SetCallbacks(new Action<byte[], bool>(this.OnVideoDataReceived), new Action<byte[], bool>(this.OnSoundDataReceived), new Action<byte[], bool>(this.OnMetadataReceived), new Action<byte[]>(this.OnEventReceived));
        }
    }
}
