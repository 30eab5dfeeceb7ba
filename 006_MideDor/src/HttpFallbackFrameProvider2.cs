/*
 * Connects to a camera over RTSP, first tunnelled through HTTP and, if that fails, over plain TCP,
 * and turns received packets into frames. Connect builds the client, RegisterHandlers routes its
 * video, sound and control callbacks here, and Disconnect closes it. Video bytes go to the
 * inherited frameDispatcher. Sound packets are classified by a media format name read from the
 * client's realtime header and wrapped as AAC, G.711 A-law, G.726 or GSM-AMR frames.
 * RegisterHandlers and the sound handler dereference client, so they need a prior Connect.
 */
using System;
using System.Linq;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Basic.WithSound;
using Intellect.Utils;
using Basic.Deprecated;
using Basic.Utils;

public abstract class HttpFallbackFrameProvider2 : FrameProviderBase3 {
    protected bool UseHttpTunnel;
    protected RtspClientBase client;

    protected bool AllowAudioStream = true;
    protected bool AllowVideoStream = true;
    protected bool AllowHttpTunnel = true;

    protected G711Decoder g711Transcoder = new G711Decoder(RawG711UFrame.Granularity());

    public HttpFallbackFrameProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {
    }

    protected override bool Connect() {
        MideDor.DevCon.Huviron.Basic.RTP.Core.RtspStreamType tp = MideDor.DevCon.Huviron.Basic.RTP.Core.RtspStreamType.None;

        // With sound on, the client is asked for both video and audio; otherwise video only.
        if (base.conParams.IsSoundOn) {
            tp = MideDor.DevCon.Huviron.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
        } else {
            tp = MideDor.DevCon.Huviron.Basic.RTP.Core.RtspStreamType.VideoOnly;
        }

        // Stream and channel identifiers are reset before either transport is tried, so both
        // attempts share them.
        base.Connect();

        bool r = false;
        this.client = new RtpOverHttpClient2(conParams.Login, conParams.Password, tp, this.Host, this.Port, this.Path, conParams.IsNarrow, this.AllowVideoStream, this.UseHttpTunnel, this.AllowAudioStream, this.AllowHttpTunnel, conParams.IsIpv6Enabled);
        r = this.client.Open();
        if (!r) {
            // try to use RTP over TCP when RTP over HTTP is failed

            Logger.Warn("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
            // The port from conParams.Address replaces the HTTP port, with "554" passed as the
            // fallback value. Int32.Parse throws if that part is not a number. The changed Port
            // and ContentBase remain after Connect returns.
            this.Port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "554"));
            this.ContentBase = string.Format("rtsp://{0}:{1}{2}", this.Host, this.Port, this.Path);

            this.client = new RtpOverTcpClient3(conParams.Login, conParams.Password, tp, this.Host, this.Port, this.Path, conParams.IsNarrow, this.AllowVideoStream, this.UseHttpTunnel, this.AllowAudioStream, this.AllowHttpTunnel, conParams.IsIpv6Enabled);
            r = this.client.Open();
        }


