/*
 * Three abstract camera providers that open an RTSP session, receive media packets from it and
 * turn them into frames for the pipeline. H264FrameProviderBase owns an H264FrameRouter; each
 * H.264 frame the router completes goes to every data processor and then to TranslateVideoFrame.
 * Its Connect resets the router and the stream and channel counters, and both derived providers
 * call it before they build a new Client. A subclass's Connect creates Client before
 * RegisterFrameCallbacks runs, because that method uses Client to attach the video, audio,
 * metadata and control handlers. Audio packets are decoded using a format descriptor that the
 * client keeps in Client.Unpacker.otherfragmentData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MideDor.DevCon.IPc.Basic.RTP.Core;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;

/// <summary>
/// Sends video packets to the H.264 router, split on Annex B start codes, and builds sound frames
/// from the negotiated audio format.
/// </summary>
public abstract class RtpOverHttpFrameProvider : H264FrameProviderBase
{
    /// <summary>
    /// These protected flags go straight to the client constructor in Connect, so a subclass must
    /// set them before connecting.
    /// </summary>
    protected bool IsTcpMode = false;
    protected RtspSession3 Client = null;

    protected bool UseGetParameter = true;
    protected bool UseKeepAlive = true;
    protected bool UseAuthorization = true;
    protected bool UseTimeout = true;

    /// <summary>
    /// The decoder is built with the sample granularity of RawG711UFrame and is used only on the
    /// G711U path.
    /// </summary>
    protected G711Decoder AudioDecoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtpOverHttpFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        // The stream type follows the settings: sound on gives VideoAndAudio, otherwise VideoOnly,
        // and motion detection adds metadata. For example, sound off with motion detection on
        // gives VideoAndMetadata.
        RtspStreamType streamType = RtspStreamType.None;
        if (conParams.IsSoundOn)
            streamType = RtspStreamType.VideoAndAudio;
        else
            streamType = RtspStreamType.VideoOnly;
        if (conParams.IsCamMDEnabled)
        {
            if (streamType == RtspStreamType.VideoAndAudio)
                streamType = RtspStreamType.VideoaAndAudioAndMetadata;
            else
                streamType = RtspStreamType.VideoAndMetadata;
        }
        // Resets the router, stream id and frame index before a new session, so no partial frame
        // from an earlier connection mixes with the new data.
        base.Connect();

        try
        {
            Client = new HttpTunnelClient(conParams.Login, conParams.Password, streamType, Host, Port, Path,
         conParams.IsNarrow, UseKeepAlive, IsTcpMode, UseGetParameter, UseTimeout, UseAuthorization, conParams.IsIpv6Enabled);
            // Any exception while building or connecting the client is logged and reported as
            // false instead of reaching the caller.
            return Client.ConnectToCamera();
        }
        catch (Exception ex)
        {
            Logger.Error(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }

    protected override void Disconnect()
    {
        try
        {
            if (Client != null)
            {
                Client.DisconnectFromCamera();
                // Clearing Client after disconnecting makes a second Disconnect call do nothing.
                Client = null;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    protected override void RegisterFrameCallbacks()
    {
        // Client must already exist here, so this runs only after a successful Connect.
        Client.RegisterHandlers(this.OnVideoPacketReceived, this.OnAudioPacketReceived, this.OnMetadataPacketReceived, this.OnControlPacketReceived);
    }

    protected virtual void OnVideoPacketReceived(byte[] data, bool isframeEnd)
    {
        if (data == null || data.Length == 0)
            return;
        // One packet may hold several NAL units. Splitting on the Annex B start code yields one
        // byte array per unit.
        List<byte[]> data_list = FrameDemuxer.Split(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.ANNEX_B));
        if (data_list.Count > 0)
        {
            // Every unit except the last is queued with frame-end false. For a packet with three
            // units, the first two get false and only the third carries isframeEnd. FrameIndex is
            // passed by ref, so the router advances the shared counter.
            for (int spl = 0; spl < data_list.Count - 1; spl++)
                FrameRouter.Enqueue(data_list[spl], 0, data_list[spl].Length, false, StreamId, ref FrameIndex);
            FrameRouter.Enqueue(data_list[data_list.Count - 1], 0, data_list[data_list.Count - 1].Length, isframeEnd, StreamId, ref FrameIndex);
        }
    }

    protected virtual void OnAudioPacketReceived(byte[] data, bool isframeEnd)
    {
        if (data == null || data.Length == 0)
            return;
        // otherfragmentData starts with a 32-bit length in the platform's byte order, then that
        // many UTF-8 bytes naming the format. Any text after that holds the format parameters.
        int ss = BitConverter.ToInt32(Client.Unpacker.otherfragmentData, 0);
        string ff = System.Text.Encoding.UTF8.GetString(Client.Unpacker.otherfragmentData, 4, ss).Trim();

        RawSoundFrame sf = null;
        // Format names are compared without regard to case. A name that matches none of the
        // branches leaves sf null.
        if (string.Compare(ff, EncodingFormats.AACLC.ToString(), true) == 0)
        {
            // The parameter text is a list of key=value pairs separated by semicolons. config is
            // read as hex, so "config=1490" gives 0x1490 = 5264. The three length fields must
            // parse, or int.Parse throws. A missing or bad bitrate only leaves it at 0.
            string ss2 = System.Text.Encoding.ASCII.GetString(Client.Unpacker.otherfragmentData, 4 + ss, Client.Unpacker.otherfragmentData.Length - 4 - ss);
            int conf = int.Parse(ConfigParser.ExtractValue(ss2, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizelength = int.Parse(ConfigParser.ExtractValue(ss2, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexlength = int.Parse(ConfigParser.ExtractValue(ss2, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexdeltalength = int.Parse(ConfigParser.ExtractValue(ss2, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(ss2, "bitrate", new char[] { '=' }, new char[] { ';' }),out bitrate);
            sf = new RawRTPAACFrame(data.CreateReferencedBytesFrom(), conf, indexdeltalength, indexlength, sizelength, bitrate);
        }
        else if (string.Compare(ff, EncodingFormats.G711U.ToString(), true) == 0)
        {
            // A null result from the decoder drops the packet before any frame is built or sent
            // on.
            byte[] d2 = this.AudioDecoder.AMRDecode(data);
            if (d2 == null)
                return;
            sf = new RawG711UFrame(d2.CreateReferencedBytesFrom());
        }
        else if (string.Compare(ff, EncodingFormats.G726.ToString(), true) == 0)
        {
            string ss2 = System.Text.Encoding.ASCII.GetString(Client.Unpacker.otherfragmentData, 4 + ss, Client.Unpacker.otherfragmentData.Length - 4 - ss);
            // For G726 the whole parameter text must be one integer, scaled by 1000. For example,
            // "32" becomes 32000.
            sf = new RawG726Frame(data.CreateReferencedBytesFrom(), int.Parse(ss2) * 1000, GBitOrder.LostBitFirst);
        }
        else if (string.Compare(ff, EncodingFormats.AMR.ToString(), true) == 0)
            sf = new RawGSMAMRFrame(data.CreateReferencedBytesFrom());

        // Data processors see the sound frame before it is translated, just as with video frames.
        FrameProviderBase2.CallAllDataProcessors(sf);
        base.TranslateRawFrame(sf);
    }

    protected virtual void OnMetadataPacketReceived(byte[] data, bool isframeEnd)
    {
    }

    protected virtual void OnControlPacketReceived(byte[] data)
    {
    }
}

/// <summary>
/// Adds H.264 frame reassembly to FrameProviderBase2 and resets the per-session counters on each
/// connect.
/// </summary>
public abstract class H264FrameProviderBase : FrameProviderBase2
{
    protected H264FrameRouter FrameRouter = new H264FrameRouter();

    public H264FrameProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Wires the router's completion callback once, in the constructor, so frames assembled in
        // any later session reach OnH264FrameReceived.
        FrameRouter._frameCompleted = new H264FrameRouter.FrameCallback(OnH264FrameReceived);
    }

    protected void OnH264FrameReceived(RawH264Frame frame)
    {
        FrameProviderBase2.CallAllDataProcessors(frame);
        base.TranslateVideoFrame(frame);
    }

    /// <summary>
    /// Always returns true. Each call starts a new stream and channel with new Guids and both
    /// counters at zero.
    /// </summary>
    protected override bool Connect()
    {
        this.FrameRouter.Initialization();
        this.StreamId = Guid.NewGuid();
        this.FrameIndex = 0;
        this.ChannelId = Guid.NewGuid();
        this.ChannelSequence = 0;
        return true;
    }
}


/// <summary>
/// Tries an RTP-over-HTTP client first, and if that connection fails, a plain RTSP client over TCP.
/// Video bytes go unchanged to RawDataSink instead of an H.264 router.
/// </summary>
public abstract class RtpFallbackFrameProvider : RtspProviderBase
{
    protected bool IsTcpMode = false;
    protected RtspSession3 Client = null;

    protected bool UseGetParameter = true;
    protected bool UseKeepAlive = true;
    protected bool UseAuthorization = true;
    protected bool UseTimeout = true;

    protected G711Decoder AudioDecoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtpFallbackFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        RtspStreamType streamType = RtspStreamType.None;
        if (conParams.IsSoundOn)
            streamType = RtspStreamType.VideoAndAudio;
        else
            streamType = RtspStreamType.VideoOnly;
        if (conParams.IsCamMDEnabled)
        {
            if(streamType  == RtspStreamType.VideoAndAudio)
                streamType = RtspStreamType.VideoaAndAudioAndMetadata;
            else
                streamType = RtspStreamType.VideoAndMetadata;
        }
        // Unlike the HTTP-only provider, this Connect has no try block, so exceptions from either
        // client reach the caller.
        base.Connect();
        bool b = false;
        Client = new RtpOverHttpClient(conParams.Login, conParams.Password, streamType, Host, Port, Path, 
            conParams.IsNarrow, UseKeepAlive, IsTcpMode, UseGetParameter, UseTimeout, UseAuthorization, conParams.IsIpv6Enabled);
        b = Client.ConnectToCamera();
        if (!b)
        {
            Logger.Error("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
            this.Port = int.Parse(NetworkAddressHelper.GetPartOfAddress(conParams.Address, Basic.Utils.Network.AddressPart.Port, "554"));
            this.ContentBase = string.Format("rtsp://{0}:{1}{2}", this.Host, this.Port, this.Path);
            // The new TcpRtspClient replaces Client, and its result decides what Connect returns.
            Client = new TcpRtspClient(conParams.Login, conParams.Password, streamType, Host, Port, Path,
                conParams.IsNarrow, UseKeepAlive, IsTcpMode, UseGetParameter, UseTimeout, UseAuthorization, conParams.IsIpv6Enabled);
             b = Client.ConnectToCamera();
        }
        return b;
    }

    protected override void Disconnect()
    {
        try
        {
            if (Client != null)
            {
                Client.DisconnectFromCamera();
                Client = null;
            }
        }
        catch (Exception)
        {
            // Client is cleared even when disconnecting throws, so a later Connect starts from a
            // new client. The exception is then rethrown.
            Client = null;
            throw;
        }
    }

    protected override void RegisterFrameCallbacks()
    {
        Client.RegisterHandlers(this.OnVideoPacketReceived, this.OnAudioPacketReceived, this.OnMetadataPacketReceived, this.OnControlPacketReceived);
    }

    protected virtual void OnVideoPacketReceived(byte[] data, bool isframeEnd)
    {
        if (data == null || data.Length == 0)
            return;
        // Packets are passed whole. No start-code splitting or frame-end handling happens here.
        RawDataSink.Enqueue(data, 0, data.Length);
    }

    protected virtual void OnAudioPacketReceived(byte[] data, bool isframeEnd)
    {
        if (data == null || data.Length == 0)
            return;
        // Uses the same descriptor layout as the HTTP provider: a length prefix, then the format
        // name, then the parameter text.
        int ss = BitConverter.ToInt32(Client.Unpacker.otherfragmentData, 0);
        string ff = System.Text.Encoding.UTF8.GetString(Client.Unpacker.otherfragmentData, 4, ss).Trim();
        RawSoundFrame sf = null;
        if (string.Compare(ff, EncodingFormats.AACLC.ToString(), true) == 0)
        {
            string ss2 = System.Text.Encoding.ASCII.GetString(Client.Unpacker.otherfragmentData, 4 + ss, Client.Unpacker.otherfragmentData.Length - 4 - ss);
            int conf = int.Parse(ConfigParser.ExtractValue(ss2, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizelength = int.Parse(ConfigParser.ExtractValue(ss2, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexlength = int.Parse(ConfigParser.ExtractValue(ss2, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexdeltalength = int.Parse(ConfigParser.ExtractValue(ss2, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(ss2, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            sf = new RawRTPAACFrame(data.CreateReferencedBytesFrom(), conf, indexdeltalength, indexlength, sizelength, bitrate);
        }
        else if (string.Compare(ff, EncodingFormats.G711U.ToString(), true) == 0)
        {
            byte[] d2 = this.AudioDecoder.AMRDecode(data);
            if (d2 == null)
                return;
            sf = new RawG711UFrame(d2.CreateReferencedBytesFrom());
        }
        else if (string.Compare(ff, EncodingFormats.G726.ToString(), true) == 0)
        {
            string ss2 = System.Text.Encoding.ASCII.GetString(Client.Unpacker.otherfragmentData, 4 + ss, Client.Unpacker.otherfragmentData.Length - 4 - ss);
            sf = new RawG726Frame(data.CreateReferencedBytesFrom(), int.Parse(ss2) * 1000, GBitOrder.LostBitFirst);
        }
        else if (string.Compare(ff, EncodingFormats.AMR.ToString(), true) == 0)
            sf = new RawGSMAMRFrame(data.CreateReferencedBytesFrom());
        FrameProviderBase2.CallAllDataProcessors(sf);
        base.TranslateRawFrame(sf);
    }

    protected virtual void OnMetadataPacketReceived(byte[] data, bool isframeEnd)
    {
    }

    protected virtual void OnControlPacketReceived(byte[] data)
    {
    }
}
