/*
 * Receives a camera's RTSP stream and turns its video and audio packets into published frames.
 * Connect opens an RtspStreamClientWithSound. StartStreaming then creates a video source and a
 * sound source wired to the base class's publish methods, and hands the client three callbacks.
 * Video packets go to the video source together with the validator built at construction, and
 * audio packets are routed by the session's format descriptor. StartStreaming needs the client
 * that Connect created, and Disconnect closes that client and drops it.
 */
using System;
using System.Threading;

using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;

using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;

public abstract class CameraSoundStreamBase : ChannelStreamSourceBase
{
    protected RtspStreamClientWithSound RtspStream;

    private readonly CameraSettings nalUnitValidator;

    private VideoFrameSource videoFrameSource;

    private SoundFrameSource soundFrameSource;

    protected bool SoundEnabled = true;

    protected G711Decoder AudioBuffer = new G711Decoder(RawG711UFrame.Granularity());

    public CameraSoundStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // The usenalunitvalidation option defaults to false. It is read once per instance and
        // passed along with every video packet.
        var optionValue = GetOptionValue("usenalunitvalidation", false);
        nalUnitValidator = new NalUnitValidator(optionValue);
    }

    protected override bool Connect(CancellationToken b)
    {
        base.Connect(b);

        try
        {
            // Only the stream type differs between the two branches: audio is requested only when
            // sound is on for this connection.
            if (conParams.IsSoundOn)
            {
                RtspStream = new RtspStreamClientWithSound(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, port, Path2, conParams.IsNarrow, SoundEnabled, conParams.IsIpv6Enabled);
            }
            else
            {
                RtspStream = new RtspStreamClientWithSound(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, SoundEnabled, conParams.IsIpv6Enabled);
            }
            // Open's result becomes Connect's result. Any exception while building or opening the
            // client is logged and reported as false.
            return RtspStream.Open();
        }
        catch (Exception ex)
        {
            Logger.Log($"Неудачное установление соединения с камерой.\n{ex.ToString()}");
            return false;
        }
    }

    protected override void Disconnect()
    {
        try
        {
            if (RtspStream != null)
            {
                RtspStream.CloseConnections();
                // Clearing the field lets a second Disconnect skip the close.
                RtspStream = null;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    protected override void StartStreaming(CancellationToken b)
    {
        videoFrameSource = new VideoFrameSource(ReferencedBytesFactory);
        videoFrameSource.FrameReceived += base.PublishVideoFrame;

        soundFrameSource = new SoundFrameSource(ReferencedBytesFactory);
        soundFrameSource.FrameReceived += base.PublishSoundFrame;

        // The frame sources are created before receiving starts because the callbacks use them
        // from the first packet.
        RtspStream.StartReceiving(OnVideoData, OnAudioData, OnMetadataReceived, b);
    }

    protected virtual void OnVideoData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        videoFrameSource.PushData(b, c, nalUnitValidator);
    }

    protected virtual void OnAudioData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        // FormatData begins with a 4-byte length N, read in host byte order, followed by N bytes
        // of UTF-8 format name; the rest is configuration text. With N = 5, for example, the name
        // is bytes 4 to 8 and the text starts at byte 9. This is parsed again for every audio
        // packet.
        Int32 intType = BitConverter.ToInt32(RtspStream.Session.FormatData, 0);
        String formatType = System.Text.Encoding.UTF8.GetString(RtspStream.Session.FormatData, 4, intType);

        // Format names are compared case-insensitively, and a packet whose name matches none of
        // the four branches is dropped.
        if (String.Compare(formatType, EncodingFormats.MacroscopAudioUFrame.ToString(), true) == 0)
        {
            String macroscopAudioConfiguration = System.Text.Encoding.UTF8.GetString(RtspStream.Session.FormatData, 4 + intType, RtspStream.Session.FormatData.Length - 4 - intType);
            String config = ConfigParser.GetFieldValue(macroscopAudioConfiguration, "config", new Char[] { '=' }, new Char[] { ';' });
            // The text is read as key=value fields separated by ';'. These length fields use
            // Int32.Parse, so a missing or non-numeric value throws out of this callback. A
            // missing bitrate only leaves it at 0 through TryParse.
            Int32 sizeLength = Int32.Parse(ConfigParser.GetFieldValue(macroscopAudioConfiguration, "SizeLength", new Char[] { '=' }, new Char[] { ';' }));
            Int32 indexLength = Int32.Parse(ConfigParser.GetFieldValue(macroscopAudioConfiguration, "IndexLength", new Char[] { '=' }, new Char[] { ';' }));
            Int32 indexDeltaLength = Int32.Parse(ConfigParser.GetFieldValue(macroscopAudioConfiguration, "IndexDeltaLength", new Char[] { '=' }, new Char[] { ';' }));
            Int32 bitrate;
            Int32.TryParse(ConfigParser.GetFieldValue(macroscopAudioConfiguration, "bitrate", new Char[] { '=' }, new Char[] { ';' }), out bitrate);

            soundFrameSource.PushData(b, new AacConfig(config, indexDeltaLength, indexLength, sizeLength, bitrate));
        }
        else if (String.Compare(formatType, EncodingFormats.MacroscopG726UFrame.ToString(), true) == 0)
        {
            soundFrameSource.PushData(b, new G711UCodec());
        }
        else if (String.Compare(formatType, EncodingFormats.PcmUFrame.ToString(), true) == 0)
        {
            String content = System.Text.Encoding.UTF8.GetString(RtspStream.Session.FormatData, 4 + intType, RtspStream.Session.FormatData.Length - 4 - intType);
            soundFrameSource.PushData(b, new G726Codec(Int32.Parse(content) * 1000, GBitOrder.Direct, 8000));
        }
        else if (String.Compare(formatType, EncodingFormats.G711AUFrame.ToString(), true) == 0)
        {
            soundFrameSource.PushData(b, new AlternateAudioConfig());
        }
    }

    protected virtual void OnMetadataReceived(byte[] b)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }
    }
}
