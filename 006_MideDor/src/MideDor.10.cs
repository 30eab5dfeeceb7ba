/*
 * Adapts Zalvaren PRO cameras to the frame-provider pipeline through two pairs of classes: an
 * abstract base that turns raw chunks into frames, and a concrete source that opens and closes the
 * camera connection. The concrete StartStreaming parses host, port and path from the address,
 * picks a stream code from the sub-stream type and builds a ZalvarenVideoStream for video only or
 * for video and audio. InitializePipeline then subscribes the base's chunk handlers to that
 * stream, so videoStream must already be assigned. Video chunks go to a FrameAssembler3, and audio
 * chunks, after marker removal and decoder choice, go to a SoundAssembler; both raise events wired
 * to OnVideoFrame and OnSoundFrame. The first pair also runs a PollingNotifier that receives
 * extra-data chunks, starts before the video connection and stops after it.
 */
using System;
using System.Net;
using System.Windows;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Basic.Data;
using Basic.Deprecated;
using Basic.Utils.Network;
using MideDor.DevCon.ZalvarenPro.Core;

#region Zalvaren PRO Segmentation

/// <summary>
/// Работает с камерами Zalvaren PRO с получением тревожных/оперативных данных
/// </summary>
public abstract class CameraStreamBase2 : FrameProviderBase9
{
    #region ' Private Fields '

    /// <summary>
    /// Отправщик 
    /// </summary>
    private readonly IFrameContext _frameContext;

    // Полученные видео/аудио фреймы сборщиком
    private FrameAssembler3 _frameAssembler;
    /// <summary>
    /// Both assemblers are created in InitializePipeline before the handlers are subscribed, so the
    /// handlers that use them are only attached once they exist.
    /// </summary>
    private SoundAssembler _soundAssembler;

    /// <summary>
    /// Объект для работы с потоками Zalvaren PRO
    /// </summary>
    protected ZalvarenVideoStream videoStream;

    /// <summary>
    /// Объект для работы с тревожными/оперативными данными
    /// </summary>
    protected PollingNotifier motionPoller;

    #endregion

    #region ' Constructor '

