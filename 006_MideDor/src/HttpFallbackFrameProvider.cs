/*
 * Pulls camera video and audio over RTSP, first tunnelled over HTTP and, if that attempt fails,
 * over plain TCP, and feeds the payloads to frame assemblers. Connect builds RtspClient.
 * WireCallbacks then creates the assemblers and registers the payload handlers on RtspClient, so
 * it needs Connect to have set RtspClient first. Video payloads go through FrameAssembler3 to
 * ProceedFrame. For audio, the stream's media description picks a format, and SoundFrameAssembler
 * passes the results to ProceedSoundFrame.
 */
using System;
using System.Text;

using Gardalor.Interface;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Basic;
using Basic.Deprecated;

using MideDor.DevCon.CALLEVEL.Basic.RTP.RTSP;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;
using MideDor.DevCon.CALLEVEL.Basic.RTP.RTP;

public abstract class HttpFallbackFrameProvider : ChannelFrameProviderBase
{
    protected RtspStreamClient RtspClient;
    private FrameAssembler3 _frameAssembler;
    private SoundFrameAssembler _soundFrameAssembler;
    protected bool IsStreamingEnabled = true;
    /// <summary>
    /// The same H264VideoCodec instance is passed with every video payload submitted to the
    /// assembler.
    /// </summary>
    private readonly IFrameContext _frameContext = new H264VideoCodec(false);

    public HttpFallbackFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        base.Connect();

        bool failed = false;

        // The port is taken from the address when it names one, otherwise it is 80. A port text
        // that int.Parse cannot read throws out of Connect.
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        if (conParams.IsSoundOn)
            RtspClient = new RtspOverHttpClient2(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, Host, Port, Path, conParams.IsNarrow, IsStreamingEnabled, conParams.IsIpv6Enabled);
        else
            RtspClient = new RtspOverHttpClient2(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, Host, Port, Path, conParams.IsNarrow, IsStreamingEnabled, conParams.IsIpv6Enabled);
        // A false result from this Connect starts the TCP attempt. The method returns the result
        // of whichever client's Connect ran last.
        failed = RtspClient.Connect();

        if (!failed) //подконнектиться не удалось, возможно камера (не все модели) не умеет RTP over HTTP, пробуем RTP over TCP
        {
            Logger._VtswobqXQCXTwXFCmRtcgAtHVCh("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попытка подключения по RTP over TCP.");

            // The port is read again with 554 as the default, so an address without a port moves
            // from 80 to 554. An explicit port is reused for both attempts.
            Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "554"));
            if (conParams.IsSoundOn)
                RtspClient = new RtspOverTcpClient4(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, Host, Port, Path, conParams.IsNarrow, IsStreamingEnabled, conParams.IsIpv6Enabled);
            else
                RtspClient = new RtspOverTcpClient4(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, Host, Port, Path, conParams.IsNarrow, IsStreamingEnabled, conParams.IsIpv6Enabled);
            failed = RtspClient.Connect();
        }

        return failed;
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
            // The reference is dropped before rethrowing, so RtspClient ends up null whether or
            // not Disconnect threw.
            RtspClient = null;
            throw;
        }
    }

    protected override void WireCallbacks()
    {
        _frameAssembler = new FrameAssembler3(ReferencedBytes);
        _frameAssembler.FrameReceived += ProceedFrame;
        _soundFrameAssembler = new SoundFrameAssembler(ReferencedBytes);
        _soundFrameAssembler.SoundFrameAssembled += ProceedSoundFrame;
        RtspClient.SetHandlers(OnVideoPayload, OnMediaPayload, OnPacketReceived);
    }

    protected virtual void OnVideoPayload(byte[] b, bool c)
    {
        if (null == b || 0 == b.Length)
            return;

        _frameAssembler.Submit(b, c, _frameContext);
    }

    protected virtual void OnMediaPayload(byte[] b, bool c)
    {
        if (null == b || 0 == b.Length)
            return;
        // MediaDescription.Data starts with a 4-byte length, read in the machine's byte order,
        // followed by that many bytes of UTF-8 format name. Any bytes after the name hold format
        // parameters. The description is read again for every audio payload.
        var int_length = BitConverter.ToInt32(RtspClient.MediaDescription.Data, 0);
        var filter = Encoding.UTF8.GetString(RtspClient.MediaDescription.Data, 4, int_length);

        // Names are compared ignoring case. A name that matches none of the four branches drops
        // the payload without any output.
        if (string.Compare(filter, EncodingFormats.EncryptedVideoDECluminfo.ToString(), true) == 0)
        {
            //содержит доп. информацию, в том числе скорость потока
            var s = Encoding.UTF8.GetString(RtspClient.MediaDescription.Data, 4 + int_length, RtspClient.MediaDescription.Data.Length - 4 - int_length);

            // The parameter tail holds key=value pairs separated by ';'. config is read as
            // hexadecimal, so config=1210 gives 4624. The three length values must parse, or
            // int.Parse throws out of the handler. A missing or unreadable bitrate stays 0.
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
            // Here the whole parameter tail is read as one integer and multiplied by 1000, so a
            // tail of "8" gives 8000 as the first TimedAudioFormat argument.
            var bitrate = Encoding.UTF8.GetString(RtspClient.MediaDescription.Data, 4 + int_length, RtspClient.MediaDescription.Data.Length - 4 - int_length);

            _soundFrameAssembler.AddPacket(b, new TimedAudioFormat(int.Parse(bitrate) * 1000, default(GBitOrder), 8000));
        }
        else if (string.Compare(filter, EncodingFormats.G711U.ToString(), true) == 0)
        {
            _soundFrameAssembler.AddPacket(b, new DefaultAudioConfig());
        }
    }

    /// <summary>
    /// An empty hook that subclasses can override to see each packet the client reports.
    /// </summary>
    protected virtual void OnPacketReceived(byte[] b)
    {
    }
}
