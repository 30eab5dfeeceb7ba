using System;
using System.Collections.Generic;
using System.ServiceModel;
using Gardalor.Frames;
using Gardalor.Video.MP4;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;
using Gardalor.Frames.Audio.Ulaw;

public class H264FrameAssembler
{
    private int _lastFrameNumber;
    private int _nalSliceType;

    public H264FrameAssembler()
    {
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager((16777216), 524288);
        FrameCache = new RawFrame[512];
    }
    #region Private Functions

    private byte[] _sps;
    private byte[] _pps;
    private int _payloadOffset;
    private bool _insertStartCode;
    protected bool AwaitingKeyFrame = true;
    private int _frameNumber;
    /// <summary>
    /// Splits an Annex B byte stream on the three-byte start code 00 00 01. Each unit runs from its
    /// start code up to the next one, and an extra leading zero gives it the four-byte prefix that
    /// ProcessNalUnit expects. An empty or null input gives an empty list.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] data)
    {
        byte[] startCode = { 0x00, 0x00, 0x01 };
        List<byte[]> result = new List<byte[]>(4);
        if (data == null ||
            startCode == null ||
            data.Length < 1 ||
            startCode.Length < 1)
            return result;
        // Bytes before the first start code are never copied. A zero that sits just before a start
        // code stays at the end of the previous unit.
        int startIndex = ByteSearch.IndexOf2(data, startCode, 0, data.Length);
        while (startIndex >= 0)
        {
            if (startIndex + startCode.Length > data.Length)
                break;

            int nextOffset = ByteSearch.IndexOf2(data, startCode, startIndex + startCode.Length, data.Length - startIndex - startCode.Length);
            if (nextOffset > 0)
            {
                // The unit takes the start code and payload up to the next match plus one byte for
                // the added zero. For example, a start at 0 and the next at 5 give a six-byte
                // array: 00, then the five copied bytes.
                byte[] nalUnit = new byte[nextOffset - startIndex + 1];
                nalUnit[0] = 0x00;
                Buffer.BlockCopy(data, startIndex, nalUnit, 1, nalUnit.Length - 1);
                result.Add( (nalUnit));
            }
            else //--------- последнее            
            {
                byte[] nalUnit = new byte[data.Length - startIndex + 1];
                nalUnit[0] = 0x00;
                Buffer.BlockCopy(data, startIndex, nalUnit, 1, nalUnit.Length - 1);
                result.Add((nalUnit));
            }
            // When no further start code is found, nextOffset is negative, so the last unit is
            // added and the loop ends.
            startIndex = nextOffset;
        }
        return result;
    }
    /// <summary>
    /// SPS then PPS, each with its own four-byte prefix, form one block that _specParser must
    /// accept with a result of 0. Only then is the block published to SpecInitData, to the frame
    /// buffer and to SliceParser. On failure, the earlier parameter sets stay in use.
    /// </summary>
    private void UpdateSpecInitData()
    {
        byte[] specInitData = new byte[_sps.Length + _pps.Length];
        Buffer.BlockCopy(_sps, 0, specInitData, 0, _sps.Length);
        Buffer.BlockCopy(_pps, 0, specInitData, _sps.Length, _pps.Length);
        if (_specParser.ParseParameterSets(specInitData) == 0)
        {
            SpecInitData = specInitData;
            _frameBuffer.SpecInitData = SpecInitData;
            SliceParser.ParseParameterSets(SpecInitData);
        }

    }
    /// <summary>
    /// The low five bits of the header byte give the type. For example, 0x65 gives 5 (IDR slice),
    /// 0x67 gives 7 (SPS) and 0x68 gives 8 (PPS).
    /// </summary>
    protected int GetNalType(byte[] data, int index)
    {
        return data[index] & 0x1F; //xmlNalUnitType
    }

    #endregion