    /// <summary>
    /// Создает экземпляр класса
    /// </summary>
    /// <param name="conParams">параметры соединения</param>
    /// <param name="subParams">параметры подпотока</param>
    public CameraStreamBase2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // This video context is fixed at construction and passed with every video chunk to the
        // frame assembler.
        _frameContext = new H264VideoCodec(false);

        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Path, String.Empty);

        // The poller is bound once to the host and port parsed above; later reparsing in
        // StartStreaming does not reach it.
        motionPoller = new PollingNotifier(CameraCredentials,
                                           Host,
                                           Port,
                                           new Action<Rect[]>(OnMotionDetected),
                                           new Action(OnMotionEnded));
    }

    #endregion

    #region ' VideoProvider '

    /// <summary>
    /// Осуществляет подключение к камере
    /// </summary>
    protected override bool StartStreaming()
    {
        // Starts only the motion polling and always reports success; the derived source calls this
        // first and then opens the video connection itself.
        motionPoller.Start();

        return true;
    }

    /// <summary>
    /// Осуществляет отключение от камеры
    /// </summary>
    protected override void StopStreaming()
    {
        // Stops only the poller; the derived source disconnects video before calling this.
        motionPoller.Stop();
    }

    /// <summary>
    /// Подготавливает камеру для работы
    /// </summary>
    protected override void InitializePipeline()
    {
        // Each assembler shares ReferencedBytes and pushes completed frames straight into the
        // provider's frame handlers.
        _frameAssembler = new FrameAssembler3(ReferencedBytes);
        _frameAssembler.FrameReceived += new Action<RawVideoFrame>(base.OnVideoFrame);

        _soundAssembler = new SoundAssembler(ReferencedBytes);
        _soundAssembler.SoundFrameReady += new Action<RawSoundFrame>(base.OnSoundFrame);

        // videoStream is assigned by the source's StartStreaming, so this must run after that call
        // or Subscribe is called on null.
        videoStream.Subscribe(OnVideoChunk, OnAudioChunk, OnDataChunk);
    }

    /// <summary>
    /// Null or empty chunks are dropped; every other chunk goes whole to the assembler together
    /// with the shared codec context, and the byte argument is not used.
    /// </summary>
    protected virtual void OnVideoChunk(ByteDataChunk b, byte c)
    {
        // Проверим данные
        if (b == null || b.Length <= 0)
        {
            return;
        }

        // "Отправим" сборщику данные
        _frameAssembler.Submit(b, true, _frameContext);
    }

    /// <summary>
    /// Audio is dropped when sound is off, even though the stream may still deliver it.
    /// </summary>
    protected virtual void OnAudioChunk(ByteDataChunk b, byte c)
    {
        // Проверим поток, данные
        if (b == null || !conParams.IsSoundOn) { return; }

        // Для начала уберем все старые вхождения 
        RemoveMarkers(b);

        // The byte argument carries the encoding and is cast directly to EncodingFormats; ADPCM
        // IMA and G.711 get their own decoder objects, while G.726 throws NotSupportedException
        // out of the handler.
        var format = (EncodingFormats)c;
        IAudioFormat audioDecoder = null;

        switch (format)
        {
            case EncodingFormats.ADPCMIma:
                audioDecoder = new AdpcmSoundFormat();
                break;
            case EncodingFormats.G711:
                audioDecoder = new BasicSoundFormat();
                break;
            case EncodingFormats.G726:
                throw new NotSupportedException("Аудиокодек G726 не поддерживается");
        }

        // "Отправим" сборщику данные
        _soundAssembler.PushSoundChunk(b, audioDecoder);
    }

    /// <summary>
    /// Forwards each extra-data chunk unchanged to the motion poller.
    /// </summary>
    public void OnDataChunk(ByteDataChunk b)
    {
        motionPoller.ProcessExtraData(b);
    }

    /// <summary>
    /// Removes every occurrence of a four-byte sequence from the chunk in place by shifting the
    /// remaining tail left over it, then shrinks Length once by the total removed. Each later
    /// search covers four fewer bytes per match already removed, so the stale bytes left at the end
    /// are not searched again.
    /// </summary>
    private void RemoveMarkers(ByteDataChunk b)
    {
        int offset = 0;
        var pattern = new byte[] { 0, 1, 0xF0, 0x00 };

        int find = ByteSequenceSearch.IndexOfSequence(b.Buffer, pattern, b.BeginOffset, b.Length);
        while (find != -1)
        {
            // Example: with Length 12 and a match at 4, the 4 bytes after the match move onto
            // positions 4 to 7, offset becomes 1, the next search covers 8 bytes and Length ends
            // as 8.
            Buffer.BlockCopy(b.Buffer, b.BeginOffset + find + pattern.Length, b.Buffer, b.BeginOffset + find, b.Length - (find + pattern.Length));
            offset++;
            find = ByteSequenceSearch.IndexOfSequence(b.Buffer, pattern, b.BeginOffset, b.Length - offset * pattern.Length);
        }

        // Length is changed only here, after the loop, because the loop measures its search ranges
        // from the original Length.
        b.Length = b.Length - offset * pattern.Length;
    }

    #endregion
}

/// <summary>
/// Работает с камерами Zalvaren PRO с получением тревожных/оперативных данных
/// </summary>
public class CameraStreamSource : CameraStreamBase2
{
    #region ' Constructor '

    /// <summary>
    /// Создает экземпляр класса
    /// </summary>
    /// <param name="conParams">параметры соединения</param>
    /// <param name="subParams">параметры подпотока</param>
    public CameraStreamSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    #endregion

    #region ' ProviderBase '

    /// <summary>
    /// Осуществляет подключение к камере
    /// </summary>
    protected override bool StartStreaming()
    {
        // Host, port and path are parsed again from the current address at every start; the video
        // stream uses these values, while the poller keeps the ones from the constructor.
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Path, String.Empty);

        // Motion polling starts before the video connection, and its return value is ignored.
        base.StartStreaming();

        // A stream type other than Main or Sub leaves the code as String.Empty, and that value is
        // passed to the stream as it is.
        string streamType = String.Empty;
        if (subParams.StreamType == StreamTypes.Main)
        {
            streamType = GetMainStreamCode();
        }
        else if (subParams.StreamType == StreamTypes.Sub)
        {
            streamType = GetSubStreamCode();
        }

