/*
 * Receives camera video and audio over RTSP carried on TCP and feeds the payloads to frame
 * assemblers. Connect creates an RtspOverTcpClient4 on the Port already held by the base class,
 * and asks for audio only when sound is on. WireCallbacks must come after Connect, because it
 * registers the payload handlers on that client. Video payloads pass through FrameAssembler3 to
 * ProceedFrame. Audio payloads get a format chosen from the stream's media description and go from
 * SoundFrameAssembler to ProceedSoundFrame.
 */
using System;
using System.Text;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Basic.Deprecated;

using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;

public abstract class RtpFrameProvider2 : ChannelFrameProviderBase
{
    protected RtspStreamClient RtspClient;
    private FrameAssembler3 _frameAssembler;
    private SoundFrameAssembler _soundFrameAssembler;
    protected bool IsStreamingEnabled = true;
    protected G711Decoder SoundAssembler = new G711Decoder(RawG711UFrame.Granularity()); //Для декодирования звука из потока G711
    private readonly IFrameContext _frameContext = new H264VideoCodec(false);

    public RtpFrameProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        base.Connect();

        // Any exception while building or connecting the client is logged with its details and
        // reported as false. base.Connect runs outside this try, so exceptions from it still
        // propagate.
        try
        {
            if (conParams.IsSoundOn)
            {
                RtspClient = new RtspOverTcpClient4(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, Host, Port, Path, conParams.IsNarrow, IsStreamingEnabled, conParams.IsIpv6Enabled);
            }
            else
            {
                RtspClient = new RtspOverTcpClient4(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, Host, Port, Path, conParams.IsNarrow, IsStreamingEnabled, conParams.IsIpv6Enabled);
            }

            return RtspClient.Connect();
        }
        catch (Exception e)
        {
            Logger._VtswobqXQCXTwXFCmRtcgAtHVCh(String.Format("Неудачное установление соединения с камерой.\n{0}", e.ToString()));
            return false;
        }
    }

    protected override void Disconnect()
    {
        try
        {
            if (RtspClient != null)
            {
                RtspClient.Disconnect();
                RtspClient = null;
            }
        }
        catch (Exception)
        {
            // The exception is rethrown with RtspClient still pointing at the client that was
            // being closed.
            throw;
        }
    }

    protected override void WireCallbacks()
    {
        // Each call creates new assemblers and subscribes the inherited ProceedFrame and
        // ProceedSoundFrame handlers. RtspClient must already be set.
        _frameAssembler = new FrameAssembler3(ReferencedBytes);
        _frameAssembler.FrameReceived += ProceedFrame;
        _soundFrameAssembler = new SoundFrameAssembler(ReferencedBytes);
        _soundFrameAssembler.SoundFrameAssembled += ProceedSoundFrame;
        RtspClient.SetHandlers(OnVideoPayload, OnMediaPayload, OnPacketReceived);
    }

    protected virtual void OnVideoPayload(byte[] b, bool c)
    {
        // Null or empty payloads are dropped. The flag c is passed on unchanged with each payload.
        if (null == b || 0 == b.Length)
            return;

        _frameAssembler.Submit(b, c, _frameContext);
    }

    protected virtual void OnMediaPayload(byte[] b, bool c)
    {
        if (null == b || 0 == b.Length)
            return;

        // Data layout: a 4-byte length in machine byte order, then that many bytes of UTF-8 format
        // name, then a parameter tail. Names are matched ignoring case, and an unmatched name
        // drops the payload.
        var int_length = BitConverter.ToInt32(RtspClient.MediaDescription.Data, 0);
        var filter = Encoding.UTF8.GetString(RtspClient.MediaDescription.Data, 4, int_length);

        if (string.Compare(filter, EncodingFormats.EncryptedVideoDECluminfo.ToString(), true) == 0)
        {
            //содержит доп. информацию, в том числе скорость потока
            var s = Encoding.UTF8.GetString(RtspClient.MediaDescription.Data, 4 + int_length, RtspClient.MediaDescription.Data.Length - 4 - int_length);

            // The tail holds key=value pairs separated by ';'. config is hexadecimal, so
            // config=1210 gives 4624. Unreadable length values make int.Parse throw. A missing
            // bitrate stays 0.
            var config = int.Parse(ConfigParser.ExtractValue(s, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            var SizeLength = int.Parse(ConfigParser.ExtractValue(s, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            var IndexLength = int.Parse(ConfigParser.ExtractValue(s, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            var IndexDeltaLength = int.Parse(ConfigParser.ExtractValue(s, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));

            var bitrate = 0;
            int.TryParse(ConfigParser.ExtractValue(s, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            _soundFrameAssembler.AddPacket(b, new AacAudioFormat(config, IndexDeltaLength, IndexLength, SizeLength, bitrate));
        }
        else if (string.Compare(filter, EncodingFormats.EncryptedVideoDECqt.ToString(), true) == 0)
        {
            _soundFrameAssembler.AddPacket(b, new BasicSoundFormat());
        }
        else if (string.Compare(filter, EncodingFormats.EncryptedSoundSTD_L16.ToString(), true) == 0)
        {
            // The whole tail is one integer scaled by 1000, so "8" gives 8000.
            var bitrate = Encoding.UTF8.GetString(RtspClient.MediaDescription.Data, 4 + int_length, RtspClient.MediaDescription.Data.Length - 4 - int_length);

            _soundFrameAssembler.AddPacket(b, new TimedAudioFormat(int.Parse(bitrate) * 1000, default(GBitOrder), 8000));
        }
        else if (string.Compare(filter, EncodingFormats.G711U.ToString(), true) == 0)
        {
            _soundFrameAssembler.AddPacket(b, new DefaultAudioConfig());
        }
    }

    /// <summary>
    /// An empty hook for subclasses that need each raw packet.
    /// </summary>
    protected virtual void OnPacketReceived(byte[] b)
    {
    }
}
