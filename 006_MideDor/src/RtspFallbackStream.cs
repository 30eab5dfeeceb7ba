/*
 * Receives an RTSP camera stream and turns its payloads into frames. Connect picks a stream type
 * from the sound and motion-detection settings, tries RTSP over HTTP, and on failure retries with
 * RTSP over TCP on the address's port. After connecting, RegisterHandlers sends video bytes into
 * the inherited MJPEG assembler and audio packets to OnSoundData. OnSoundData reads the codec from
 * the audio track's CodecInfo and publishes a matching sound frame. The metadata and event hooks
 * are empty, for subclasses to override.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.IO;

using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using Basic.Utils.Network;
using MideDor.DevCon.Sanyo.Basic.RTP.Core;

public abstract class RtspFallbackStream : CameraRealTimeFrameProvider
{
    protected bool hasStarted;
    protected RtpClient connection;
    protected bool enableAudio = true;
    protected bool enableVideo = true;
    protected bool enableKeepAlive = true;
    protected bool enableRetry = true;
    /// <summary>
    /// Built once per instance with the granularity reported by RawG711UFrame, then reused for
    /// every G711U packet.
    /// </summary>
    protected G711Decoder audioCodec = new G711Decoder(RawG711UFrame.Granularity());
    public RtspFallbackStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        RtspStreamType rtspStreamType = RtspStreamType.None;
        
        if (conParams.IsSoundOn)
            rtspStreamType = RtspStreamType.VideoAndAudio;
        else
            rtspStreamType = RtspStreamType.VideoOnly;

        // Motion detection adds metadata to the chosen type: sound and detection both on give
        // VideoaAndAudioAndMetadata, sound off with detection on gives VideoAndMetadata.
        if (conParams.IsCamMDEnabled)
        {
            if (rtspStreamType == RtspStreamType.VideoAndAudio)
            {
                rtspStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                rtspStreamType = RtspStreamType.VideoAndMetadata;
            }
        }

        base.Connect();

        bool fRet = false;

        connection = new RtspOverHttpConnection(conParams.Login, conParams.Password, rtspStreamType, Host, Port, Path, conParams.IsNarrow,
            enableAudio, hasStarted, enableVideo, enableRetry, enableKeepAlive, conParams.IsIpv6Enabled);

        fRet = connection.Start();

        if (!fRet)
        {
            Logger.Warn("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
            Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "554"));
            ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);

            connection = new RtspOverTcpConnection(conParams.Login, conParams.Password, rtspStreamType, Host, Port, Path,
               conParams.IsNarrow, enableAudio, hasStarted, enableVideo, enableRetry, enableKeepAlive, conParams.IsIpv6Enabled);
            fRet = connection.Start();
        }
        return fRet;
    }
    protected override void Disconnect()
    {
        // connection is cleared even when Stop throws, so a later Disconnect won't call Stop on
        // that object again; the exception is still rethrown.
        try
        {
            if (null != connection)
            {
                connection.Stop();
                connection = null;
            }
        }
        catch (Exception)
        {
            connection = null;
            throw;
        }
       
    }
    protected override void RegisterHandlers()
    {
        // Needs the connection set by Connect. The lambdas call virtual methods, so subclass
        // overrides receive the data.
        connection.SetHandlers((b, c) => OnVideoData(b, c),
            (b, c) => OnSoundData(b, c), (b, c) => OnMetadataData(b, c), (b) => OnEventData(b));
    }
    protected virtual void OnVideoData(byte[] b, bool c)
    {
        // Null or empty payloads are ignored; the rest go to the assembler, whose FrameReceived
        // handler is OnMjpegFrame.
        if (null == b || b.Length == 0)
            return;
        frameDispatcher.Write(b, 0, b.Length);
    }
    protected virtual void OnSoundData(byte[] b, bool c) //аудио данные сырые
    {
        if (null == b || b.Length == 0)
            return;
        // CodecInfo is read on every packet. It holds a 4-byte Int32 length l in machine byte
        // order, then l bytes of UTF-8 codec name, then ASCII parameter text to the end. For
        // example, l = 5 puts the name in bytes 4 to 8 and the parameters from byte 9 on.
        int l = BitConverter.ToInt32(connection.AudioTrack.CodecInfo, 0);
        String encoding = UTF8Encoding.UTF8.GetString(connection.AudioTrack.CodecInfo, 4, l).Trim();
        RawSoundFrame rawSoundFrame = null;
        if (string.Compare(encoding, EncodingFormats.MPEG4.ToString(), true) == 0)
        {
            String info = ASCIIEncoding.ASCII.GetString(connection.AudioTrack.CodecInfo, 4 + l,
              connection.AudioTrack.CodecInfo.Length - 4 - l);
            // config is parsed as hex, so config=1210 gives 0x1210 = 4624. The four required
            // fields use Int32.Parse and throw if their text doesn't parse, while bitrate uses
            // TryParse and stays 0 on failure.
            int config = Int32.Parse(ConfigParser.ExtractValue(info, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int SizeLength = Int32.Parse(ConfigParser.ExtractValue(info, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int IndexLength = Int32.Parse(ConfigParser.ExtractValue(info, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int IndexDeltaLength = Int32.Parse(ConfigParser.ExtractValue(info, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            Int32.TryParse(ConfigParser.ExtractValue(info, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            rawSoundFrame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), config, IndexDeltaLength, IndexLength, SizeLength, bitrate);
        }
        else if (string.Compare(encoding, EncodingFormats.G711U.ToString(), true) == 0)
        {
            // A null decode result drops the packet.
            byte[] pcm_dt = audioCodec.Decode(b);
            if (null == pcm_dt)
                return;
            rawSoundFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(pcm_dt));
        }
        else if (string.Compare(encoding, EncodingFormats.G726_32.ToString(), true) == 0)
        {
            String sample = ASCIIEncoding.ASCII.GetString(connection.AudioTrack.CodecInfo, 4 + l,
                connection.AudioTrack.CodecInfo.Length - 4 - l);
            // The parameter text is read as a whole number times 1000, so "32" gives 32000.
            rawSoundFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), Int32.Parse(sample) * 1000, GBitOrder.Normal);
        }
        else if (string.Compare(encoding, EncodingFormats.AMR.ToString(), true) == 0)
        {
            rawSoundFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }

        // Any other codec name leaves the frame null, so the packet is dropped.
        if (rawSoundFrame == null)
        {
            return;
        }

        FrameProviderBase2.RegisterFrame(rawSoundFrame);
        base.PublishSoundFrame(rawSoundFrame);

    }
    protected virtual void OnMetadataData(byte[] b, bool c)
    {
    }
    protected virtual void OnEventData(byte[] b)
    {
    }
}
