using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

using Basic.Parsing.ContentLevel.H264;

public class H264Depacketizer3
{
    /// <summary>
    /// Each fragment runs from one 00 00 01 up to the next or to the buffer end, with one zero byte
    /// added in front so it starts 00 00 00 01. Example: [0,0,1,A,B,0,0,1,C] yields [0,0,0,1,A,B]
    /// and [0,0,0,1,C]; bytes before the first start code are dropped.
    /// </summary>
    public static List<byte[]> GetFragmentsWith0x000001(byte[] buffer)
    {
        byte[] array = new byte[3] { 0, 0, 1 };
        List<byte[]> list = new List<byte[]>(4);
        if (buffer == null || array == null || buffer.Length < 1 || array.Length < 1)
        {
            return list;
        }
        int num = BytePatternSearch.IndexOfSequence(buffer, array, 0, buffer.Length);
        while (num >= 0)
        {
            if (num + array.Length > buffer.Length)
            {
                break;
            }
            // The search begins after the current start code, so a negative result means this
            // fragment runs to the end and the loop stops.
            int num2 = BytePatternSearch.IndexOfSequence(buffer, array, num + array.Length, buffer.Length - num - array.Length);
            if (num2 > 0)
            {
                byte[] array2 = new byte[num2 - num + 1];
                array2[0] = 0;
                Buffer.BlockCopy(buffer, num, array2, 1, array2.Length - 1);
                list.Add(array2);
            }
            else
            {
                byte[] array3 = new byte[buffer.Length - num + 1];
                array3[0] = 0;
                Buffer.BlockCopy(buffer, num, array3, 1, array3.Length - 1);
                list.Add(array3);
            }
            num = num2;
        }

        return list;
    }

    /// <summary>
    /// Collects one frame's segments until emission; SliceType stays -1 until a slice header is
    /// parsed, and EmitFrame drops a unit in that state.
    /// </summary>
    public class AccessUnit
    {
        public byte[] SpecInitData;

        public List<BytePatternSearch.NalSegment> Segments = new List<BytePatternSearch.NalSegment>();

        public int SliceType = -1;

        public AccessUnit()
        {
            
        }

        public AccessUnit(byte[] specInitData)
        {
            SpecInitData = specInitData;
        }
    }

    protected IBytesMemoryManager MemoryManager;

    public delegate void FrameHandler(RawH264Frame _frame);

    public FrameHandler OnFrame;

    protected bool AwaitingKeyFrame = true;

    /// <summary>
    /// SPS followed by PPS, each with its four-byte prefix, replaced only after the pair passes
    /// ParameterSetValidator.
    /// </summary>
    protected byte[] SpecInitData;

    protected RawFrame[] FramePool;

    protected long LastTimestamp;

    protected long BaseTimestamp;

    protected SliceHeaderParser Parser = new SliceHeaderParser();

    protected long FrameDuration;

    protected SliceHeaderParser ParameterSetValidator = new SliceHeaderParser();

    protected long GopFrameCount;

    /// <summary>
    /// One reused unit: only its segment list is cleared after emission, so SliceType and
    /// SpecInitData carry over.
    /// </summary>
    private AccessUnit _pendingUnit = new AccessUnit();

    private int _lastFrameNum;

    private byte[] _sps;

    private byte[] _pps;

    /// <summary>
    /// Bytes skipped at the start of the current NAL buffer: 0 for whole NALs, 5 or 7 for a
    /// starting fragment (keeping its rebuilt header), 6 or 8 for later fragments.
    /// </summary>
    private int _payloadOffset;

    private bool _needsStartCode;

    private int _frameNum;
    
