/*
 * Three abstract camera sources share one pipeline. Connect resets the base stream state and the
 * packet assembler, then opens a transport session: an HTTP tunnel falling back to RTSP over TCP,
 * RTSP over TCP alone, or a UDP connection. Subscribe then hands that session three callbacks.
 * Video callbacks join RTP payloads in the assembler, cut the result at JPEG start bytes and feed
 * each piece to the inherited unpacker. Sound callbacks turn payloads into sound frames, publish
 * them and raise the sound event. Subscribe must follow a successful Connect, because only Connect
 * assigns the session field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Basic.Deprecated;

/// <summary>Источник кадров камеры по RTP over HTTP с переходом на RTP over TCP. Обеспечивает поддержку Ipv4/v6</summary>
public abstract class RtpOverHttpSource : RtpStreamBase2
{
    #region Protected Field Members

    /// <summary>
    /// This flag and the four below it are passed unchanged into both session constructors in
    /// Connect, so a subclass must set them before Connect runs for them to take effect.
    /// </summary>
    protected bool isSecure;
    /// <summary>Экземпляр RTSP клиента</summary>
    protected CameraStreamSession connection;
    protected bool allowRetransmit = true;
    protected bool allowResync = true;
    protected bool useRtcp = true;
    protected bool useHeartbeat = true;

    /// <summary>Распаковщик RTP пакетов</summary>
    protected FrameAssembler5 assembler = new FrameAssembler5();

    /// <summary>Распаковщик G711</summary>
    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

    #endregion

    #region ctor/dctor

    public RtpOverHttpSource(ConnectionParameters conParams,
        SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    #endregion

    #region Protected Instance Methods

    /// <summary>Выполняет подключение к камере по протоколу RTSP.</summary>
    protected override bool Connect()
    {
        // Audio is requested from the camera only when the connection parameters enable sound;
        // otherwise the session asks for video alone.
        RtspStreamType streams = RtspStreamType.None;
        if (conParams.IsSoundOn)
        {
            streams = RtspStreamType.VideoAndAudio;
        }
        else
        {
            streams = RtspStreamType.VideoOnly;
        }

        // The base call resets the MPEG-4 unpacker and starts a new stream id with FrameIndex at
        // zero, so frames of a new session never continue the old numbering.
        base.Connect();

        // Discarding any half-joined packets here keeps fragments from the previous session from
        // being glued onto the first frame of the new one.
        assembler.Reset();

        bool rr = false;
        connection = new HttpTunnelConnection(conParams.Login, conParams.Password, streams, Host, Port, Path,
            conParams.IsNarrow, allowResync, isSecure, allowRetransmit, useHeartbeat, useRtcp, conParams.IsIpv6Enabled);

        rr = connection.Open();
        // If the HTTP tunnel cannot be opened, the field is replaced by a plain RTSP over TCP
        // client built from exactly the same arguments, and that second Open result becomes the
        // return value; handlers set later by Subscribe go to whichever session is stored.
        if (!rr)
        {
            Logger.Error("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");

            connection = new ConfigurableRtspClientBase(conParams.Login, conParams.Password, streams, Host, Port, Path, 
                conParams.IsNarrow, allowResync, isSecure, allowRetransmit, useHeartbeat, useRtcp, conParams.IsIpv6Enabled);
            rr = connection.Open();
        }

        return rr;
    }

    /// <summary>Высвобождает экземпляр RTSP клиента </summary>
    protected override void Disconnect()
    {
        // The field is cleared whether Close succeeds or throws, so a later Connect always builds
        // a fresh session, while the exception itself still reaches the caller.
        try
        {
            if (connection != null)
            {
                connection.Close();
                connection = null; ;
            }
        }
        catch (System.Exception)
        {
            connection = null;
            throw;
        }
    }

    /// <summary>Подписывает экземпляр rtspClient на входящий поток RTP пакетов</summary>
    protected override void Subscribe()
    {
        // Needs the session assigned by Connect; before that the field is null.
        connection.SetHandlers(OnVideoData, OnSoundData, OnMetadata);
    }

    /// <summary>Стыкует поступающие RTP пакеты и передает собранные кадры распаковщику видео</summary>
    /// <param name="b">Массив байт RTP пакетов</param>
    /// <param name="c">Начало вновь идентифицированного видео кадра</param>
    protected virtual void OnVideoData(byte[] b, bool c)
    {
        // A null or empty payload is treated as a break in the stream: the partial frame held by
        // the assembler is discarded instead of being joined with later packets.
        if (b == null || b.Length == 0)
        {
            assembler.Reset();
            return;
        }

        // Append returns null while no complete buffer is available; only a non-null result is
        // split and forwarded.
        byte[] bb = assembler.Append(b, c);
        if (bb != null)
        {
            // One joined buffer may hold several frames, so it is cut at each JPEG start marker
            // and every non-empty piece goes to the unpacker, which advances FrameIndex through
            // the ref argument.
            List<byte[]> newBytes = FrameAssembler5.SplitFrames(bb, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.JPEG));
            foreach (var el in newBytes)
            {
                if (el != null && el.Length != 0)
                {
                    frameSource.ProcessData(el, 0, el.Length, StreamId, ref FrameIndex);
                }
            }
        }
    }

    /// <summary>Метод предназначен для трансформации входящих звуковых фреймов в формат сервера вещания</summary>
    /// <param name="b">Массив байт звуковых RTP пакетов</param>
    /// <param name="c">Начало вновь идентифицированного звукового кадра</param>
    protected virtual void OnSoundData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        // The track description holds a 4-byte length in machine byte order, then that many UTF-8
        // bytes naming the encoding, then an ASCII parameter string filling the rest; a length of
        // 3 followed by AAC puts the parameters at offset 7.
        int len1 = BitConverter.ToInt32(connection.SoundTrack.Description, 0);
        string s1 = Encoding.UTF8.GetString(connection.SoundTrack.Description, 4, len1).Trim();
        RawSoundFrame frm = null;
        // Encoding names are compared ignoring case, and a name matching no branch leaves frm null
        // so the payload is dropped.
        if (string.Compare(s1, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string s2 = Encoding.ASCII.GetString(connection.SoundTrack.Description, 4 + len1, connection.SoundTrack.Description.Length - 4 - len1);
            // config is read as hexadecimal, so config=1210 gives 4624; the three length fields go
            // through int.Parse and throw if not numeric, while a missing or unreadable bitrate
            // leaves c5 at 0.
            int c1 = int.Parse(ConfigParser.ExtractValue(s2, "config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier);
            int c2 = int.Parse(ConfigParser.ExtractValue(s2, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int c3 = int.Parse(ConfigParser.ExtractValue(s2, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int c4 = int.Parse(ConfigParser.ExtractValue(s2, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int c5 = 0; int.TryParse(ConfigParser.ExtractValue(s2, "bitrate", new char[] { '=' }, new char[] { ';' }), out c5);
            // The frame receives config, IndexDeltaLength, IndexLength, SizeLength and bitrate in
            // that order, which differs from the order they are parsed above.
            frm = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), c1, c4, c3, c2, c5);
        }
        else if (string.Compare(s1, EncodingFormats.G711U.ToString(), true) == 0)
        {
            // When the decoder returns null, nothing is published for this payload.
            byte[] ba = g711Decoder.Decode(b);
            if (ba == null) return;
            frm = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(ba));
        }
        else if (string.Compare(s1, EncodingFormats.G711a.ToString(), true) == 0)
        {
            byte[] ba = g711Decoder.Decode(b);
            if (ba == null) return;
            frm = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(ba));
        }
        else if (string.Compare(s1, EncodingFormats.G726_16.ToString(), true) == 0)
        {
            string s2 = Encoding.ASCII.GetString(connection.SoundTrack.Description, 4 + len1, connection.SoundTrack.Description.Length - 4 - len1);
            // Here the whole parameter string must be a plain integer; a value of 16 yields a
            // bitrate of 16000 with little-endian bit order.
            frm = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(s2)*1000/*передается в килобитах*/, GBitOrder.LITTLE_ENDIAN);
        }
        else if (string.Compare(s1, EncodingFormats.GSM.ToString(), true) == 0)
        {
            frm = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }

        if (frm == null) return;
        // Each frame goes first to the shared static publisher and then to this source's sound
        // event.
        FrameProviderBase2.PublishFrame(frm);
        RaiseSoundFrame(frm);
    }

    /// <summary>Метод предназначен для обработки RTCP sender-сообщений</summary>
    /// <param name="b">Массив байтов с RTCP пакетом</param>
    protected virtual void OnMetadata(byte[] b)
    {
        if (b == null || b.Length == 0) { }
    }

    #endregion
}

