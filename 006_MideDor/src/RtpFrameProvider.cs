/*
 * Connects to a camera by RTSP using RTP over TCP only, with no HTTP attempt, and converts what
 * the client delivers into frames. Connect creates and opens the client, RegisterHandlers hands it
 * this class's three callbacks, and Disconnect closes it. Video bytes flow into frameDispatcher.
 * Sound packets are typed by a format name taken from the client's realtime header, then wrapped
 * and published. RegisterHandlers and the sound handler use client directly, so they rely on
 * Connect having run.
 */
using System;
using System.Linq;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Basic.Utils;
using Basic.Deprecated;


public abstract class RtpFrameProvider : FrameProviderBase3
{
    protected bool UseHttpTunnel;
    protected RtspClientBase client;

    protected bool AllowAudioStream = true;
    protected bool AllowVideoStream = true;
    protected bool AllowHttpTunnel = true;


    protected G711Decoder g711Transcoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtpFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType tp = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.None;

        // IsSoundOn selects whether audio is requested along with video.
        if ( conParams.IsSoundOn) {
            tp = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
        } else {
            tp = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;
        }

        // A new StreamId and ChannelId, with counters at zero, are set before the client is built.
        base.Connect();

        this.client = new RtpOverTcpClient3(conParams.Login, conParams.Password, tp, this.Host, this.Port, this.Path, conParams.IsNarrow,  this.AllowVideoStream, this.UseHttpTunnel, this.AllowAudioStream, this.AllowHttpTunnel, conParams.IsIpv6Enabled);
        // The result of Open is returned as is, and no other transport is tried on failure.
        return this.client.Open();
    }

    protected override void Disconnect()
    {
        try {
            if (client != null) {
                client.Close();
                client = null;
            }
        }
        catch (Exception ex) {
            // Clearing client before rethrowing keeps a failed Close from being repeated by the
            // next Disconnect.
            client = null;
            throw;
        }
    }

    protected override void RegisterHandlers()
    {
        this.client.ListenRtsp(this.OnVideoPacketReceived, this.OnSoundPacketReceived, this.OnControlDataReceived);
    }
    protected virtual void OnVideoPacketReceived(Byte[] b, bool synchro)
    {
        if (b == null || b.Length == 0)
            return;

        // frameDispatcher gathers these bytes and raises OnMjpegFrame once a frame is complete.
        // The synchro flag is ignored.
        this.frameDispatcher.Append(b,0,b.Length);
        return;
    }
    protected virtual void OnSoundPacketReceived(Byte[] b, bool synchro)
    {
        if (b == null || b.Length == 0)
            return;

        /// bytes[0..3] - length of  LTV header
        /// bytes[4..lengthOfTVHeader-1]
        /// media format: It can be: MJPG,H.264,MPEG-A-4,G.726,G.711-Alaw,G.711-Ulaw,G.722.1C,ADPCM,MPEG layer3,MPEG layer2,MPEG-A-2,GSM-AMR

        if (client.RealtimeContext.Header == null || client.RealtimeContext.Header.Length < 4)
            return;

        // The first four bytes give the name length in machine byte order, and it may not exceed
        // Header.Length - 4. For example, a 12-byte header with a length of 3 gives name bytes
        // 4..6 and parameter bytes 7..11.
        int lengthOfLTVHeader         = BitConverter.ToInt32(client.RealtimeContext.Header, 0);
        if (lengthOfLTVHeader < 0 || lengthOfLTVHeader > client.RealtimeContext.Header.Length - 4)
            return;

        string mediaFormatName        = Encoding.UTF8.GetString(client.RealtimeContext.Header, 4, lengthOfLTVHeader).Trim();

        RawSoundFrame f               = null;

        // Matching against EncodingFormats names ignores case, and f stays null for any other
        // name.
        if (string.Compare(mediaFormatName, EncodingFormats.RTPAAC.ToString(), true) == 0) {
            // media format = AAC. RTPAAC

            string h = Encoding.UTF8.GetString(client.RealtimeContext.Header, 4 + lengthOfLTVHeader, client.RealtimeContext.Header.Length - 4 - lengthOfLTVHeader);
            int config;
            int sizeDigitLength;
            int streamId;
            int streamIdDigit;
            // Parameter text is decoded as UTF-8 here and parsed as key=value pairs split by ';'.
            // config is read in hexadecimal, and a failure on any required key ends the handler
            // without publishing.
            if (!Int32.TryParse(ConfigParser.ExtractValue(h, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.CurrentCulture, out config)
                || !Int32.TryParse(ConfigParser.ExtractValue(h, "SizeLength", new char[] { '=' }, new char[] { ';' }), out sizeDigitLength)
                || !Int32.TryParse(ConfigParser.ExtractValue(h, "IndexLength", new char[] { '=' }, new char[] { ';' }), out streamId)
                || !Int32.TryParse(ConfigParser.ExtractValue(h, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }), out streamIdDigit))
                return;
            
            int bitrate = 0;
            // bitrate is left at 0 when the key is missing or not numeric.
            Int32.TryParse( ConfigParser.ExtractValue(h, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            // The constructor takes IndexDeltaLength, then IndexLength, then SizeLength.
            f = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), config, streamIdDigit, streamId, sizeDigitLength, bitrate);
        }
        else if (string.Compare(mediaFormatName, EncodingFormats.G711ALAW.ToString(), true) == 0) {
            // media format = RAWUNPACKEDG711ALAW

            byte[] a = this.g711Transcoder.Decode(b);
            // A null decode result ends the handler, and the decoded bytes become the frame.
            if (a == null)
                return;

            f = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(a));
        }
        else if (string.Compare(mediaFormatName, EncodingFormats.G726_16K.ToString(), true) == 0) {
            // media format = RAWUNPACKEDG726_16K

            string h = Encoding.UTF8.GetString(client.RealtimeContext.Header, 4 + lengthOfLTVHeader, client.RealtimeContext.Header.Length - 4 - lengthOfLTVHeader);

            int rate;
            // The whole parameter text must parse as an integer, which is multiplied by 1000, for
            // example 16 becomes 16000.
            if (!Int32.TryParse(h, out rate))
                return;

            f = new RawG726Frame( ReferencedBytes.CreateReferencedBytesFrom(b), rate * 1000, GBitOrder.fmLeftToRight);
        }
        else if (string.Compare(mediaFormatName, EncodingFormats.GSMAMR.ToString(), true) == 0) {
            // media format = RAWUNPACKEDGSMAMR
            f = new RawGSMAMRFrame( ReferencedBytes.CreateReferencedBytesFrom(b));
        }

        // The same frame goes to the static NotifyFrame first and then to the inherited
        // OnSoundFrame.
        FrameProviderBase2.NotifyFrame(f);
        base.OnSoundFrame(f);
    }
    protected virtual void OnControlDataReceived(byte[] b)
    {
        if (b != null && b.Length != 0) {
        }
    }
}