        return r;
    }

    protected override void Disconnect() {
        try {
            if (this.client != null) {
                this.client.Close();
                this.client = null;
            }
        } catch (Exception ex) {
            // client is cleared even when Close throws, so a later Disconnect does not close the
            // same object again, while the exception still reaches the caller.
            this.client = null;
            throw;
        }
    }

    protected override void RegisterHandlers() {
        this.client.ListenRtsp(this.OnVideoPacketReceived, this.OnSoundPacketReceived, this.OnControlDataReceived);
    }
    protected virtual void OnVideoPacketReceived(Byte[] b, bool synchro) {
        if (b == null || b.Length == 0) {
            return;
        }

        // Bytes of any size are appended to frameDispatcher, whose FrameReady handler OnMjpegFrame
        // publishes each finished frame. The synchro flag is not used.
        this.frameDispatcher.Append(b, 0, b.Length);
        return;
    }
    protected virtual void OnSoundPacketReceived(Byte[] b, bool synchro) {
        if (b == null || b.Length == 0) {
            return;
        }

        /// bytes[0..3] - length of  LTV header
        /// bytes[4..lengthOfLTVHeader-1]
        /// media format: It can be: MJPG,H.264,MPEG-A-4,G.726,G.711-Alaw,G.711-Ulaw,G.722.1C,ADPCM,MPEG layer3,MPEG layer2,MPEG-A-2,GSM-AMR

        if (this.client.RealtimeContext.Header == null || this.client.RealtimeContext.Header.Length < 4) {
            return;
        }

        // The header begins with a four-byte length in machine byte order that must fit in the
        // remaining bytes. For example, with a 20-byte header and a length of 6, bytes 4..9 hold
        // the format name and bytes 10..19 hold the codec parameters.
        int lengthOfLTVHeader = BitConverter.ToInt32(this.client.RealtimeContext.Header, 0);
        if (lengthOfLTVHeader < 0 || lengthOfLTVHeader > this.client.RealtimeContext.Header.Length - 4) {
            return;
        }

        string mediaFormatName = Encoding.UTF8.GetString(this.client.RealtimeContext.Header, 4, lengthOfLTVHeader).Trim();

        RawSoundFrame f = null;

        // Format names are compared case-insensitively, and a name matching no branch leaves f
        // null.
        if (string.Compare(mediaFormatName, EncodingFormats.RTPAAC.ToString(), true) == 0) {
            // media format = AAC. RTPAAC

            string h = Encoding.ASCII.GetString(this.client.RealtimeContext.Header, 4 + lengthOfLTVHeader, this.client.RealtimeContext.Header.Length - 4 - lengthOfLTVHeader);
            int config;
            int sizeDigitLength;
            int streamId;
            int streamIdDigit;
            // Parameter text is read as ASCII semicolon-separated key=value pairs, and config is
            // parsed as hexadecimal. If any of the four required keys is missing or unparsable,
            // the packet is dropped.
            if (!Int32.TryParse(ConfigParser.ExtractValue(h, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.CurrentCulture, out config)
                || !Int32.TryParse(ConfigParser.ExtractValue(h, "SizeLength", new char[] { '=' }, new char[] { ';' }), out sizeDigitLength)
                || !Int32.TryParse(ConfigParser.ExtractValue(h, "IndexLength", new char[] { '=' }, new char[] { ';' }), out streamId)
                || !Int32.TryParse(ConfigParser.ExtractValue(h, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }), out streamIdDigit)) {
                return;
            }
            int bitrate = 0;
            // bitrate is optional and stays 0 when it is absent.
            Int32.TryParse(ConfigParser.ExtractValue(h, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            // IndexDeltaLength (streamIdDigit) is passed before IndexLength (streamId), then
            // SizeLength.
            f = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), config, streamIdDigit, streamId, sizeDigitLength, bitrate);
        } else if (string.Compare(mediaFormatName, EncodingFormats.G711ALAW.ToString(), true) == 0) {
            // media format = RAWUNPACKEDG711ALAW

            byte[] d = this.g711Transcoder.Decode(b);
            if (d == null)
                return;
            // The decoder's output, not the raw packet, is wrapped.
            f = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(d));
        } else if (string.Compare(mediaFormatName, EncodingFormats.G726_16K.ToString(), true) == 0) {
            // media format = RAWUNPACKEDG726_16K

            string h = Encoding.ASCII.GetString(this.client.RealtimeContext.Header, 4 + lengthOfLTVHeader, this.client.RealtimeContext.Header.Length - 4 - lengthOfLTVHeader);

            int rate;
            // The parameter text must be a bare integer, for example "16", which gives a rate of
            // 16000.
            if (!Int32.TryParse(h, out rate)) {
                return;
            }

            f = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), rate * 1000, GBitOrder.fmLeftToRight);
        } else if (string.Compare(mediaFormatName, EncodingFormats.GSMAMR.ToString(), true) == 0) {
            // media format = RAWUNPACKEDGSMAMR
            f = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }

        // The static NotifyFrame receives the frame before the inherited OnSoundFrame.
        FrameProviderBase2.NotifyFrame(f);
        base.OnSoundFrame(f);
    }

    protected virtual void OnControlDataReceived(byte[] b) {
        if (b != null && b.Length != 0) {
        }
    }
}
