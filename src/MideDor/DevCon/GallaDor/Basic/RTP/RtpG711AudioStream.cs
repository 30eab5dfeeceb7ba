/*
 * Receives an RTP stream through an RtspReceiverWithCodecHeader and treats every sound packet as
 * G.711 u-law. Connect resets both buffers and returns the result of one Open, with no fallback.
 * RegisterCallbacks needs the receiver created by Connect. Video is assembled, split at H.264
 * start codes and decoded. Sound is collected in fixed blocks before frames are built.
 */
using System;
using System.Collections.Generic;

namespace MideDor.DevCon.GallaDor.Basic.RTP
{
    using MideDor.DevCon.GallaDor.Basic.RTP.Core;

    public abstract class RtpG711AudioStream : RtpStreamBase
    {
        protected RtspReceiverWithCodecHeader _activeConnection = null;
        protected bool _isSoundEnabled = true;
        protected FrameSplitter4 frameSplitter = new FrameSplitter4();
        /// <summary>
        /// Sound is always read as u-law, whatever codec the camera uses. Connect resets this
        /// buffer rather than replacing it.
        /// </summary>
        protected FixedBlockBuffer g711Transcoder = new FixedBlockBuffer(Gardalor.Frames.Sound.RawG711UFrame.Granularity());

        public RtpG711AudioStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        protected override bool Connect()
        {
            // Same mapping as the other RTP streams: the sound flag picks VideoAndAudio or
            // VideoOnly, and motion detection adds metadata.
            NetworkStreamType networkStream = NetworkStreamType.None;
            if (this.conParams.IsSoundOn) networkStream = NetworkStreamType.VideoAndAudio;
            else networkStream = NetworkStreamType.VideoOnly;
            if (this.conParams.IsCamMDEnabled)
            {
                if (networkStream == NetworkStreamType.VideoAndAudio) networkStream = NetworkStreamType.VideoaAndAudioAndMetadata;
                else networkStream = NetworkStreamType.VideoAndMetadata;
            }
            base.Connect();
            // Both buffers are cleared before the receiver is created, so bytes from the last
            // session are not joined to new packets.
            this.g711Transcoder.Reset();
            this.frameSplitter.Reset();
            this._activeConnection = new RtspReceiverWithCodecHeader(this.conParams.Login, this.conParams.Password, networkStream, this.Host, this.Port, this.Path, this.conParams.IsNarrow, this._isSoundEnabled, this.conParams.IsIpv6Enabled);
            return this._activeConnection.Open();
        }

        protected override void Disconnect()
        {
            try
            {
                // The field is cleared even when Close throws, and the exception is still
                // rethrown.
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
            if (b == null || b.Length == 0)
            {
                // An empty packet drops any partly assembled frame.
                this.frameSplitter.Reset();
                return;
            }
            byte[] inArr = this.frameSplitter.AddPacket(b, c);
            if (inArr != null)
            {
                // Each non-empty piece between H.264 start codes is decoded, and the decoder
                // advances FrameIndex by reference.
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

            // A frame is built, added to FrameProviderBase2 and reported to the base class only
            // once Push returns a complete block.
            byte[] res = this.g711Transcoder.Push(b);
            if (res != null)
            {
                Gardalor.Frames.Sound.RawG711UFrame frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(res));
                FrameProviderBase2.AddFrame(frame);
                base.OnFrameReceived(frame);
            }
        }

        protected virtual void OnMetadataReceived(byte[] b, bool c)
        {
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
            // Uses the receiver set by Connect, so calling this first throws
            // NullReferenceException.
            this._activeConnection.SetCallbacks(new Action<byte[], bool>(this.OnVideoDataReceived), new Action<byte[], bool>(this.OnSoundDataReceived), new Action<byte[], bool>(this.OnMetadataReceived), new Action<byte[]>(this.OnEventReceived));
        }
    }
}
