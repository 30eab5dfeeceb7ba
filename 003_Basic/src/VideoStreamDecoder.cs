using System;
using Gardalor;
using Gardalor.Frames.Video;
using Basic.Data;
using Basic.Exceptions;

/// <summary>
/// Декодер видеопотока: собирает готовые кадры из полезной нагрузки разных видеокодеков с учётом использования НТЧ.
/// </summary>
public class VideoStreamDecoder
{
    /// <summary>
    /// H264 декодер.
    /// </summary>
    private H264FrameBuilder h264Decoder = null;

    /// <summary>
    /// H265 декодер.
    /// </summary>
    private HevcFrameAssembler h265Decoder = null;

    /// <summary>
    /// JPEG декодер.
    /// </summary>
    private FrameKinds mjpegDecoder = null;

    /// <summary>
    /// Декодер MxPeg кодека
    /// </summary>
    private MxPegFrameFactory mxpegDecoder = null;

    /// <summary>
    /// Разборщик потока MPEG4
    /// </summary>
    private Mpeg4StreamParser mpeg4Parser = null;

    /// <summary>
    /// Декодер MPEG4 кодека
    /// </summary>
    private Mpeg4FrameParser mpeg4Decoder = null;

    /// <summary>
    /// Буфер накопления данных MPEG4 кадра
    /// </summary>
    private ByteStreamBuffer _byteFIFO = null;

    /// <summary>
    /// Безопасное обращение к буферу памяти для декодирования видеопотоков.
    /// </summary>
    protected IBytesMemoryManager MemoryManager;

    /// <summary>
    /// Использовать НТЧ?
    /// </summary>
    private bool _useIframeFile = false;

    /// <summary>
    /// Использовать НТЧ?
    /// </summary>
    public bool UseIframeFile
    {
        get
        {
            return _useIframeFile;
        }
        set
        {
            _useIframeFile = value;
        }
    }

    /// <summary>
    /// Конструктор декодера видеопотоков.
    /// </summary>
    /// <param name="memoryManager">Безопасное обращение к буферу памяти для декодирования видеопотоков</param>
    public VideoStreamDecoder(IBytesMemoryManager memoryManager)
    {
        // All decoders created later get this manager. A null value is stored as is.
        MemoryManager = memoryManager;
    }

    /// <summary>
    /// Действия при получении готового кадра.
    /// </summary>
    public Action<Gardalor.Frames.Video.RawVideoFrame> FrameReceived;

    /// <summary>
    /// Обработать полезную нагрузку видеопотока, полученную от сервера.
    /// </summary>
    /// <param name="payload">Полезная нагрузка потока</param>
    /// <param name="isKeyFrame">Последний блок заканчивает ключевой кадр?</param>
    /// <param name="codec">Видеокодек, которым закодирован поток</param>
    public void Submit(byte[] payload, bool isKeyFrame, VideoCodec2 codec)
    {
        if (payload == null)
        {
            throw new ArgumentNullException("payload");
        }
        // Takes the whole array, from offset 0 for its full length.
        Submit(payload, 0, payload.Length, isKeyFrame, codec);
    }

    /// <summary>
    /// Обработать блок байт полезной нагрузки видеопотока, полученный от сервера.
    /// </summary>
    /// <param name="byteDataChunk">Полезная нагрузка потока</param>
    /// <param name="isKeyFrame">Последний блок заканчивает ключевой кадр?</param>
    /// <param name="codec">Видеокодек, которым закодирован поток</param>
    public void Submit(ByteDataChunk byteDataChunk, bool isKeyFrame, VideoCodec2 codec)
    {
        if (byteDataChunk == null)
        {
            throw new ArgumentNullException("byteDataChunk");
        }
        // Takes the chunk's own window of its shared buffer.
        Submit(byteDataChunk.Buffer, byteDataChunk.BeginOffset, byteDataChunk.Length, isKeyFrame, codec);
    }