/// <summary>
/// Same pipeline as RtpOverHttpSource but with no fallback: Connect builds only an RTSP over TCP
/// client and returns its Open result.
/// </summary>
public abstract class RtpOverTcpSource2 : RtpStreamBase2
{
    #region Protected Field Members

    protected bool isSecure;
    /// <summary>
    /// Assigned only by Connect and cleared by Disconnect; Subscribe and OnSoundData read it and
    /// need it set.
    /// </summary>
    protected ConfigurableRtspClientBase tcpConnection;
    protected bool allowRetransmit = true;
    protected bool allowResync = true;
    protected bool useHeartbeat = true;
    protected bool useRtcp = true;

    protected FrameAssembler5 assembler = new FrameAssembler5();
    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

    #endregion

    #region ctor/dctor

    public RtpOverTcpSource2(ConnectionParameters conParams,
        SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    #endregion

    #region Protected Instance Methods

    protected override bool Connect()
    {
        RtspStreamType streams = RtspStreamType.None;
        if (conParams.IsSoundOn)
        {
            streams = RtspStreamType.VideoAndAudio;
        }
        else
        {
            streams = RtspStreamType.VideoOnly;
        }

        base.Connect();

        assembler.Reset();

        tcpConnection = new ConfigurableRtspClientBase(conParams.Login, conParams.Password, streams, Host, Port, Path,
            conParams.IsNarrow, allowResync, isSecure, allowRetransmit, useHeartbeat, useRtcp, conParams.IsIpv6Enabled);

        return tcpConnection.Open();
    }

    protected override void Disconnect()
    {
        try
        {
            if (tcpConnection != null)
            {
                tcpConnection.Close();
                tcpConnection = null; ;
            }
        }
        catch (System.Exception)
        {
            tcpConnection = null;
            throw;
        }
    }

    protected virtual void OnVideoData(byte[] b, bool c)
    {
        // An empty payload drops the partial frame in the assembler, as in the HTTP source.
        if (b == null || b.Length == 0)
        {
            assembler.Reset();
            return;
        }

        byte[] bb = assembler.Append(b, c);
        if (bb != null)
        {
            List<byte[]> newBytes = FrameAssembler5.SplitFrames(bb, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.JPEG));
            foreach (var el in newBytes)
            {
                if (el != null && el.Length != 0)
                {
                    frameSource.ProcessData(el, 0, el.Length, StreamId, ref FrameIndex);
                }
            }
        }
    }

