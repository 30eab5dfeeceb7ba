/*
 * Opens an RTSP camera stream and turns its callbacks into video and sound frames for the base
 * provider. TryOpenStreamWithFallback first connects through an RtspHttpTunnelClient and, if
 * connect returns false, builds an RtspTcpClient in its place; whichever client is left in
 * StreamClient is the one later streamed from and closed. SubscribeFrames must run after a
 * successful open: it creates the video assembler and the sound provider, wires both to the base
 * frame handlers and starts streaming with three callbacks. Video packets go to FrameAssembler3,
 * while each audio packet gets a format built from the client's audio metadata before it reaches
 * the sound provider.
 */
using System;
using System.Globalization;
using System.Text;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;
using Basic.Deprecated;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;

/// <summary>
/// Протокол для потокового видео (аудио) с камер LTV по RTSP.
/// Сначала выполняется подключение по RTP over HTTP, при неудаче — по RTP over TCP.
/// </summary>
public abstract class A_RtpStreamProtocol : RtspFrameProviderBase
{
    /// <summary>
    /// Тут стриминг-клиент RtspStreamClient
    /// </summary>
    protected RtspStreamClient StreamClient;
    /// <summary>
    /// Created in SubscribeFrames; OnVideoData uses it, so video callbacks rely on SubscribeFrames
    /// having run first.
    /// </summary>
    private FrameAssembler3 frameProvider;
    private RtpSoundStreamToFrameProvider soundProvider;
    /// <summary>
    /// Если false, то соединение всегда будет просто Tcp
    /// </summary>
    protected Boolean IsEnabled = true;

    /// <summary>
    /// Passed unchanged to every Submit call made from OnVideoData.
    /// </summary>
    readonly IFrameContext soundAligner = new RawVideoCodec();

    /// <summary>
    /// Конструктор класса A_RtpStreamProtocol.
    /// </summary>
    /// <param name="conParams">
    /// Параметры подключения.
    /// </param>
    /// <param name="subParams">
    /// Параметры потокового вещания.
    /// </param>
    public A_RtpStreamProtocol(ConnectionParameters conParams, SubStreamParameters subParams)
     : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Подключается к потоку RTSP: сначала по RTP over HTTP, при неудаче — по RTP over TCP.
    /// </summary>
    /// <returns>
    /// true, если подключение удалось
    /// </returns>
    protected override bool TryOpenStreamWithFallback()
    {
        // The base result is ignored; only the connect results below decide what this method
        // returns.
        base.TryOpenStreamWithFallback();
        bool connected = false;
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);
        if (conParams.IsSoundOn)
        {
            StreamClient = new RtspHttpTunnelClient(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, Host, Port,
                Path, conParams.IsNarrow, IsEnabled, conParams.IsIpv6Enabled);
        }
        else
        {
            StreamClient = new RtspHttpTunnelClient(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, Host, Port,
                Path, conParams.IsNarrow, IsEnabled, conParams.IsIpv6Enabled);
        }
        connected = StreamClient.connect();