    /// <summary>
    /// Обработать блок байт полезной нагрузки видеопотока, полученный от сервера.
    /// </summary>
    /// <param name="referencedBytes">Референсированный блок байт, содержащий полезную нагрузку видеопотока</param>
    /// <param name="isKeyFrame">Последний блок заканчивает ключевой кадр?</param>
    /// <param name="codec">Видеокодек, которым закодирован поток</param>
    public void Submit(IReferencedBytes referencedBytes, bool isKeyFrame, VideoCodec2 codec)
    {
        if (referencedBytes == null)
        {
            throw new ArgumentNullException("referencedBytes");
        }
        Submit(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length, isKeyFrame, codec);
    }

    /// <summary>
    /// Сбросить состояние текущего декодера.
    /// </summary>
    public void Flush()
    {
        // Only one decoder is reset, checked in the order H.265, H.264, JPEG, MPEG-4. When several
        // have been created, only the first non-null one in that order is reset.
        if (h265Decoder != null)
        {
            h265Decoder.ResetState();
        }
        else if (h264Decoder != null)
        {
            h264Decoder.Reset();
        }
        else if (mjpegDecoder != null)
        {
            mjpegDecoder.Reset();
        }
        else if (mpeg4Decoder != null)
        {
            // The collected bytes are dropped together with the decoder state. A half-collected
            // frame then does not reach the reset decoder.
            this._byteFIFO.Clear();
            this.mpeg4Decoder.Reset();
        }
    }

    /// <summary>
    /// Each H.264 NAL unit (without its start code) before it enters the frame; a unit refused is dropped.
    /// </summary>
    protected virtual bool PreprocessH264Data(byte[] payload, int offset, int length)
    {
        return true;
    }

    /// <summary>
    /// Each MPEG-4 unit the stream parser splits off, before it is parsed; a unit refused gives no frame.
    /// </summary>
    protected virtual bool PreprocessMpeg4Data(byte[] payload, int offset, int length)
    {
        return true;
    }

    /// <summary>
    /// Создать декодер для H265
    /// </summary>
    /// <returns></returns>
    private HevcFrameAssembler CreateH265Decoder()
    {
        return new HevcFrameAssembler(MemoryManager);
    }

    /// <summary>
    /// Создать <see cref="H264FrameBuilder"/> декодер для H264
    /// </summary>
    /// <param name="useNalUnitValidation">Проверять NAL-блоки?</param>
    /// <returns></returns>
    protected virtual H264FrameBuilder CreateH264Decoder(bool useNalUnitValidation)
    {
        H264FrameBuilder result = useNalUnitValidation ? new H264NalParser(MemoryManager) : new H264FrameBuilder(MemoryManager);
        // When frames come from the I-frame file, the builder is told not to resync on reset.
        // Otherwise it resyncs after each reset.
        result.ResyncOnReset = !UseIframeFile;
        return result;
    }
    /// <summary>
    /// Создать <see cref="FrameKinds"/> декодер для JPEG
    /// </summary>
    /// <returns></returns>
    protected virtual FrameKinds CreateMpeg4Decoder()
    {
        return new FrameKinds(MemoryManager);
    }

    /// <summary>
    /// Создать <see cref="Mpeg4FrameParser"/> декодер для MPEG4
    /// </summary>
    /// <returns></returns>
    protected virtual Mpeg4FrameParser CreateChunkDecoder()
    {
        return new Mpeg4FrameParser(MemoryManager);
    }

    /// <summary>
    /// Разобрать данные MPEG4 кадра и передать готовый кадр.
    /// </summary>
    /// <param name="payload">Байты с данными кадра</param>
    /// <param name="offset">Смещение до данных кадра</param>
    /// <param name="count">Количество байт в кадре от смещения</param>
    private void FrameReadyHandler(byte[] payload, int offset, int count)
    {
        // The parser may return null for data that does not complete a frame. Nothing is raised
        // then.
        if (!PreprocessMpeg4Data(payload, offset, count))
        {
            return;
        }
        var frame = mpeg4Decoder.Parse(payload, offset, count);
        if (frame != null)
        {
            RaiseFrameReceived(frame);
        }
    }