        // The sound setting chooses only between VideoAndAudio and VideoOnly; every other argument
        // is the same in both branches.
        if (conParams.IsSoundOn)
        {
            videoStream = new ZalvarenVideoStream(CameraCredentials,
                                               Host,
                                               Port,
                                               streamType,
                                               base.GetConnectionTimeout(),
                                               ZalvarenStreamType.VideoAndAudio,
                                               conParams.IsIpv6Enabled);
        }
        else
        {
            videoStream = new ZalvarenVideoStream(CameraCredentials,
                                               Host,
                                               Port,
                                               streamType,
                                               base.GetConnectionTimeout(),
                                               ZalvarenStreamType.VideoOnly,
                                               conParams.IsIpv6Enabled);
        }

        // The result of Connect alone decides whether the start succeeded.
        return videoStream.Connect();
    }

    /// <summary>
    /// Осуществляет отключение от камеры
    /// </summary>
    protected override void StopStreaming()
    {
        // The null check lets StopStreaming run before any start or twice in a row, and clearing
        // the field makes the next start build a fresh stream.
        if (videoStream != null)
        {
            videoStream.Disconnect();

            videoStream = null;
        }

        // The poller is stopped only after the video stream has been disconnected.
        base.StopStreaming();
    }

    #endregion

    #region ' Private Methods '

    /// <summary>
    /// Возвращает значение параметра Zalvaren, соответствующее основному потоку 
    /// </summary>
    /// <returns>основной поток</returns>
    protected override string GetMainStreamCode()
    {
        // This code is passed to ZalvarenVideoStream as the stream selector for the main stream.
        return "0";
    }

    /// <summary>
    /// Возвращает значение параметра Zalvaren, соответствующее дополнительному потоку 
    /// </summary>
    /// <returns>дополнительный поток</returns>
    protected override string GetSubStreamCode()
    {
        // This code is passed to ZalvarenVideoStream as the stream selector for the secondary stream.
        return "1";
    }

    #endregion

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);

        string camIP = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int camPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }

}

#endregion

/// <summary>
/// Работает с камерами Zalvaren PRO
/// </summary>
public abstract class BasicCameraStreamBase : FrameProviderBase9
{
    #region ' Private Fields '

    /// <summary>
    /// As in the first base, both assemblers are created in InitializePipeline before any handler
    /// is subscribed.
    /// </summary>
    private FrameAssembler3 _frameAssembler;
    private SoundAssembler _soundAssembler;

    /// <summary>
    /// Объект для работы с потоками Zalvaren PRO
    /// </summary>
    protected ZalvarenVideoStream videoStream;

    /// <summary>
    /// Отправщик 
    /// </summary>
    private readonly IFrameContext _frameContext = new PlainVideoCodec();

    #endregion

    #region ' Constructor '

    /// <summary>
    /// Создает экземпляр класса
    /// </summary>
    /// <param name="conParams">параметры соединения</param>
    /// <param name="subParams">параметры подпотока</param>
    public BasicCameraStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // Unlike the first base, no motion poller is created, so this class only parses the
        // address parts.
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Path, String.Empty);
    }

    #endregion

    #region ' VideoProvider '

    /// <summary>
    /// Осуществляет отключение от камеры
    /// </summary>
    protected override void StopStreaming()
    {
    }

    /// <summary>
    /// Подготавливает камеру для работы
    /// </summary>
    protected override void InitializePipeline()
    {
        _frameAssembler = new FrameAssembler3(ReferencedBytes);
        _frameAssembler.FrameReceived += new Action<RawVideoFrame>(base.OnVideoFrame);

        _soundAssembler = new SoundAssembler(ReferencedBytes);
        _soundAssembler.SoundFrameReady += new Action<RawSoundFrame>(base.OnSoundFrame);

        // Same precondition as the first base: the source's StartStreaming must have assigned
        // videoStream.
        videoStream.Subscribe(OnVideoChunk, OnAudioChunk, OnDataChunk);
    }

    protected void OnDataChunk(ByteDataChunk b)
    {
    }

    /// <summary>
    /// Same checks as the first base, but with the plain video context instead of the H.264 one.
    /// </summary>
    protected virtual void OnVideoChunk(ByteDataChunk b, byte c)
    {
        // Проверим данные
        if (b == null || b.Length <= 0)
        {
            return;
        }

        // "Отправим" сборщику данные
        _frameAssembler.Submit(b, true, _frameContext);
    }

    /// <summary>
    /// Audio is dropped when sound is off or the chunk is null.
    /// </summary>
    protected virtual void OnAudioChunk(ByteDataChunk b, byte c)
    {
        // Проверим поток, данные
        if (b == null || !conParams.IsSoundOn) { return; }

        // Для начала уберем все старые вхождения 
        RemoveMarkers(b);

        // The encoding byte selects the decoder as in the first base; G.726 throws
        // NotSupportedException.
        var format = (EncodingFormats)c;
        IAudioFormat audioDecoder = null;

        switch (format)
        {
            case EncodingFormats.ADPCMIma:
                audioDecoder = new AdpcmSoundFormat();
                break;
            case EncodingFormats.G711:
                audioDecoder = new BasicSoundFormat();
                break;
            case EncodingFormats.G726:
                throw new NotSupportedException("Аудиокодек G726 не поддерживается");
        }

        // "Отправим" сборщику данные
        _soundAssembler.PushSoundChunk(b, audioDecoder);
    }

    /// <summary>
    /// Removes each occurrence of the four-byte sequence by shifting the tail left, then shrinks
    /// Length by four for every match, exactly as in the first base.
    /// </summary>
    private void RemoveMarkers(ByteDataChunk b)
    {
        int offset = 0;
        var pattern = new byte[] { 0, 1, 0xF0, 0x00 };

        int find = ByteSequenceSearch.IndexOfSequence(b.Buffer, pattern, b.BeginOffset, b.Length);
        while (find != -1)
        {
            Buffer.BlockCopy(b.Buffer, b.BeginOffset + find + pattern.Length, b.Buffer, b.BeginOffset + find, b.Length - (find + pattern.Length));
            offset++;
            find = ByteSequenceSearch.IndexOfSequence(b.Buffer, pattern, b.BeginOffset, b.Length - offset * pattern.Length);
        }

        b.Length = b.Length - offset * pattern.Length;
    }

    #endregion
}