    protected virtual void OnSoundData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        // Reads the same length-prefixed description layout as the HTTP source: length, encoding
        // name, then parameters.
        int len1 = BitConverter.ToInt32(tcpConnection.SoundTrack.Description, 0);
        string s1 = Encoding.UTF8.GetString(tcpConnection.SoundTrack.Description, 4, len1).Trim();
        RawSoundFrame frm = null;
        // Only AAC, G711U, G726_16 and GSM names produce frames here; any other name, G711a
        // included, leaves frm null and the payload is dropped.
        if (string.Compare(s1, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string s2 = Encoding.ASCII.GetString(tcpConnection.SoundTrack.Description, 4 + len1, tcpConnection.SoundTrack.Description.Length - 4 - len1);
            int c1 = int.Parse(ConfigParser.ExtractValue(s2, "config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier);
            int c2 = int.Parse(ConfigParser.ExtractValue(s2, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int c3 = int.Parse(ConfigParser.ExtractValue(s2, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int c4 = int.Parse(ConfigParser.ExtractValue(s2, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int c5 = 0; int.TryParse(ConfigParser.ExtractValue(s2, "bitrate", new char[] { '=' }, new char[] { ';' }), out c5);
            frm = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), c1, c4, c3, c2, c5);
        }
        else if (string.Compare(s1, EncodingFormats.G711U.ToString(), true) == 0)
        {
            byte[] ba = g711Decoder.Decode(b);
            if (ba == null) return;
            frm = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(ba));
        }
        else if (string.Compare(s1, EncodingFormats.G726_16.ToString(), true) == 0)
        {
            string s2 = Encoding.ASCII.GetString(tcpConnection.SoundTrack.Description, 4 + len1, tcpConnection.SoundTrack.Description.Length - 4 - len1);
            frm = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), int.Parse(s2)*1000, GBitOrder.LITTLE_ENDIAN);
        }
        else if (string.Compare(s1, EncodingFormats.GSM.ToString(), true) == 0)
        {
            frm = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }

        if (frm == null) return;
        FrameProviderBase2.PublishFrame(frm);
        RaiseSoundFrame(frm);
    }

    protected virtual void OnMetadata(byte[] b)
    {
        if (b == null || b.Length == 0) { }
    }

    protected override void Subscribe()
    {
        tcpConnection.SetHandlers(OnVideoData, OnSoundData, OnMetadata);
    }

    #endregion
}

/// <summary>
/// Source over a UDP connection, built without the security, retransmit, heartbeat and RTCP flags
/// that the other two sources pass.
/// </summary>
public abstract class DirectRtpSource : RtpStreamBase2
{
    #region Protected Field Members

    protected UdpRtpConnection connection;

    protected bool allowResync = true;

    /// <summary>Распаковщик RTP пакетов</summary>
    protected FrameAssembler5 assembler = new FrameAssembler5();

    protected G711Decoder g711Decoder = new G711Decoder(RawG711UFrame.Granularity());

    #endregion

    #region ctor/dctor

    public DirectRtpSource(ConnectionParameters conParams,
        SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    #endregion

    #region Protected Instance Methods

    /// <summary>Создает экземпляр RTSP клиента</summary>
    protected override bool Connect()
    {
        RtspStreamType streams = RtspStreamType.None;
        if (conParams.IsSoundOn)
        {
            streams = RtspStreamType.VideoAndAudio;
        }
        else
        {
            streams = RtspStreamType.VideoOnly;
        }

        base.Connect();

        // This source also resets the G711 decoder on each connect, so decoder state from a
        // previous session does not carry into the new one.
        g711Decoder.Reset();
        assembler.Reset();

        connection = new UdpRtpConnection(conParams.Login, conParams.Password, streams, Host, Port, Path,
            conParams.IsNarrow, allowResync, conParams.IsIpv6Enabled);

        return connection.Open();
    }

    /// <summary>Высвобождает экземпляр RTSP клиента </summary>
    protected override void Disconnect()
    {
        try
        {
            if (connection != null)
            {
                connection.Close();
                connection = null; ;
            }
        }
        catch (System.Exception)
        {
            connection = null;
            throw;
        }
    }

    /// <summary>Стыкует поступающие RTP пакеты и передает собранные кадры распаковщику видео</summary>
    protected virtual void OnVideoData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
        {
            assembler.Reset();
            return;
        }

        byte[] bb = assembler.Append(b, c);
        if (bb != null)
        {
            List<byte[]> newBytes = FrameAssembler5.SplitFrames(bb, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.JPEG));
            foreach (var el in newBytes)
            {
                if (el != null && el.Length != 0)
                {
                    frameSource.ProcessData(el, 0, el.Length, StreamId, ref FrameIndex);
                }
            }
        }
    }

    /// <summary>Метод предназначен для трансформации входящих звуковых фреймов в формат сервера вещания</summary>
    protected virtual void OnSoundData(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        // The track description is not consulted here: every sound payload is decoded as G711 and
        // published as a mu-law frame.
        byte[] ba = g711Decoder.Decode(b);
        if (ba != null)
        {
            var frm = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(ba));
            FrameProviderBase2.PublishFrame(frm);
            RaiseSoundFrame(frm);
        }
    }

    /// <summary>Метод предназначен для обработки RTCP sender-сообщений</summary>
    protected virtual void OnMetadata(byte[] b)
    {
        if (b == null || b.Length == 0) { return; }
    }

    /// <summary>Подписывает экземпляр rtspClient на входящий поток RTP пакетов</summary>
    protected override void Subscribe()
    {
        connection.SetHandlers(OnVideoData, OnSoundData, OnMetadata);
    }

    #endregion

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
    }
}
