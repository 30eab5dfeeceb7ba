using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic;
using Basic.Parsing.ContentLevel.H264;
using System;
using System.Collections.Generic;

public class H264FrameAssembler9
{
    /// <summary>
    ///     Разбор индивидуальных кадров.
    /// </summary>
    /// <param name="rawFrameBuffer"> Буфер из видео-кадров с данными. </param>
    /// <returns> Список кадров. </returns>
    public static List<Byte[]> GetIFrameBuffers(Byte[] rawFrameBuffer)
    {
        // The 3-byte start code; each chunk gets one extra leading zero, so every returned buffer
        // begins with the 4-byte form 0 0 0 1.
        var markers = new byte[] { 0, 0, 1 };
        var iFrameBuffers = new List<Byte[]>(4);

        // ----------------------------------------------------------				
        if ((rawFrameBuffer == null) || (markers == null) || (rawFrameBuffer.Length < 1) || (markers.Length < 1))
            return iFrameBuffers;
        // ----------------------------------------------------------				
        Int32 index = ArrayHelper.IndexOfSequence(rawFrameBuffer, markers, 0, rawFrameBuffer.Length);
        while (index >= 0)
        {
            if (index + markers.Length > rawFrameBuffer.Length)
                break;
            // The search starts just past the current marker, so a match here is always greater
            // than index and a negative result means no further marker exists.
            Int32 nextIndex = ArrayHelper.IndexOfSequence(rawFrameBuffer, markers, index + markers.Length, rawFrameBuffer.Length - index - markers.Length);
            if (nextIndex > 0)
            {
                // A chunk runs from this marker up to the next one plus one prepended zero: for
                // bytes 0 0 1 A B 0 0 1 C, index 0 and nextIndex 5 give the 6-byte chunk 0 0 0 1 A
                // B.
                Byte[] newBuf = new Byte[nextIndex - index + 1];
                newBuf[0] = 0;
                Buffer.BlockCopy(rawFrameBuffer, index, newBuf, 1, newBuf.Length - 1);
                iFrameBuffers.Add(newBuf);
            }
            else
            {
                // The last marker takes the rest of the buffer; in the example above, index 5 of 9
                // bytes gives 0 0 0 1 C.
                Byte[] newBuf = new Byte[rawFrameBuffer.Length - index + 1];
                newBuf[0] = 0;
                Buffer.BlockCopy(rawFrameBuffer, index, newBuf, 1, newBuf.Length - 1);
                iFrameBuffers.Add(newBuf);
            }

            // A negative nextIndex ends the loop after the final chunk has been added.
            index = nextIndex;
        }


        return iFrameBuffers;
    }


    protected Boolean AwaitingIFrame = true;
    public delegate void FrameReadyHandler(RawH264Frame _frame);
    protected Gardalor.IBytesMemoryManager MemoryManager;
    /// <summary>
    /// ParseH264Frame invokes this directly, once for each frame it emits.
    /// </summary>
    public FrameReadyHandler FrameReady;

    protected byte[] mH264SpecInitData;
    protected RawFrame[] FrameBuffer;
    protected long mGovMaxLength;
    protected long LastTimestamp;
    protected long TimestampOffset;
    protected long GovFrameCount;          // длина текущей GOV

    /// <summary>
    /// Parameters gates slice handling through HasParameterSets and receives only spec data that
    /// ParameterValidator has already accepted.
    /// </summary>
    protected SliceHeaderParser Parameters = new SliceHeaderParser();
    protected SliceHeaderParser ParameterValidator = new SliceHeaderParser();

    /// <summary>
    /// Collects the NAL segments of the current access unit across calls; Slices is cleared after
    /// each flush, but SpecInitData and NALsliceType carry over.
    /// </summary>
    private AccessUnit mCurrentFrameBufferItem = new AccessUnit();