    /// <summary>
    /// Декодировать данные кадра.
    /// </summary>
    /// <param name="payload">Байты с данными кадра</param>
    /// <param name="offset">Смещение до данных кадра</param>
    /// <param name="count">Количество байт в кадре от смещения</param>
    /// <param name="isKeyFrame">Последний блок заканчивает ключевой кадр?</param>
    /// <param name="codec">Видеокодек, которым закодирован поток</param>
    public void Submit(byte[] payload, int offset, int count, bool isKeyFrame, VideoCodec2 codec)
    {
        if (payload == null)
        {
            throw new ArgumentNullException("payload");
        }
        // offset and count are not checked here. They go unchanged to the per-codec decoders.
        if (codec == null)
        {
            throw new ArgumentNullException("codec");
        }
        // H.264 is tested first. Every other codec returns from its branch, and an unmatched codec
        // throws.
        var h264 = codec as H264VideoCodec;
        if (h264 != null)
        {
            Decode264(payload, offset, count, isKeyFrame, h264);
        }
        else
        {
            var jpeg = codec as JpegVideoCodec;
            if (jpeg != null)
            {
                DecodeJpeg(payload, offset, count, jpeg);
                return;
            }
            var mpeg4 = codec as RawVideoCodec;
            if (mpeg4 != null)
            {
                DecodeMPeg4(payload, offset, count, isKeyFrame, mpeg4);
                return;
            }
            if (codec is PlainVideoCodec)
            {
                DecodeMJpeg(payload, offset, count);
                return;
            }
            var h265 = codec as HevcVideoCodec;
            if (h265 != null)
            {
                Decode265(payload, offset, count, isKeyFrame, h265);
                return;
            }
            if (codec is MxPegVideoCodec)
            {
                DecodeMxPeg(payload, offset, count);
                return;
            }
            // A codec type that matches no branch is rejected with an exception rather than
            // ignored.
            throw new UnsupportedException("Неподдерживаемый видео кодек");
        }
    }

    /// <summary>
    /// Декодировать данные MJPEG кадра.
    /// </summary>
    /// <param name="payload">Байты с данными кадра</param>
    /// <param name="offset">Смещение до данных кадра</param>
    /// <param name="count">Количество байт в кадре от смещения</param>
    private void DecodeMJpeg(byte[] payload, int offset, int count)
    {
        // Each MJPEG block is treated as one complete frame and wrapped without any accumulation.
        var frame = new RawMJPEGFrame(MemoryManager.CreateReferencedBytesFrom(payload, offset, count));
        RaiseFrameReceived(frame);
    }

    /// <summary>
    /// Декодировать данные MPEG4 кадра.
    /// </summary>
    /// <param name="payload">Байты с данными кадра</param>
    /// <param name="offset">Смещение до данных кадра</param>
    /// <param name="count">Количество байт в кадре от смещения</param>
    /// <param name="isKeyFrame">Последний блок заканчивает ключевой кадр?</param>
    /// <param name="codec">Параметры кодека</param>
    private void DecodeMPeg4(byte[] payload, int offset, int count, bool isKeyFrame, RawVideoCodec codec)
    {
        if (mpeg4Decoder == null)
        {
            // All three MPEG-4 objects are created together on the first call. The parser, decoder
            // and buffer are therefore either all null or all set.
            mpeg4Parser = new Mpeg4StreamParser();
            mpeg4Decoder = CreateChunkDecoder();
            _byteFIFO = new ByteStreamBuffer(10);
            if (codec.Payload != null)
            {
                // The codec's Payload goes to the parser once, before any stream data. Later
                // chunks are parsed with that header data already seen. If Payload is null,
                // parsing starts with the first frame.
                mpeg4Parser.SafeCall(FrameReadyHandler, codec.Payload, 0, codec.Payload.Length);
            }
        }
        _byteFIFO.Append(payload, offset, count);
        if (isKeyFrame)
        {
            // MPEG-4 blocks collect in the buffer until a block arrives whose flag marks the end
            // of a frame. Only then is the whole collected run handed to the parser as one chunk.
            var chunk = _byteFIFO.GetChunk();
            mpeg4Parser.SafeCall(FrameReadyHandler, chunk.Buffer, chunk.BeginOffset, chunk.Length);
        }
    }