/// <summary>
/// Работает с камерами Zalvaren PRO
/// </summary>
public class BasicCameraStreamSource : BasicCameraStreamBase
{
    #region ' Constructor '

    /// <summary>
    /// Создает экземпляр класса
    /// </summary>
    /// <param name="conParams">параметры соединения</param>
    /// <param name="subParams">параметры подпотока</param>
    public BasicCameraStreamSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    #endregion

    #region ' ProviderBase '

    /// <summary>
    /// Осуществляет подключение к камере
    /// </summary>
    protected override bool StartStreaming()
    {
        // Unlike the first source, nothing else is started before connecting, so success depends
        // only on the video connection.
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Path, String.Empty);

        string streamType = String.Empty;
        if (subParams.StreamType == StreamTypes.Main)
        {
            streamType = GetMainStreamCode();
        }
        else if (subParams.StreamType == StreamTypes.Sub)
        {
            streamType = GetSubStreamCode();
        }

        // The sound setting chooses VideoAndAudio or VideoOnly; all other arguments match.
        if (conParams.IsSoundOn)
        {
            videoStream = new ZalvarenVideoStream(CameraCredentials,
                                               Host,
                                               Port,
                                               streamType,
                                               base.GetConnectionTimeout(),
                                               ZalvarenStreamType.VideoAndAudio,
                                               conParams.IsIpv6Enabled);
        }
        else
        {
            videoStream = new ZalvarenVideoStream(CameraCredentials,
                                               Host,
                                               Port,
                                               streamType,
                                               base.GetConnectionTimeout(),
                                               ZalvarenStreamType.VideoOnly,
                                               conParams.IsIpv6Enabled);
        }

        return videoStream.Connect();
    }

    /// <summary>
    /// Осуществляет отключение от камеры
    /// </summary>
    protected override void StopStreaming()
    {
        // Disconnects and clears the stream so that a repeated stop does nothing and the next
        // start builds a new stream.
        if (videoStream != null)
        {
            videoStream.Disconnect();

            videoStream = null;
        }
    }

    #endregion

    #region ' Private Methods '

    /// <summary>
    /// Возвращает значение параметра Zalvaren, соответствующее основному потоку 
    /// </summary>
    /// <returns>основной поток</returns>
    protected override string GetMainStreamCode()
    {
        // Selector passed to ZalvarenVideoStream for the main stream.
        return "0";
    }

    /// <summary>
    /// Возвращает значение параметра Zalvaren, соответствующее дополнительному потоку 
    /// </summary>
    /// <returns>дополнительный поток</returns>
    protected override string GetSubStreamCode()
    {
        // Selector passed to ZalvarenVideoStream for the secondary stream.
        return "1";
    }

    #endregion

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);

        string camIP = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int camPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }

}