    public H264FrameAssembler9()
    {
        MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16 * 1024 * 1024, 512 * 1024);   // 16 Mb, 512 Kb
        FrameBuffer = new RawFrame[512];
    }

    /// <summary>
    /// Drops both cached parameter sets and the assembled spec data, and replaces Parameters so
    /// that slice packets wait for new SPS and PPS data.
    /// </summary>
    public void ResetVariables()
    {
        AwaitingIFrame = true;
        _specInitBuffer = null;
        _specInitBuffer1 = null;
        mH264SpecInitData = null;
        Parameters = new SliceHeaderParser();
    }


    /// <summary>
    /// Returns the low five bits of a NAL or FU indicator byte, which form the H.264 nal_unit_type.
    /// </summary>
    protected int parse_mtype(byte[] bytes, int offset)
    {
        return bytes[offset] & 0x1F;
    }

    /// <summary>
    /// Concatenates SPS then PPS, each with its 4-byte prefix, and adopts the result only if
    /// ParameterValidator returns 0; otherwise the previously adopted spec data stays in use.
    /// </summary>
    private void AssembleSPSPPS()
    {
        Byte[] assembledBuffer = new Byte[_specInitBuffer.Length + _specInitBuffer1.Length];
        System.Buffer.BlockCopy(_specInitBuffer, 0, assembledBuffer, 0, _specInitBuffer.Length);
        System.Buffer.BlockCopy(_specInitBuffer1, 0, assembledBuffer, _specInitBuffer.Length, _specInitBuffer1.Length);
        if (ParameterValidator.ParseSpecInitData(assembledBuffer) == 0)
        {
            mH264SpecInitData = assembledBuffer;
            mCurrentFrameBufferItem.SpecInitData = mH264SpecInitData;
            Parameters.ParseSpecInitData(mH264SpecInitData);
        }
    }

    /// <summary>
    /// Returns without output if the slice type was never parsed (still -1) or no spec data is
    /// attached.
    /// </summary>
    protected void ParseH264Frame(AccessUnit frameBuf, Guid frameID, ref Int64 lastFrameSecond)
    {
        if (frameBuf.NALsliceType == -1)
        {
            Logger.Debug("frameBuffer.NALsliceType == -1");
            return;
        }

        if (frameBuf.SpecInitData == null)
        {
            Logger.Debug("frameBuffer.SpecInitData == null");
            return;
        }

        H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(frameBuf.NALsliceType);

        int specDataLen = 0;
        if (frameType == H264_FrameTypes.IFrame)
        {
            specDataLen += frameBuf.SpecInitData.Length;
        }

        foreach (ArrayHelper.NalSegment nal in frameBuf.Slices)
        {
            // специфичные+NAL body
            specDataLen += nal.Length;
        }
        Byte[] data = null;
        data = new Byte[specDataLen];

        int nPos = 0;
        if (frameType == H264_FrameTypes.IFrame)
        {
            System.Buffer.BlockCopy(frameBuf.SpecInitData, 0, data, nPos, frameBuf.SpecInitData.Length);
            nPos += frameBuf.SpecInitData.Length;
        }

        foreach (ArrayHelper.NalSegment nal in frameBuf.Slices)
        {
            System.Buffer.BlockCopy(nal.Data, nal.Offset, data, nPos, nal.Length);
            nPos += nal.Length;
        }

        RawH264Frame resultFrame = null;

        // An exception thrown here propagates out of DecodeRTP before Slices.Clear runs, so the
        // segments remain in the access unit.
        switch (frameType)
        {
            case H264_FrameTypes.PFrame:
                if (AwaitingIFrame == false)
                {
                    RawH264PFrame resultPFrame = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(data));
                    resultFrame = CreateUniqueH264PFrame(resultPFrame);

                }

                break;
            case H264_FrameTypes.IFrame:
                RawH264IFrame resultIFrame = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(data));
                resultFrame = CreateUniqueH264IFrame(resultIFrame);
                AwaitingIFrame = false;
                break;

            case H264_FrameTypes.BFrame:
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");

        }

        if (resultFrame != null)
        {
            FrameReady(resultFrame);
        }
    }

    byte[] _specInitBuffer = null;
    byte[] _specInitBuffer1 = null;

    /// <summary>
    /// dataLen must cover at least the 4 leading bytes and the NAL header, and the range from
    /// offset must fit inside data.
    /// </summary>
    public void DecodeRTP(Byte[] data, int offset, int dataLen, bool isLastPacket, Guid frameID, ref Int64 lastFrameSecond)
    {
        // ----------------------------------------------------------                
        if ((data == null) || (dataLen < 5) || (data.Length - offset < dataLen))
            return;
        // ----------------------------------------------------------                
        _nalUnitOffset = 0;
        _isFuA = false;
        // The per-packet state is reset first, so only a fragment-start packet gets a start-code
        // segment prepended.
        Int32 nalUnitType = parse_mtype(data, offset + 4);            //Получаем тип NAL элемента
        // ----------------------------------------------------------                
        if (nalUnitType == 7 || nalUnitType == 8)   // SPS / PPS
        {
            //
            // SPS (SEQUENCE PAREMETER SET) – НАБОР ПАРАМЕТРОВ ПОСЛЕДОВАТЕЛЬНОСТИ
            //
            Boolean needToRefreshBuffer = false;

            if (nalUnitType == 7)
            {
                // The packet, including its 4 leading bytes, is copied only when it differs from
                // the cached SPS; an unchanged repeat leaves needToRefreshBuffer false.
                if (!ArrayHelper.RegionEquals(_specInitBuffer, 0, (_specInitBuffer == null ? 0 : _specInitBuffer.Length), data, offset, dataLen))
                {
                    _specInitBuffer = new byte[dataLen];
                    Array.Copy(data, offset, _specInitBuffer, 0, dataLen);
                    needToRefreshBuffer = true;
                }
            }
            else
            {
                if (!ArrayHelper.RegionEquals(_specInitBuffer1, 0, (_specInitBuffer1 == null ? 0 : _specInitBuffer1.Length), data, offset, dataLen))
                {
                    _specInitBuffer1 = new byte[dataLen];
                    Array.Copy(data, offset, _specInitBuffer1, 0, dataLen);
                    needToRefreshBuffer = true;
                }
            }

            // Spec data is rebuilt only after a change and only once both SPS and PPS are cached;
            // both branches below reassemble and return.
            if (needToRefreshBuffer && _specInitBuffer != null && _specInitBuffer1 != null &&
                _specInitBuffer.Length > 0 && _specInitBuffer1.Length > 0)
            {
                if (this.mH264SpecInitData == null)
                {
                    this.AssembleSPSPPS();
                    return;
                }
                else
                    this.AssembleSPSPPS();
            }

            // SPS and PPS packets are never added to slices and never flush a frame, even when
            // isLastPacket is set.
            return;
        }

        // Every slice and fragment packet is dropped until valid parameter sets have been parsed.
        if (!Parameters.HasParameterSets())
            return;

        // Types 1 and 5 are single non-IDR and IDR slices; the whole packet, including its 4
        // leading bytes, becomes one segment.
        if (nalUnitType == 5 || nalUnitType == 1)
        {
            Parameters.ParseNALUnitTypeAndRefIDC(data, offset + 4, ref mCurrentFrameBufferItem.NALsliceType, ref _nalRefIDC);
            _nalUnitOffset = 0;
        }
        // ----------------------------------------------------------
        else
            if (nalUnitType == 6)       // SEI элемент | SUPPLEMENTAL ENHANCEMENT INFORMATION
            {
                // SEI packets are dropped.
                return;
            }
        // ----------------------------------------------------------
        else
            if (nalUnitType == 0 || nalUnitType == 2 || (nalUnitType >= 3 && nalUnitType <= 4) || (nalUnitType >= 9 && nalUnitType <= 23))
            {
                // Other single NAL types, including data partitions and types 9 to 23, are
                // dropped.
                return;
            }

        else
            if (nalUnitType == 28)   // Способ A (Формат единицы FU-A) 
            {
                // This length check uses the array length from offset rather than dataLen.
                if ((data.Length - offset) < 6)
                    return;

                // The FU header's start bit marks the first fragment; the slice type is parsed
                // from the FU header position.
                if ((data[offset + 5] & 0x80) == 0x80)
                {
                    Parameters.ParseNALUnitTypeAndRefIDC(data, offset + 5, ref mCurrentFrameBufferItem.NALsliceType, ref _nalRefIDC);
                    _isFuA = true;
                    _nalUnitOffset = 5;
                    // The FU header byte is overwritten in the caller's array with a rebuilt NAL
                    // header (F and NRI bits from the FU indicator, type from the FU header), so
                    // the segment starting at offset + 5 begins with a valid header.
                    data[offset + 5] = (byte)((data[offset + 4] & 0xE0) + (data[offset + 5] & 0x1F));
                }

                else if ((data[offset + 5] & 0x40) == 0x40)
                {
                    // Middle and end fragments skip the 4 leading bytes, the FU indicator and the
                    // FU header.
                    _nalUnitOffset = 6;
                }
                else
                {
                    _nalUnitOffset = 6;
                }
            }
        // ----------------------------------------------------------
        else
            if (nalUnitType == 24)   // Способ B (Формат единицы STAP - A)
            {
                // Skips the 4 leading bytes and the STAP-A header.
                Int32 newOffset = offset + 4 + 1;       // Стартовка со второго байта
                while (newOffset < offset + dataLen)
                {
                    if (newOffset + 2 > offset + dataLen)
                        break;
                    // Each aggregated unit has a 16-bit big-endian size: bytes 0x01 0x2C give 300;
                    // a size running past dataLen stops the loop.
                    UInt16 stapSize = (UInt16)(data[newOffset + 1] | (data[newOffset] << 8));
                    newOffset += 2;
                    if (stapSize > offset + dataLen - newOffset)
                        break;

                    // Each unit is rebuilt as 0 0 0 1 plus the NAL and decoded recursively with
                    // the same isLastPacket, so each unit that reaches the slice path with that
                    // flag set flushes the access unit by itself.
                    Byte[] nalBuf = new Byte[stapSize + 4];
                    nalBuf[3] = 1;
                    Buffer.BlockCopy(data, newOffset, nalBuf, 4, stapSize);
                    DecodeRTP(nalBuf, 0, nalBuf.Length, isLastPacket, frameID, ref lastFrameSecond);
                    newOffset += stapSize;
                }
                return;
            }
        // ----------------------------------------------------------
        else
            if (nalUnitType == 29)   // Способ С (Формат единицы FU - B)
            {
                // FU-B carries a 2-byte DON after the FU header, so 8 bytes are required here.
                if ((data.Length - offset) < 8)
                    return;

                if ((data[offset + 5] & 0x80) == 0x80)
                {
                    Parameters.ParseNALUnitTypeAndRefIDC(data, offset + 5, ref mCurrentFrameBufferItem.NALsliceType, ref _nalRefIDC);
                    _isFuA = true;
                    // The rebuilt NAL header is written over the second DON byte, so the segment
                    // from offset + 7 begins with it.
                    data[offset + 7] = (byte)((data[offset + 4] & 0xE0) + (data[offset + 5] & 0x1F));
                    _nalUnitOffset = 7;

                }
                else if ((data[offset + 5] & 0x40) == 0x40)
                {
                    // Non-start FU-B packets also begin their segment at offset + 7.
                    _nalUnitOffset = 7;
                }
                else
                {
                    _nalUnitOffset = 7;
                }
            }
        // ----------------------------------------------------------
        else
            if (nalUnitType == 25)
            {
                // Skips the 4 leading bytes, the STAP-B header and its 2-byte DON; units then
                // follow the STAP-A layout.
                Int32 newOffset = offset + 7;       // Стартовка с четвертого байта
                while (newOffset < offset + dataLen)
                {
                    if (newOffset + 2 > offset + dataLen)
                        break;
                    UInt16 dec = (UInt16)(data[newOffset + 1] | (data[newOffset] << 8));
                    newOffset += 2;
                    if (dec > offset + dataLen - newOffset)
                        break;

                    Byte[] nalBuf = new Byte[dec + 4];
                    nalBuf[3] = 1;
                    Buffer.BlockCopy(data, newOffset, nalBuf, 4, dec);
                    DecodeRTP(nalBuf, 0, nalBuf.Length, isLastPacket, frameID, ref lastFrameSecond);
                    newOffset += dec;
                }
                return;
            }
        // ----------------------------------------------------------
        if (_isFuA)
            mCurrentFrameBufferItem.Slices.Add(new ArrayHelper.NalSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));

        // A fragment start is preceded by a 4-byte start code, because its segment begins at the
        // rebuilt header rather than at the 4 leading bytes.
        mCurrentFrameBufferItem.Slices.Add(new ArrayHelper.NalSegment(data, offset + _nalUnitOffset, dataLen - _nalUnitOffset));
        mPrevNALrefIDC = _nalRefIDC;

        // isLastPacket ends the access unit: its segments are assembled into a frame and then
        // cleared.
        if (isLastPacket)
        {
            ParseH264Frame(mCurrentFrameBufferItem, frameID, ref lastFrameSecond);
            mCurrentFrameBufferItem.Slices.Clear();
        }
    }


    /// <summary>
    /// Flushes the collected segments when no packet was flagged last; nothing happens without
    /// segments or spec data.
    /// </summary>
    public void ConvertLastRTPPacketToFrame(Guid frameID, ref Int64 lastFrameSecond)
    {
        if (mCurrentFrameBufferItem.Slices.Count < 1 || mCurrentFrameBufferItem.SpecInitData == null)
            return;
        ParseH264Frame(mCurrentFrameBufferItem, frameID, ref lastFrameSecond);
        mCurrentFrameBufferItem.Slices.Clear();
    }

    /// <summary>
    /// Takes the ref_idc of the last appended packet; nothing in this class reads it.
    /// </summary>
    private Int32 mPrevNALrefIDC = 0;

    /// <summary>
    /// Number of leading bytes skipped when the current packet is appended: 0 for single slices, 5
    /// or 6 for FU-A, 7 for FU-B.
    /// </summary>
    private int _nalUnitOffset = 0;
    private bool _isFuA = false;
    private int _nalRefIDC = 0;

    #region КЭШИРОВАНИЕ

    /// <summary>
    /// Starts a new GOV count and attaches the currently adopted spec data to the frame.
    /// </summary>
    protected RawH264IFrame CreateUniqueH264IFrame(RawH264IFrame pFrame)
    {
        this.GovFrameCount = 0;
        pFrame.SpecInitData = mH264SpecInitData;
        return pFrame;
    }

    protected RawH264PFrame CreateUniqueH264PFrame(RawH264PFrame pFrame)
    {
        this.GovFrameCount += 1;
        if (this.GovFrameCount > CameraSettings.MaxGovLength)
            throw new System.ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");

        return pFrame;
    }
    #endregion

    public class AccessUnit
    {
        public byte[] SpecInitData;
        public List<ArrayHelper.NalSegment> Slices = new List<ArrayHelper.NalSegment>();
        public int NALsliceType = -1;

        public AccessUnit()
        {
        }

        public AccessUnit(byte[] specInitData)
        {
            SpecInitData = specInitData;
        }
    }

}