    /// <summary>
    /// Декодировать данные JPEG кадра.
    /// </summary>
    /// <param name="payload">Байты с данными кадра</param>
    /// <param name="offset">Смещение до данных кадра</param>
    /// <param name="count">Количество байт в кадре от смещения</param>
    /// <param name="codec">Параметры кодека</param>
    private void DecodeJpeg(byte[] payload, int offset, int count, JpegVideoCodec codec)
    {
        // The frame size is taken from the codec only when the decoder is first created.
        if (mjpegDecoder == null)
        {
            mjpegDecoder = CreateMpeg4Decoder();
            mjpegDecoder.Width = codec.Width;
            mjpegDecoder.Height = codec.Height;
            // The handler is attached once, when the decoder is created. Each decoded JPEG frame
            // then goes through RaiseFrameReceived.
            mjpegDecoder.FrameDecoded += RaiseFrameReceived;
        }
        mjpegDecoder.Parse(payload, offset, count);
    }

    /// <summary>
    /// Декодировать данные H264 кадра.
    /// </summary>
    /// <param name="payload">Байты с данными кадра</param>
    /// <param name="offset">Смещение до данных кадра</param>
    /// <param name="count">Количество байт в кадре от смещения</param>
    /// <param name="isKeyFrame">Последний блок заканчивает ключевой кадр?</param>
    /// <param name="codec">Параметры кодека</param>
    private void Decode264(byte[] payload, int offset, int count, bool isKeyFrame, H264VideoCodec codec)
    {
        // Each decoder is created lazily from the codec of the first call. Parameters in later
        // codec objects are not applied to it.
        if (h264Decoder == null)
        {
            h264Decoder = CreateH264Decoder(codec.UseNalUnitValidation);
            h264Decoder.NalFilter = PreprocessH264Data;
            H264ParameterSets parameterSets = codec.ParameterSets;
            if (parameterSets != null)
            {
                // SPS is fed before PPS. Both are fed only once, when the builder is first
                // created.
                AddH264ParameterSet(parameterSets.Sps);
                AddH264ParameterSet(parameterSets.Pps);
            }
        }
        h264Decoder.ProcessNalUnit(payload, offset, count);
        // NAL units keep going into the builder. A frame is taken out only when the last block of
        // a frame has arrived. Then at most one frame is raised per call.
        if (isKeyFrame)
        {
            RawH264Frame frame = h264Decoder.GetNextFrame();
            if (frame != null)
            {
                RaiseFrameReceived(frame);
            }
        }
    }

    /// <summary>
    /// Передать декодеру H264 набор параметров, отбросив стартовый код, если он есть.
    /// </summary>
    /// <param name="parameterSet">Байты набора параметров</param>
    private void AddH264ParameterSet(byte[] parameterSet)
    {
        // A leading start code is dropped, so the builder gets the bare NAL unit. An empty array
        // is skipped. A null array throws at Length.
        if (ByteSearch.StartsWith(parameterSet, 0, parameterSet.Length, H264FrameBuilder.StartCode))
        {
            h264Decoder.ProcessSingleNal(parameterSet, H264FrameBuilder.StartCode.Length, parameterSet.Length - H264FrameBuilder.StartCode.Length);
        }
        else if (parameterSet.Length != 0)
        {
            h264Decoder.ProcessSingleNal(parameterSet, 0, parameterSet.Length);
        }
    }