    #region Public Functions
    public void Reset()
    {
        AwaitingKeyFrame = true;
        _sps = null;
        _pps = null;
        SpecInitData = null;
        SliceParser = new SliceHeaderParser();
        _frameBuffer.Segments.Clear();
        _frameBuffer.SpecInitData = null;
    }
    protected void EmitFrame(FrameBuffer frameBuffer, Guid sourceId, ref long timestamp)
    {
        if (frameBuffer.NalSliceType == -1)
        { Logger.Log("frameBuffer.NALsliceType == -1"); return; }

        if (frameBuffer.SpecInitData == null)
        { Logger.Log("frameBuffer.SpecInitData == null"); return; }


        H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(frameBuffer.NalSliceType);
        int length = 0;
        if (frameType == H264_FrameTypes.IFrame) length += frameBuffer.SpecInitData.Length;
        foreach (ByteSearch.ByteSegment segment in frameBuffer.Segments) length += segment.Length;
        byte[] frameData = null;
        frameData = new byte[length];

        #region ---------------------
        {
            length = 0;
            if (frameType == H264_FrameTypes.IFrame) //IFrame
            {
                Buffer.BlockCopy(frameBuffer.SpecInitData, 0, frameData, length, frameBuffer.SpecInitData.Length);
                length += frameBuffer.SpecInitData.Length;
            }
            foreach (ByteSearch.ByteSegment segment in frameBuffer.Segments)
            {
                Buffer.BlockCopy(segment.Data, segment.Offset, frameData, length, segment.Length);
                length += segment.Length;
            }
            RawH264Frame frame = null;

            switch (frameType)
            {
                #region PFrame
                case H264_FrameTypes.PFrame: // PFrame
                    if (!AwaitingKeyFrame)
                    {
                        RawH264PFrame pFrame = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(frameData));
                        frame = ValidateGopFrame(pFrame);
                    }
                    break;
                #endregion

                #region IFrame
                case H264_FrameTypes.IFrame: // IFrame
                    RawH264IFrame iFrame = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(frameData));
                    frame = PrepareKeyFrame(iFrame);
                    // From here on, P frames are passed on until Reset sets the flag again.
                    AwaitingKeyFrame = false;
                    break;
                #endregion

                #region BFrame
                // B frames and unknown slice types are not handled and stop processing with an
                // exception.
                case H264_FrameTypes.BFrame: throw new Exception("Неверный тип КАДРА : тип кадра = B");     // BFrame
                #endregion
                default: throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
            }
            if (frame != null)
            {
                this.FrameReceived(frame);
            }
        }
        #endregion  


    }
    /// <summary>
    /// Takes one NAL unit at data[start..start+length), whose header byte sits at start + 4. It
    /// keeps parameter sets, unpacks aggregation packets by calling itself, and appends slice bytes
    /// to _frameBuffer. When frameComplete is true, it emits the gathered frame.
    /// </summary>
    public void ProcessNalUnit(byte[] data, int start, int length, bool frameComplete, Guid sourceId, ref long timestamp)
    {
        // At least the four prefix bytes plus a header byte are needed, and the range must fit
        // inside the array.
        if (data == null || length < 5 || (data.Length - start) < length)
            return;
        // Both values describe only the current unit, so they are reset on every call.
        this._payloadOffset = 0;
        this._insertStartCode = false;
        int nalType = GetNalType(data, start + 4);
        const int offset = 4;

        #region ----- обработка SPS и PPS -------

        // The stored copies keep their four-byte prefix. They are replaced only when the bytes
        // differ, so a repeated SPS or PPS does not reparse anything. Parameter sets never become
        // part of a frame's segments.
        if (nalType == 7 || nalType == 8)
        {
            bool parametersChanged = false;
            if (nalType == 7)
            {
                if (!ByteSearch.RangeEquals(_sps, 0, _sps == null ? 0 : _sps.Length, data, start, length))
                {
                    _sps = new byte[length];
                    Array.Copy(data, start, _sps, 0, length);
                    parametersChanged = true;
                }
            }
            else //(nalType == 8)
            {
                if (!ByteSearch.RangeEquals(_pps, 0, _pps == null ? 0 : _pps.Length, data, start, length))
                {
                    _pps = new byte[length];
                    Array.Copy(data, start, _pps, 0, length);
                    parametersChanged = true;
                }
            }
            if (parametersChanged && _sps != null && _pps != null && _sps.Length != 0 && _pps.Length != 0)
            {
                if (SpecInitData == null) UpdateSpecInitData();
                else
                { UpdateSpecInitData(); }
            }
            return;
        }
        #endregion

        // Aggregation packets pass this check even before the parameter sets are known, because
        // the SPS and PPS may be carried inside them.
        if (!SliceParser.IsReady() && nalType != 24 && nalType != 25)
        {
            return;
        }

        #region -------- обработка NAL бежествнной нагрузки -------
        int parseResult = 1;
        switch (nalType)
        {
            case 1: //slice_layer_without_partitioning_rbsp( ) /* coded slice */
            case 5: //Код слайса IDR
                parseResult = this.SliceParser.ParseSlice(data, start + offset, ref _frameBuffer.NalSliceType, ref _frameNumber);

                this._payloadOffset = 0;
                break;
            case 6: //SEI
                return;
            case 0://Не определён
            case 9://Не указан тип разделителя данных доступа
            case 17://WaveLet subsequence SPS
            case 10://Конец последовательности
            case 11://Конец потока
            case 2:         //c = 2 - partition A
            case 3:         //c = 3 - partition B
            case 4:         //c = 4 - partition C
            case 12:   //c = 12 секвенция заполнения        
            case 13:   //c = 13 Информация о параметрах последовательности
            case 14:   //c = 14 Условные вырезки
            case 15:   //c = 15 Подмножество SPS
            case 16:   //c = 16 Вспомогательный код вырезки
            case 18:   //c = 18 - от 18 до 23 Зарезервированы
            case 19:  //c = 19 - от 18 до 23 Зарезервированы
            case 20:  //c = 20 - от 18 до 23 Зарезервированы
            case 21:  //c = 21 - от 18 до 23 Зарезервированы
            case 22:  //c = 22 - от 18 до 23 Зарезервированы
            case 23:  //c = 23 - от 18 до 23 Зарезервированы
                return;
            case 28://FU-A Fragmentation unit
                if ((data.Length - start) < 6)
                    return;
                // The FU header at start + 5 has the start bit set, so this is the first fragment,
                // and its slice header is parsed.
                if ((data[start + 5] & 0x80) == 0x80)// это стартовый блок
                {
                    parseResult = this.SliceParser.ParseSlice(data, start + 5, ref _frameBuffer.NalSliceType, ref _frameNumber);
                    _payloadOffset = 5;
                    // Rebuilds the original NAL header: F and NRI bits come from the FU indicator,
                    // and the type comes from the FU header. For example, 0x7C and 0x85 give 0x60
                    // + 0x05 = 0x65. With an offset of 5, this rebuilt byte becomes the first byte
                    // of the segment, after an inserted start code.
                    data[start + 5] = (byte)((data[start + 4] & 0xE0) + (data[start + 5] & 0x1F));

                    this._insertStartCode = true;
                }
                else
                {
                    // Later fragments skip the prefix, FU indicator and FU header (4 + 2 = 6
                    // bytes), so only their payload continues the first fragment.
                    if ((data[start + 5] & 0x40) == 0x40) // это последний блок
                    {
                        _payloadOffset = 6;
                    }
                    else//если нет бита последовательности, но блок какой то другой
                    {
                        _payloadOffset = 6;
                    }
                }
                break;
            case 24: //STAP-A
                // Skips the prefix and the STAP-A header byte. Each inner unit follows a 16-bit
                // big-endian size.
                int stapPosition = start + offset + 1;

                while (stapPosition + 1 < start + length)
                {
                    // For example, the bytes 0x00 0x0A give a size of 10.
                    UInt16 stapNalSize = (UInt16)(data[stapPosition + 1] | (data[stapPosition] << 8));
                    stapPosition += 2;
                    // A size that runs past the end of this packet ends the loop, so a truncated
                    // unit is never copied.
                    if (stapNalSize > (start + length - stapPosition))
                        break;

                    // The copy gets the prefix 00 00 00 01 so that the call below finds its header
                    // at index 4, like any other unit.
                    byte[] stapNalUnit = new byte[stapNalSize + 4];
                    stapNalUnit[3] = 1; //1 пишим длину              
                    Buffer.BlockCopy(data, stapPosition, stapNalUnit, 4, stapNalSize);
                    ProcessNalUnit(stapNalUnit, 0, stapNalUnit.Length, frameComplete, sourceId, ref timestamp);

                    stapPosition += stapNalSize;
                }
                return;
            case 29://FU-B Fragmentation unit
                // FU-B puts a 16-bit decoding order number after the FU header, so the payload
                // starts two bytes later than in FU-A.
                if ((data.Length - start) < 8)
                    return;
                if ((data[start + 5] & 0x80) == 0x80) // это стартовый блок -- Бит начала фрагмента
                {
                    parseResult = this.SliceParser.ParseSlice(data, start + 7, ref _frameBuffer.NalSliceType, ref _frameNumber);
                    // The rebuilt header overwrites the second order-number byte, and an offset of
                    // 7 starts the segment there. Later fragments use an offset of 8 to skip the
                    // prefix, indicator, header and order number.
                    data[start + 7] = (byte)((data[start + 4] & 0xE0) + (data[start + 5] & 0x1F));
                    this._insertStartCode = true;
                    _payloadOffset = 7;
                }
                else
                {
                    if ((data[start + 5] & 0x40) == 0x40) // это последний блок
                    {
                        _payloadOffset = 8;
                    }
                    else//если нет бита последнего блока, но блок какой то другой
                    {
                        _payloadOffset = 8;
                    }
                }
                break;
            case 25://MTAP16
                // Skips the prefix, the header byte and two more bytes before the first 16-bit
                // size.
                int mtapPosition = start + offset + 3;

                while (mtapPosition + 1 < start + length)
                {
                    UInt16 mtapNalSize = (UInt16)(data[mtapPosition + 1] | (data[mtapPosition + 0] << 8));
                    mtapPosition += 2;
                    if (mtapNalSize > (start + length - mtapPosition))
                        break;

                    byte[] mtapNalUnit = new byte[mtapNalSize + 4];
                    mtapNalUnit[3] = 1;
                    Buffer.BlockCopy(data, mtapPosition, mtapNalUnit, 4, mtapNalSize);

                    ProcessNalUnit(mtapNalUnit, 0, mtapNalUnit.Length, frameComplete, sourceId, ref timestamp);

                    mtapPosition += mtapNalSize;
                }
                return;
            // Any other type (26, 27, 30, 31) is kept whole, prefix included, because the offset
            // stays 0.
            default:
                break;
        }
        // A rebuilt fragment has lost its own prefix, so a four-byte start code segment goes in
        // front of it.
        if (_insertStartCode)
        {
            _frameBuffer.Segments.Add(new ByteSearch.ByteSegment(new byte[4] { 0, 0, 0, 1 }, 0, 4));
        }
        _frameBuffer.Segments.Add(new ByteSearch.ByteSegment(data, start + this._payloadOffset, length - this._payloadOffset));

        #endregion

        this._lastFrameNumber = _frameNumber;

        // Only the caller knows where a frame ends. After emitting, the segments are cleared for
        // the next frame.
        if (frameComplete)
        {
            EmitFrame(_frameBuffer, sourceId, ref timestamp);
            _frameBuffer.Segments.Clear();
        }

    }
    /// <summary>
    /// Emits whatever has gathered without a completing unit, as long as parameter sets are known.
    /// </summary>
    public void Flush(Guid sourceId, ref long timestamp)
    {
        if (_frameBuffer.Segments.Count < 1 || _frameBuffer.SpecInitData == null) return;
        EmitFrame(_frameBuffer, sourceId, ref timestamp);
        _frameBuffer.Segments.Clear();
    }
    #endregion
    #region Передаваемые данные

    public delegate void FrameReceivedHandler(RawH264Frame frame);
    public FrameReceivedHandler FrameReceived;

    protected byte[] SpecInitData;

    /// <summary>
    /// Holds one frame in progress: the parameter-set block, the slice byte ranges in arrival
    /// order, and the parsed slice type.
    /// </summary>
    public class FrameBuffer
    {
        public byte[] SpecInitData;
        public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();
        /// <summary>
        /// -1 means no slice header has been parsed; EmitFrame will not emit in that state.
        /// </summary>
        public int NalSliceType = -1;

        public FrameBuffer()
        {

        }
        public FrameBuffer(byte[] specInitData)
        {
            SpecInitData = specInitData;
        }
    }

    protected Gardalor.IBytesMemoryManager MemoryManager;
    FrameBuffer _frameBuffer = new FrameBuffer();

    #region Devisions

    protected SliceHeaderParser SliceParser = new SliceHeaderParser();  //этот делитель входит в основной поток обработки
    protected SliceHeaderParser _specParser = new SliceHeaderParser();

    #endregion Devisions

    #region ---- Frame Size ----

    protected RawFrame[] FrameCache;

    #endregion -------------------

    #region --- Time handling ---

    protected long ReferenceTimestamp;    //время последней отправки кадра в клиента
    protected long LastStreamCheckTime;    //время последней проверки работы потока
    protected long LastErrorCheckTime;    //время последней проверки получения флага ошибки

    protected long GopFrameCount = 0;    //счетчик кадров B и P нужен для фиксации и перезагрузки при переполнение памяти из за   //невыполненного условия(SPS & PPS не пришли) & Rtp.Payload: SPS and...), но в ответ была отправлена Rtp.H264 нагрузка
    #endregion

    /// <summary>
    /// Resets the P frame count and attaches the current parameter sets to the key frame.
    /// </summary>
    protected RawH264IFrame PrepareKeyFrame(RawH264IFrame frame)
    {
        GopFrameCount = 0;
        frame.SpecInitData = SpecInitData;
        return frame;
    }
    protected RawH264PFrame ValidateGopFrame(RawH264PFrame frame)
    {
        if (++GopFrameCount > CameraSettings.MaxGovSize)
        { throw new System.ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры."); }

        return frame;
    }
    #endregion
}
