/*
 * Receives an RTSP camera stream over TCP only and converts its payloads into frames. Connect
 * builds a single TCP connection to Host, Port and Path. Video payloads feed the MJPEG assembler.
 * Audio payloads become sound frames chosen by the codec named in the audio track's CodecInfo.
 * Metadata and events are empty overridable hooks.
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
using MideDor.DevCon.Sanyo.Basic.RTP.Core;

public abstract class RtspStream : CameraRealTimeFrameProvider
{
    /// <summary>
    /// hasStarted and the enable flags are only handed to the connection's constructor in Connect;
    /// every enable flag starts out true.
    /// </summary>
    protected bool hasStarted;
    protected RtpClient connection;
    protected bool enableAudio = true;
    protected bool enableVideo = true;
    protected bool enableKeepAlive = true;
    protected bool enableRetry = true;
    protected G711Decoder audioCodec = new G711Decoder(RawG711UFrame.Granularity());

    public RtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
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

        // Both sound and detection on end at VideoaAndAudioAndMetadata; sound off with detection
        // on ends at VideoAndMetadata.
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

        connection = new RtspOverTcpConnection(conParams.Login, conParams.Password, rtspStreamType, Host, Port, Path, conParams.IsNarrow,
            enableAudio, hasStarted, enableVideo, enableRetry, enableKeepAlive, conParams.IsIpv6Enabled);
        
        // There is no second attempt here: a false from Start is returned to the caller as is.
        return connection.Start();
    }
    protected override void Disconnect()
    {
        // Clearing connection in the catch as well as after Stop means a failing Stop leaves no
        // stale reference behind, though the exception still propagates.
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
        // Must run after Connect has set connection. The lambdas forward to virtual methods, so
        // subclass overrides take effect. The bool argument is passed along but not used by the
        // methods here.
        connection.SetHandlers((b, c) => OnVideoData(b, c),
            (b, c) => OnSoundData(b, c), (b, c) => OnMetadataData(b, c), (b) => OnEventData(b));
    }
    protected virtual void OnVideoData(byte[] b, bool c)
    {
        if (null == b || b.Length == 0)
            return;
        frameDispatcher.Write(b, 0, b.Length);
    }

    protected virtual void OnSoundData(byte[] b, bool c) //аудио данные сырые
    {
        if (null == b || b.Length == 0)
            return;

        // Offset 0 holds the Int32 name length l, offsets 4 to 3 + l hold the codec name, and
        // parameter text follows. Trailing whitespace is trimmed from the name before the
        // case-insensitive comparisons.
        int l = BitConverter.ToInt32(connection.AudioTrack.CodecInfo, 0);
        String encoding = UTF8Encoding.UTF8.GetString(connection.AudioTrack.CodecInfo, 4, l).Trim();
        RawSoundFrame rawSoundFrame = null;
        if (string.Compare(encoding, EncodingFormats.MPEG4.ToString(), true) == 0)
        {
            String info = ASCIIEncoding.ASCII.GetString(connection.AudioTrack.CodecInfo, 4 + l,
              connection.AudioTrack.CodecInfo.Length - 4 - l);
            // The config text is hex, so config=1190 means 0x1190 = 4496. A value among
            // SizeLength, IndexLength and IndexDeltaLength that doesn't parse throws out of
            // OnSoundData, while a bad or missing bitrate just leaves 0.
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
            // The decoder instance is shared across packets, and a null result skips publishing.
            byte[] pcm_dt = audioCodec.Decode(b);
            if (null == pcm_dt)
                return;
            rawSoundFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(pcm_dt));
        }
        else if (string.Compare(encoding, EncodingFormats.G726_32.ToString(), true) == 0)
        {
            String sample = ASCIIEncoding.ASCII.GetString(connection.AudioTrack.CodecInfo, 4 + l,
                connection.AudioTrack.CodecInfo.Length - 4 - l);
            // The parameter text is taken as an integer multiplied by 1000, so "16" becomes 16000.
            rawSoundFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), Int32.Parse(sample) * 1000, GBitOrder.Normal);
        }
        else if (string.Compare(encoding, EncodingFormats.AMR.ToString(), true) == 0)
        {
            rawSoundFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }

        // Codec names that match none of the four branches publish nothing.
        if (rawSoundFrame == null)
        {
            return;
        }

        // Each frame is registered with FrameProviderBase2 before it is published.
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
