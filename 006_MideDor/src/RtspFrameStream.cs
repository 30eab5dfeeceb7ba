/*
 * Connects to an RTSP camera through one RtspTunnelClient and converts its video and audio
 * callbacks into frames for the base provider. TryOpenStreamBase builds the client with Host, Port
 * and Path, which this class reads but doesn't set, and returns the single connect result.
 * SubscribeFrames, which needs that client, wires a FrameAssembler3 and a sound provider to the
 * base handlers and then starts streaming. CloseStream disconnects the client and always clears
 * the reference.
 */
using System;
using System.Globalization;
using System.Text;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;
using Basic.Deprecated;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;

/// <summary>
/// Протокол для потокового видео (аудио) с камер LTV по RTSP.
/// </summary>
public abstract class RtspFrameStream : RtpFrameStreamBase
{        
    /// <summary>
    /// Клиент, который подключается к потоку
    /// </summary>
    protected RtspStreamClient StreamClient;
    /// <summary>
    /// Created in SubscribeFrames; OnVideoData depends on it existing before the first video
    /// callback.
    /// </summary>
    private FrameAssembler3 frameProvider;
    private RtpSoundStreamToFrameProvider soundProvider;
    /// <summary>
    /// Если false, соединение всегда делается просто по Tcp
    /// </summary>
    protected Boolean IsEnabled = true;

    /// <summary>
    /// Passed unchanged to every Submit call made from OnVideoData.
    /// </summary>
    readonly IFrameContext soundAligner = new JpegVideoCodec();

    /// <summary>
    /// Конструктор протокола
    /// </summary>
    /// <param name="conParams">Параметры подключения</param>
    /// <param name="subParams">Параметры поточного вещания</param>
    public RtspFrameStream(ConnectionParameters conParams, SubStreamParameters subParams)
     : base(conParams, subParams)
    { }
    
    /// <summary>
    /// Подключается к потоку RTSP.
    /// </summary>
    /// <returns></returns>
    protected override bool TryOpenStreamBase()
    {
        // The base call runs first, but its result isn't used; the return value comes only from
        // connect.
        base.TryOpenStreamBase();
        if (conParams.IsSoundOn)
        {
            StreamClient = new RtspTunnelClient(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, Host, Port,
                Path, conParams.IsNarrow, IsEnabled, conParams.IsIpv6Enabled);
        }
        else
        {
            StreamClient = new RtspTunnelClient(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, Host, Port,
                Path, conParams.IsNarrow, IsEnabled, conParams.IsIpv6Enabled);
        }

        // There is no second transport here: a false result from connect is returned as is.
        return StreamClient.connect();
    }
    
    /// <summary>
    /// Отсоединяется от потока.
    /// </summary>
    protected override void CloseStream()
    {
        // A failing disconnect still clears StreamClient in the catch, then the exception is
        // rethrown to the caller.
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
    /// Start stream reading (video/audio frames convertation)
    /// </summary>
    protected override void SubscribeFrames()
    {
        // The assemblers are created and subscribed before startStreaming, so no callback can
        // reach a null provider.
        frameProvider = new FrameAssembler3(ReferencedBytes);
        frameProvider.FrameReceived += base.OnPrepairedRawFrame;

        soundProvider = new RtpSoundStreamToFrameProvider(ReferencedBytes);
        soundProvider.FrameReceived += base.OnPrepairedRawSoundFrame;
        
        StreamClient.startStreaming(OnVideoData, OnAudioDataReceived, OnAudioEndReceived);
    }

    /// <summary>
    /// Обработка видео-данных
    /// </summary>
    /// <param name="b"></param>
    /// <param name="c"></param>
    protected virtual void OnVideoData(byte[] b, bool c)
    {
        // Null or empty video packets are ignored and the assembler keeps its partial frame.
        if (b == null || b.Length == 0)
            return;
        frameProvider.Submit(b, c, soundAligner);
    }

    /// <summary>
    /// Обработка аудио-данных: разбор аудио-метаданных и передача данных в звуковой провайдер
    /// </summary>
    /// <param name="b"></param>
    /// <param name="c"></param>
    protected virtual void OnAudioDataReceived(byte[] b, bool c)
    {
        if (b == null || b.Length == 0)
            return;
        // The metadata is read for every packet: four bytes in machine byte order give a length N,
        // the next N bytes are the encoding name, and the rest are format parameters; with N = 4
        // the name is bytes 4 to 7 and the parameters start at byte 8.
        byte[] metadata = StreamClient.AudioMetadata.Metad;
        int sizeData = BitConverter.ToInt32(metadata, 0);
        string encodingFormat = Encoding.UTF8.GetString(metadata, 4, sizeData);
        // Names are matched ignoring case; any other encoding drops the packet without logging it.
        if (string.Compare(encodingFormat, EncodingFormats.AAC.ToString(), true) == 0)
        {
            string strFormat = Encoding.UTF8.GetString(metadata, 4 + sizeData, metadata.Length - 4 - sizeData);
            // config is parsed as hex, so config=1210 gives 0x1210 = 4624; the next three values
            // must be decimal, or int.Parse throws out of this callback.
            int config = int.Parse(ConfigParser.ExtractValue(strFormat, "config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ConfigParser.ExtractValue(strFormat, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ConfigParser.ExtractValue(strFormat, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(strFormat, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            Int32 bitrate;
            // A missing or malformed bitrate leaves 0 instead of throwing.
            Int32.TryParse(ConfigParser.ExtractValue(strFormat, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
            soundProvider.PushPayload(b, new AacAudioFormat(config, indexDeltaLength, indexLength, sizeLength, bitrate));
        }
        else if (string.Compare(encodingFormat, EncodingFormats.L16.ToString(), true) == 0)
        {
            soundProvider.PushPayload(b, new BasicSoundFormat());
        }
        else if (string.Compare(encodingFormat, EncodingFormats.G726.ToString(), true) == 0)
        {
            // The whole parameter part must be a number; it is scaled by 1000, so "24" gives
            // 24000.
            string bitratestr = Encoding.UTF8.GetString(metadata, 4 + sizeData, metadata.Length - 4 - sizeData);
            soundProvider.PushPayload(b, new TimedAudioFormat(int.Parse(bitratestr) * 1000, GBitOrder.Straight, 8000));
        }
        else if (string.Compare(encodingFormat, EncodingFormats.Opus.ToString(), true) == 0)
        {
            soundProvider.PushPayload(b, new DefaultAudioConfig());
        }
    }

    /// <summary>
    /// Завершающие аудио-данные не обрабатываются
    /// </summary>
    /// <param name="b"></param>
    protected virtual void OnAudioEndReceived(byte[] b)
    {
        // Each branch only returns, so every input leaves the providers untouched.
        if (b == null)
            return;
        if (b.Length > 0)
            return;
    }
    #endregion
}
