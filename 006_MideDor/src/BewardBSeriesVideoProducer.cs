using System;

using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

using Basic.Data;
using Basic.Parsing.TransportLevel.Custom;

using MideDor.DevCon.Beward.Models.B_Series.Video;

/// <summary>
/// Класс потока продюсирования видео с телекамеры Beward B-Series.
/// </summary>
public class BewardBSeriesVideoProducer : CameraStreamBase
{
    /// <summary>
    /// Builds the device client and the video codec once per producer; the port lookup and session
    /// opening use them later, in OpenStream.
    /// </summary>
    public BewardBSeriesVideoProducer(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : 
        base(conParams, subParams)
    {
        // создаем разбиратель сетевых ресурсов
        mBUriParser = new BewardDeviceClient(conParams);

        // The parameter value is passed as the codec's first flag and defaults to false when the
        // setting is absent.
        bool bNotUseNalUnitValidation = base.GetBoolParameter("usenalunitvalidation", false);

        // создаем декодер видео потока
        mVideoCodec = VideoCodec2.CreateVideoCodec(subParams.StreamFormat, bNotUseNalUnitValidation, false);
    }

    /// <summary>
    /// Переопределяем метод OpenStream с тем чтобы инициировать телекамеру Beward B-Series
    /// на передачу видео и аудио потоков.
    /// </summary>
    /// <param name="cancelation">Токен отмены задачи, если данная операция выполняется асинхронно.</param>
    protected override bool OpenStream(System.Threading.CancellationToken cancelation)
    {
        SetInitProgress(80);

        // определяем порт
        StreamPort = conParams.ExternalNetworkPortStorage[BewardDeviceClient.DefaultPort].IsExternallyDefined
                        ? conParams.ExternalNetworkPortStorage[BewardDeviceClient.DefaultPort].PortValue
                        : mBUriParser.GetDefaultPort();

        // создаем видео-сессию
        mBRtspClient = new BewardVideoSession(conParams, StreamPort);
        // Requests video and audio together on the chosen sub-stream; a failed init leaves
        // mBRtspClient set, and ClearSources is what releases it.
        if (!mBRtspClient.InitStream(Beward_BSeries_ChannelStreamType.VideoAndAudio, SubParams.StreamType))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Переопределяем метод ClearSources с тем чтобы корректно разорвать соединение с телекамерой Beward B-Series.
    /// </summary>
    protected override void ClearSources()
    {
        // Null check lets ClearSources run safely when the session never opened or was already
        // closed.
        if (mBRtspClient != null)
        {
            mBRtspClient.CloseStream();
            mBRtspClient = null;
        }
    }

    /// <summary>
    /// Переопределям данный метод с тем чтобы запустить фоновую задачу продюсирования видео и аудио кадров.
    /// </summary>
    /// <param name="cancelation">Токен отмены данной асинхронной операции.</param>
    protected override void PlaybackLoop(System.Threading.CancellationToken cancelation)
    {
        // создаем проигрыватель видео потока
        VideoSource = new VideoStreamDecoder(memoryManager);
        VideoSource.RawVideoFramePrepared += base.OnRawVideoFramePreparedEventHandler;

        mAudioPlayer = new AudioFrameDispatcher(memoryManager);
        mAudioPlayer.RawSoundFramePrepared += base.OnRawSoundFramePreparedEventHandler;

        // The assembler is created before the channel runs, because OnPayloadLoaded uses it for
        // every payload.
        mSignatureHelper = new FrameAssembler2(FrameBufferSize);
        HeaderChannel channel = ServiceLocator.Resolve<HeaderChannel>(TransportStream);
        // The handler is attached before Run so no payload arrives without a subscriber.
        channel.PayloadHandler += new ChunkHandler(OnPayloadLoaded);
        channel.Run<BewardFrameHeader>(cancelation);
    }

    /// <summary>
    /// Переопределяем метод CreateRtpParser с тем инициировать создание ридера потока байтов Beward B-Series.
    /// </summary>
    protected override ParserParameters CreateRtpParser()
    {
        // Depends on OpenStream having created mBRtspClient; otherwise DataStream throws.
        ParserParameters bReader = new CustomStreamParser(mBRtspClient.DataStream, null);
        return bReader;
    }

    private void OnPayloadLoaded(CustomHeaderBase header, ByteDataChunk chunk)
    {
        BewardFrameHeader bHeader = (BewardFrameHeader)header;

        // A null result means the frame is not yet complete or was rejected, so nothing is pushed.
        ByteDataChunk bChunk = mSignatureHelper.ProcessPacket(chunk, bHeader);
        if (bChunk == null)
            return;

        if (bHeader.FrameType == BewardFrameType.FrameTypeI ||
            bHeader.FrameType == BewardFrameType.FrameTypeP)
        {
            // For MJPEG, when the start marker sits at offset 2 instead of 0, the two leading
            // bytes are dropped so the frame begins at the marker; e.g. offset 100, length 5000
            // becomes offset 102, length 4998.
            if (SubParams.StreamFormat == VideoStreamFormats.MJPEG && 
                CheckForSkipFrame(bChunk))
            {
                bChunk.BeginOffset += 2;
                bChunk.Length -= 2;
            }

            PushVideoFrame(bChunk);
            return;
        }

        if (bHeader.FrameType == BewardFrameType.FrameTypeA)
        {
            // Audio uses the raw chunk rather than the assembled bChunk.
            ProcessAudioPayload(chunk, bHeader.Info);
        }
    }

    /// <summary>
    /// Метод обработки кусочка данных на предмет наличия в них видео информации.
    /// </summary>
    /// <param name="b">Кусок байтов данных.</param>
    protected void PushVideoFrame(ByteDataChunk b)
    {
        VideoSource.EnqueueCompressedVideo(b, true, mVideoCodec);
    }

    /// <summary>
    /// Метод обработки кусочка данных на предмет наличия в них аудио информации.
    /// </summary>
    /// <param name="b">Кусок байтов данных.</param>
    /// <param name="c">Сведения об аудио кадре.</param>
    void ProcessAudioPayload(ByteDataChunk b, BewardAudioInfoBase c)
    {
        if (!conParams.IsSoundOn)
        {
            return;
        }

        // Frames without parsed audio info are decoded as G.711 mu-law with the codec's default
        // rate.
        if (c == null)
        {
            mAudioPlayer.DecodeAndEnqueueRawSound(b, new G711UCodec());
            return;
        }

        BewardAudioInfo bFrameInfo = (BewardAudioInfo)c;
        if (bFrameInfo.CodecID == BewardAudioCodecType.G726)
        {
            // The G.726 payload is a sequence of parts, each with a 2-byte marker that must read
            // 256, then a 2-byte count of 16-bit words, then the data; e.g. count 40 means 80 data
            // bytes.
            for (int i = 0; i < b.Length; )
            {
                // выделяем каждую часть
                if (b.Length - i < 2 * sizeof(ushort))
                {
                    Logger.Log("Не удалось выделить G.726 кадр");
                    return;
                }

                int iPartHeader = mAudioPreprocessor.TryReadWave(b.Buffer, b.BeginOffset + i);
                if (iPartHeader != 256)
                {
                    Logger.Log("Не удалось выделить G.726 кадр");
                    return;
                }

                i += sizeof(ushort);

                int iPartLength = (int)mAudioPreprocessor.ReadUInt16(b.Buffer, b.BeginOffset + i) * sizeof(ushort);
                i += sizeof(ushort);

                // The declared part length must fit in what remains of the chunk.
                if (iPartLength > b.Length - i)
                {
                    Logger.Log("Не удалось выделить G.726 кадр");
                    return;
                }

                mUpsampler.Enqueue(b.Buffer, b.BeginOffset + i, iPartLength);
                i += iPartLength;
            }

            // All parts are joined into one buffer and decoded with 4-bit ordering at the frame's
            // own bitrate and sample rate.
            mAudioPlayer.DecodeAndEnqueueRawSound(mUpsampler.GetDenseData(), 
                new G726Codec(bFrameInfo.Bitrate, GBitOrder.Bits4, bFrameInfo.SampleRate));
            return;
        }

        if (bFrameInfo.CodecID == BewardAudioCodecType.G711A)
        {
            mAudioPlayer.DecodeAndEnqueueRawSound(b, new G711ACodec(bFrameInfo.SampleRate));
            return;
        }

        if (bFrameInfo.CodecID == BewardAudioCodecType.G711U)
        {
            mAudioPlayer.DecodeAndEnqueueRawSound(b, new G711UCodec(bFrameInfo.SampleRate));
            return;
        }

        if (bFrameInfo.CodecID == BewardAudioCodecType.AAC)
        {
            // Skips the 7-byte AAC header; a chunk shorter than 7 bytes gives a negative length.
            int iSourceLength = b.Length - AAC_HEADER_LENGTH;
            ByteDataChunk bSoundData = new ByteDataChunk(b.Buffer, b.BeginOffset + AAC_HEADER_LENGTH, iSourceLength);
            mAudioPlayer.DecodeAndEnqueueRawSound(bSoundData,
                new AacSoundFormat(AACProfile.LC, bFrameInfo.SampleRate, bFrameInfo.Channels, 2, bFrameInfo.Bitrate));
        }
    }

    /// <summary>
    /// Проверяет, стоит ли маркер начала кадра со смещением в два байта.
    /// </summary>
    /// <param name="b">Кусок байтов данных.</param>
    static bool CheckForSkipFrame(ByteDataChunk b)
    {
        // Needs at least 4 bytes so that indexes 2 and 3 exist.
        return b.Length >= 4 && b[2] == MjpegFrameAssembler.StartMarker[0] && b[3] == MjpegFrameAssembler.StartMarker[1];
    }

    #region Data

    const int FrameBufferSize = 30000;
    const int AAC_HEADER_LENGTH = 7;

    BewardVideoSession mBRtspClient;
    FrameAssembler2 mSignatureHelper;
    readonly VideoCodec2 mVideoCodec;
    readonly BewardDeviceClient mBUriParser;
    protected VideoStreamDecoder VideoSource;
    AudioFrameDispatcher mAudioPlayer;
    readonly ChecksumCalculator mUpsampler = new ChecksumCalculator(10);
    readonly PayloadLengthReader mAudioPreprocessor = new PayloadLengthReader();

    #endregion
}

class BewardFrameHeader : CustomHeaderBase
{
    const int FlagsLength = 16;                   // длина блока флагов
    const int SubHeaderLength = 12;               // длина подзаголовка кадра
    const int PayloadLengthSize = 4;              // длина поля размера полезных данных
    const int BaseHeaderLength = 32;              // повторяющаяся часть заголовка видео посылки
    public const int MinPacketLength = 60;

    BewardFrameType frameType;

    BewardAudioInfoBase info;

    #region Properties

    public BewardFrameType FrameType
    {
        get { return frameType; }
        set { frameType = value; }
    }

    public BewardAudioInfoBase Info
    {
        get { return info; }
        set { info = value; }
    }
    #endregion

    #region implemented abstract members of CustomHeaderBase

    public override Int32 MinRecievedBytes
    {
        get { return MinPacketLength; }
    }

    public override byte[] Signature
    {
        get { return sPacketSynchro; }
    }

    public override bool IsCorrect()
    {
        return true;
    }

    protected override void _Initialize(byte[] b, Int32 c)
    {
        int iPosInsideArray = c;

        mFlags.ParseFlags(b, iPosInsideArray);

        // A flag value of zero marks the first packet of a frame; only that packet carries the
        // sub-header fields used below.
        IsFirstPacketInFrame = mFlags.FirstPacketFlag == 0;

        // Every packet starts with the 32-byte base header: 16 bytes of flags, a 12-byte
        // sub-header and a 4-byte payload length.
        HeaderLength = BaseHeaderLength;

        iPosInsideArray += FlagsLength;

        mSubHeader.Parse(b, iPosInsideArray);
        iPosInsideArray += SubHeaderLength;

        PayloadLength = mLengthReader.ReadInt32(b, iPosInsideArray);
        iPosInsideArray += PayloadLengthSize;

        // PacketLength is set before the first-packet adjustments, so it always equals the raw
        // payload length plus 32.
        PacketLength = PayloadLength + HeaderLength;

        // анализируем характерные вещи только на первом пакете кадра
        if (IsFirstPacketInFrame)
        {
            // On a first packet the 12 bytes after the base header belong to the header, not the
            // payload; e.g. raw length 1000 gives payload 988 and header 44.
            PayloadLength -= SubHeaderLength;

            // устанавливаем тип кадра
            FrameType = (BewardFrameType)mSubHeader.FrameType;

            FrameLength = mSubHeader.FrameLength;
            HeaderLength += SubHeaderLength;

            // The position is moved to just after that extra block, where the optional info block
            // with the magic word begins.
            iPosInsideArray += SubHeaderLength;

            // When the magic word is present, a further 32-byte info block is removed from both
            // payload and frame length; e.g. payload 988 becomes 956 and header 76.
            if (ByteSearch.RangeEquals(b, iPosInsideArray, sMagicWord.Length, sMagicWord, 0, sMagicWord.Length))
            {
                PayloadLength -= BaseHeaderLength;

                mAudioInfoReader.Parse(mSubHeader.FrameType, b, iPosInsideArray);
                FrameLength = mSubHeader.FrameLength - BaseHeaderLength;

                Info = mAudioInfoReader.AudioInfo;

                HeaderLength += BaseHeaderLength;
            }
        }
    }
    #endregion

    readonly BewardFlagsBlock mFlags = new BewardFlagsBlock();
    readonly BewardFrameSubHeader mSubHeader = new BewardFrameSubHeader();
    readonly BewardAudioInfoReader mAudioInfoReader = new BewardAudioInfoReader();
    readonly PayloadLengthReader mLengthReader = new PayloadLengthReader();

    static readonly byte[] sPacketSynchro = new byte[] { 103, 69, 0, 0 };
    static readonly byte[] sMagicWord = new byte[] { 9, 8, 7, 6 };
}