    public H264Depacketizer3()
    {
        MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16777216L, 524288);
        FramePool = new RawFrame[512];
    }

    public void Reset()
    {
        AwaitingKeyFrame = true;
        _sps = null;
        _pps = null;
        SpecInitData = null;
        Parser = new SliceHeaderParser();
    }

    //7: SPS; 8: PPS; 0: Unspecified; 1--5 Coded slice of an IDR or non-IDR picture; 6: SEI; 9: AUD; 10: End of sequence; 11: End of stream.
    //24: STAP-A; 25: STAP-B; 26: MTAP16; 27: MTAP24; 28: FU-A; 29: FU-B
    protected int GetNalType(byte[] b, int c)
    {
        // Low five bits of the NAL header, e.g. 0x65 & 31 = 5 (IDR slice), 0x7C & 31 = 28 (FU-A).
        return b[c] & 31;
    }

    /// <summary>
    /// The separate validator checks the pair first, so a pair that fails leaves SpecInitData and
    /// Parser unchanged.
    /// </summary>
    private void UpdateSpecInitData()
    {
        byte[] array = new byte[_sps.Length + _pps.Length];
        Buffer.BlockCopy(_sps, 0, array, 0, _sps.Length);
        Buffer.BlockCopy(_pps, 0, array, _sps.Length, _pps.Length);
        int num = ParameterSetValidator.ParseParameterSets(array);
        if (num == 0)
        {
            SpecInitData = array;
            _pendingUnit.SpecInitData = SpecInitData;
            Parser.ParseParameterSets(SpecInitData);
        }
    }

    protected void EmitFrame(AccessUnit _frameBuffer, Guid _sampleMediaGuid, ref long duration)
    {
        if (_frameBuffer.SliceType == -1)
        {
            Logger.Warning("frameBuffer.NALsliceType == -1");
            return;
        }
        if (_frameBuffer.SpecInitData == null)
        {
            Logger.Warning("frameBuffer.SpecInitData == null");
            return;
        }
        H264_FrameTypes num = SliceHeaderParser.ToFrameType(_frameBuffer.SliceType);
        int num2 = 0;
        if (num == H264_FrameTypes.I)
        {
            num2 += _frameBuffer.SpecInitData.Length;
        }

        foreach (BytePatternSearch.NalSegment item in _frameBuffer.Segments)
        {
            num2 += item.Length;
        }

        byte[] array = null;
        array = new byte[num2];
        int num3 = 0;
        if (num == H264_FrameTypes.I)
        {
            Buffer.BlockCopy(_frameBuffer.SpecInitData, 0, array, num3, _frameBuffer.SpecInitData.Length);
            num3 += _frameBuffer.SpecInitData.Length;
        }

        foreach (BytePatternSearch.NalSegment item2 in _frameBuffer.Segments)
        {
            Buffer.BlockCopy(item2.Data, item2.Offset, array, num3, item2.Length);
            num3 += item2.Length;
        }

        RawH264Frame rawH264Frame = null;
        switch (num)
        {
            case H264_FrameTypes.P:
                if (!AwaitingKeyFrame)
                {
                    RawH264PFrame rawH264PFrame = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(array));
                    rawH264Frame = CheckGopLength(rawH264PFrame);
                }
                break;
            case H264_FrameTypes.I:
                RawH264IFrame rawH264IFrame = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(array));
                rawH264Frame = AttachSpecInitData(rawH264IFrame);
                AwaitingKeyFrame = false;
                break;
            case H264_FrameTypes.B:
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }

        if (rawH264Frame != null)
        {
            OnFrame(rawH264Frame);
        }
    }

    /// <summary>
    /// The NAL header is read at b[c + 4], and e includes the four-byte prefix, so anything under 5
    /// bytes or past the array end is ignored. m marks a frame's last NAL and triggers emission.
    /// </summary>
    public void ProcessNalUnit(byte[] b, int c, int e, bool m, Guid p, ref long s)
    {
        if (b == null || e < 5 || b.Length - c < e)
        {
            return;
        }
        _payloadOffset = 0;
        _needsStartCode = false;
        int num = GetNalType(b, c + 4);
        // Parameter sets are stored, not appended to frames; an identical repeat sets no flag, so
        // SpecInitData is rebuilt only on changed content.
        if (num == 7 || num == 8)
        {
            bool flag = false;
            if (num == 7)
            {
                if (!BytePatternSearch.RegionEquals(_sps, 0, (_sps == null) ? 0 : _sps.Length, b, c, e))
                {
                    _sps = new byte[e];
                    Array.Copy(b, c, _sps, 0, e);
                    flag = true;
                }
            }
            else if (!BytePatternSearch.RegionEquals(_pps, 0, (_pps == null) ? 0 : _pps.Length, b, c, e))
            {
                _pps = new byte[e];
                Array.Copy(b, c, _pps, 0, e);
                flag = true;
            }

            if (flag)
            {
                if (_sps != null && _pps != null && _sps.Length != 0 && _pps.Length != 0)
                {
                    if (SpecInitData != null)
                    {
                        UpdateSpecInitData();
                    }
                    else
                    {
                        UpdateSpecInitData();
                    }
                }
            }

            return;
        }

        // Until Parser holds valid parameter sets, slice headers cannot be parsed, so NALs are
        // dropped; aggregates still pass because they may carry the SPS and PPS.
        if (!Parser.IsInitialized() && num != 24 && num != 25)
        {
            return;
        }

        if (num == 5 || num == 1)
        {
            // Sets the pending SliceType and _frameNum; the whole buffer, prefix included, is
            // appended.
            Parser.ParseSliceHeader(b, c + 4, ref _pendingUnit.SliceType, ref _frameNum);
            _payloadOffset = 0;
        }
        else
        {
            if (num == 6)
            {
                return;
            }

            switch (num)
            {
                case 0:
                case 2:
                case 3:
                case 4:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                    //Предупреждение типов NAL, которые появляются крайне редко
                    Logger.Warning("H.264 Предупреждение: пришел NalUnit с типом = " + num);
                    return;
            }

            if (num == 28)
            {
                if (b.Length - c < 6)
                {
                    return;
                }

                // FU indicator is at c + 4 and FU header at c + 5. On the start bit the original
                // header is rebuilt over the FU header from the indicator's top three bits and the
                // header's type bits: indicator 0x7C with header 0x85 gives 0x65. This writes into
                // the caller's buffer.
                if ((b[c + 5] & 128) == 128)
                {
                    Parser.ParseSliceHeader(b, c + 5, ref _pendingUnit.SliceType, ref _frameNum);
                    _payloadOffset = 5;
                    b[c + 5] = (byte)((b[c + 4] & 0xE0) + (b[c + 5] & 31));
                    _needsStartCode = true;
                }
                else if ((b[c + 5] & 64) == 64)
                {
                    // Later fragments skip prefix, indicator and FU header, so their bytes
                    // continue the NAL begun by the start fragment.
                    _payloadOffset = 6;
                }
                else
                {
                    _payloadOffset = 6;
                }
            }
            else if (num == 24)
            {
                // Each inner NAL is a 16-bit big-endian size plus that many bytes. Size bytes 0x00
                // 0x05 give a 9-byte copy starting 00 00 00 01, the layout this method expects.
                // Parsing stops at a truncated size or NAL.
                int i = c + 5;
                while (i < c + e)
                {
                    if (i + 2 > c + e)
                    {
                        break;
                    }

                    ushort num3 = (ushort)((uint)b[i + 1] | (uint)(b[i] << 8));
                    i += 2;
                    if (num3 > c + e - i)
                    {
                        break;
                    }

                    byte[] array = new byte[num3 + 4];
                    array[3] = 1;
                    Buffer.BlockCopy(b, i, array, 4, num3);
                    // Only the NAL reaching the aggregate's end inherits the marker, so the frame
                    // is emitted once, after all of them.
                    ProcessNalUnit(array, 0, array.Length, m && i + num3 >= c + e, p, ref s);
                    i += num3;
                }

                return;
            }

            if (num == 29)
            {
                if (b.Length - c < 8)
                {
                    return;
                }

                if ((b[c + 5] & 128) == 128)
                {
                    // FU-B has a 16-bit decoding order number at c + 6 and c + 7, so the header is
                    // rebuilt at c + 7 and later fragments skip 8 bytes.
                    b[c + 7] = (byte)((b[c + 4] & 0xE0) + (b[c + 5] & 31));
                    Parser.ParseSliceHeader(b, c + 7, ref _pendingUnit.SliceType, ref _frameNum);
                    _needsStartCode = true;
                    _payloadOffset = 7;
                }
                else if ((b[c + 5] & 64) == 64)
                {
                    _payloadOffset = 8;
                }
                else
                {
                    _payloadOffset = 8;
                }
            }
            else if (num == 25)
            {
                // The decoding order number after the STAP-B header moves the start to c + 7;
                // unlike STAP-A, every inner NAL gets m unchanged.
                int j = c + 7;
                while (j < c + e)
                {
                    if (j + 2 > c + e)
                    {
                        break;
                    }

                    ushort num4 = (ushort)((uint)b[j + 1] | (uint)(b[j] << 8));
                    j += 2;
                    if (num4 > c + e - j)
                    {
                        break;
                    }

                    byte[] array2 = new byte[num4 + 4];
                    array2[3] = 1;
                    Buffer.BlockCopy(b, j, array2, 4, num4);
                    ProcessNalUnit(array2, 0, array2.Length, m, p, ref s);
                    j += num4;
                }

                return;
            }
        }

        if (_needsStartCode)
        {
            // A start code before the rebuilt header makes a fragmented NAL look like a whole one
            // in the frame.
            _pendingUnit.Segments.Add(new BytePatternSearch.NalSegment(new byte[4] { 0, 0, 0, 1 }, 0, 4));
        }
        _pendingUnit.Segments.Add(new BytePatternSearch.NalSegment(b, c + _payloadOffset, e - _payloadOffset));
        _lastFrameNum = _frameNum;
        if (m)
        {
            EmitFrame(_pendingUnit, p, ref s);
            _pendingUnit.Segments.Clear();
            return;
        }
    }

    /// <summary>
    /// Emits pending segments when no marker arrived; does nothing without segments or parameter
    /// sets.
    /// </summary>
    public void FlushPending(Guid _mediaGuid, ref long duration)
    {
        if (_pendingUnit.Segments.Count < 1 || _pendingUnit.SpecInitData == null)
        {
            return;
        }

        EmitFrame(_pendingUnit, _mediaGuid, ref duration);
        _pendingUnit.Segments.Clear();
    }

    protected RawH264IFrame AttachSpecInitData(RawH264IFrame _frame)
    {
        GopFrameCount = 0L;
        _frame.SpecInitData = SpecInitData;
        return _frame;
    }

    protected RawH264PFrame CheckGopLength(RawH264PFrame _frame)
    {
        if (++GopFrameCount > AppSettings.MaxGovLength)
        {
            throw new ApplicationException("Слишком большой размер GOV (более " + AppSettings.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");
        }

        return _frame;
    }
}