        if (!connected)
        {
            Logger.Warn("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
            // Only the fallback text changes from the first attempt, so an address that carries
            // its own port is tried on that port both times.
            Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "554"));
            ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);
            if (conParams.IsSoundOn)
            {
                StreamClient = new RtspTcpClient(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, Host, Port,
                    Path, conParams.IsNarrow, IsEnabled, conParams.IsIpv6Enabled);
            }
            else
            {
                StreamClient = new RtspTcpClient(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, Host, Port,
                    Path, conParams.IsNarrow, IsEnabled, conParams.IsIpv6Enabled);
            }
            connected = StreamClient.connect();
        }

        return connected;
    }
    
    /// <summary>
    /// Отсоединяется от потока.
    /// </summary>
    protected override void CloseRtspStream()
    {
        // If disconnect throws, the catch still clears StreamClient before rethrowing, so a later
        // open starts from a new client while the caller sees the error.
        try
        {
            if (StreamClient != null)
            {
                StreamClient.disconnect();
                StreamClient = null;
            }
        }
        catch (Exception)
        {
            StreamClient = null;
            throw;
        }
    }
    #region _IRtpStreamProtocol_full_implemetation_
    /// <summary>
    /// Начать принимать данные с потока, их расшифровка и генерация событий:
    /// </summary>
    protected override void SubscribeFrames()
    {
        // Both providers are built and subscribed before startStreaming, so the first callbacks
        // already find them in place.
        frameProvider = new FrameAssembler3(ReferencedBytes);
        frameProvider.FrameReceived += base.OnPrepairedRawFrame;

        soundProvider = new RtpSoundStreamToFrameProvider(ReferencedBytes);
        soundProvider.FrameReceived += base.OnPrepairedRawSoundFrame;
        
        StreamClient.startStreaming(OnVideoData, OnAudioPacket, OnAudioEnd);
    }

    /// <summary>
    /// Обработка видео-данных; пустой пакет сбрасывает сборку кадра.
    /// </summary>
    /// <param name="b"></param>
    /// <param name="c"></param>
    protected virtual void OnVideoData(byte[] b, bool c)
    {
        // An empty or null packet makes the assembler flush what it has gathered instead of adding
        // data.
        if (b == null || b.Length == 0)
        {
            frameProvider.Flush();
            return;
        }
        frameProvider.Submit(b, c, soundAligner);
    }

    /// <summary>
    /// Обработка аудио-данных: разбор аудио-метаданных и передача данных в звуковой провайдер.
    /// </summary>
    /// <param name="b"></param>
    /// <param name="c"></param>
    protected virtual void OnAudioPacket(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }
        //мета-данные - декодим:
        int sizeData = BitConverter.ToInt32(StreamClient.AudioMetadata.Metad, 0);
        // The metadata is read again for every packet: the first four bytes hold a length N in
        // machine byte order, the next N bytes hold the encoding name, and any bytes after them
        // hold format parameters; with N = 3 the name is bytes 4 to 6 and the parameters start at
        // byte 7.
        string encodingFormat = Encoding.UTF8.GetString(StreamClient.AudioMetadata.Metad, 4, sizeData);
        // Names are compared ignoring case; a name matching none of the four branches means the
        // packet is dropped.
        if (string.Compare(encodingFormat, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string strFormat = Encoding.UTF8.GetString(StreamClient.AudioMetadata.Metad, 4 + sizeData, StreamClient.AudioMetadata.Metad.Length - 4 - sizeData);
            // config is read as hex, so config=1408 gives 0x1408 = 5128; the other three values
            // are decimal, and int.Parse throws if their text is not an integer, which escapes
            // this callback.
            int config = int.Parse(ConfigParser.ExtractValue(strFormat, "config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ConfigParser.ExtractValue(strFormat, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ConfigParser.ExtractValue(strFormat, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(strFormat, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            Int32 bitrate;
            // TryParse leaves bitrate at 0 when the value is absent or not a number, so only this
            // parameter is optional.
            Int32.TryParse(ConfigParser.ExtractValue(strFormat, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            soundProvider.PushPayload(b, new AacAudioFormat(config, indexDeltaLength, indexLength, sizeLength, bitrate));
        }
        else if (string.Compare(encodingFormat, EncodingFormats.L16.ToString(), true) == 0)
        {
            soundProvider.PushPayload(b, new BasicSoundFormat());
        }
        else if (string.Compare(encodingFormat, EncodingFormats.G726.ToString(), true) == 0)
        {
            // For G726 the whole parameter part is a number that is multiplied by 1000, so "32"
            // becomes 32000.
            string bitratestr = Encoding.UTF8.GetString(StreamClient.AudioMetadata.Metad, 4 + sizeData, StreamClient.AudioMetadata.Metad.Length - 4 - sizeData);
            soundProvider.PushPayload(b, new TimedAudioFormat(int.Parse(bitratestr) * 1000, GBitOrder.Straight, 8000));
        }
        else if (string.Compare(encodingFormat, EncodingFormats.Opus.ToString(), true) == 0)
        {
            soundProvider.PushPayload(b, new DefaultAudioConfig());
        }
    }

    /// <summary>
    /// Завершающие аудио-данные не обрабатываются.
    /// </summary>
    /// <param name="b"></param>
    protected virtual void OnAudioEnd(byte[] b)
    {
        // Both checks only return, so null, empty and non-empty payloads all leave the providers
        // untouched.
        if (b == null)
        {
            return;
        }
        if (b.Length > 0)
        {
            return;
        }
    }
    #endregion
}