    /// <summary>
    /// Декодировать данные H265 кадра.
    /// </summary>
    /// <param name="payload">Байты с данными кадра</param>
    /// <param name="offset">Смещение до данных кадра</param>
    /// <param name="count">Количество байт в кадре от смещения</param>
    /// <param name="isKeyFrame">Последний блок заканчивает ключевой кадр?</param>
    /// <param name="codec">Параметры кодека</param>
    private void Decode265(byte[] payload, int offset, int count, bool isKeyFrame, HevcVideoCodec codec)
    {
        if (h265Decoder == null)
        {
            h265Decoder = CreateH265Decoder();
            HevcParameterSets parameterSets = codec.ParameterSets;
            if (parameterSets != null)
            {
                // Parameter sets go to the assembler in the order VPS, SPS, PPS, each before the
                // sets that refer to it.
                AddHevcParameterSet(parameterSets.Vps);
                AddHevcParameterSet(parameterSets.Sps);
                AddHevcParameterSet(parameterSets.Pps);
            }
        }
        h265Decoder.PushPacket(payload, offset, count);
        if (isKeyFrame)
        {
            // On every frame end, any collected SPS/PPS/VPS payload is raised before the frame
            // itself. Receivers get the parameter sets first.
            if (h265Decoder.lastProcessed != null)
            {
                RaiseFrameReceived(h265Decoder.lastProcessed);
            }
            RawHevcFrame frame = h265Decoder.GetNextFrame();
            if (frame != null)
            {
                RaiseFrameReceived(frame);
            }
        }
    }

    /// <summary>
    /// Передать декодеру H265 набор параметров, отбросив стартовый код, если он есть.
    /// </summary>
    /// <param name="parameterSet">Байты набора параметров</param>
    private void AddHevcParameterSet(byte[] parameterSet)
    {
        // Same rule as for H.264, using the four-byte start code. An empty array is skipped.
        if (ByteSearch.StartsWith(parameterSet, 0, parameterSet.Length, HevcFrameAssembler.StartCode4))
        {
            h265Decoder.ProcessNalu(parameterSet, HevcFrameAssembler.StartCode4.Length, parameterSet.Length - HevcFrameAssembler.StartCode4.Length);
        }
        else if (parameterSet.Length != 0)
        {
            h265Decoder.ProcessNalu(parameterSet, 0, parameterSet.Length);
        }
    }

    /// <summary>
    /// Декодировать данные MxPeg кадра.
    /// </summary>
    /// <param name="payload">Байты с данными кадра</param>
    /// <param name="offset">Смещение до данных кадра</param>
    /// <param name="count">Количество байт в кадре от смещения</param>
    private void DecodeMxPeg(byte[] payload, int offset, int count)
    {
        if (mxpegDecoder == null)
        {
            mxpegDecoder = new MxPegFrameFactory(MemoryManager);
        }
        // Each MxPeg block becomes one frame right away. The factory keeps no per-frame buffering
        // in this class.
        RawMxPegFrame frame = mxpegDecoder.CreateFrame(payload, offset, count);
        RaiseFrameReceived(frame);
    }

    /// <summary>
    /// Получить очередной готовый H264 кадр, если он есть.
    /// </summary>
    public void PollH264Frame()
    {
        // This does nothing until an H.264 stream has been submitted. It lets callers drain frames
        // the builder holds between frame ends.
        if (h264Decoder != null)
        {
            RawH264Frame temp = h264Decoder.GetNextFrame();
            if (temp != null)
            {
                RaiseFrameReceived(temp);
            }
        }
    }

    /// <summary>
    /// Генератор события получения кадра.
    /// </summary>
    /// <param name="frame"></param>
    protected void RaiseFrameReceived(Gardalor.Frames.Video.RawVideoFrame frame)
    {
        // The frame's timestamp is always overwritten with the UTC time it is raised, not a time
        // from the stream.
        frame.TimeStamp = DateTime.UtcNow;
        // The delegate is copied to a local variable, so an unsubscribe between the null check and
        // the call cannot cause a null call.
        System.Action<Gardalor.Frames.Video.RawVideoFrame> frameReady = FrameReceived;
        if (frameReady != null)
        {
            frameReady.Invoke(frame);
        }
    }
}
