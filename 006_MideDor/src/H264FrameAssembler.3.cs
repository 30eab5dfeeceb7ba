using System;
using System.Collections.Generic;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;
using Gardalor;

public class H264FrameAssembler
{
    protected IBytesMemoryManager MemoryManager;

    public FrameHandler FrameReady;

    protected byte[] SpecInitData;

    protected Gardalor.Frames.RawFrame[] FramePool;

    protected long ReceivedBytes;

    protected long ProcessedBytes;

    protected long ProcessedFrames;

    protected long GovFrameCount;

    /// <summary>
    /// The whole received unit, prefix included. It is compared byte by byte against each new SPS
    /// to detect a change.
    /// </summary>
    private byte[] _sps;

    private byte[] _pps;

    /// <summary>
    /// Count of leading bytes of the current unit skipped when it is appended as a segment. It is
    /// reset to 0 at the start of every valid call.
    /// </summary>
    private int _payloadOffset;

    /// <summary>
    /// Set for the first fragment of an FU-A or FU-B, whose rebuilt header has no prefix, so a 00
    /// 00 00 01 segment is added before it.
    /// </summary>
    private bool _insertStartCode;

    private int _frameNumber;

    /// <summary>
    /// Cuts data at each 00 00 01 start code. Example: 00 00 01 67 AA 00 00 01 68 BB gives 00 00 00
    /// 01 67 AA and 00 00 00 01 68 BB. Bytes before the first start code are dropped.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] data)
    {
        byte[] array = new byte[]
        {
            0,
            0,
            1
        };
        List<byte[]> list = new List<byte[]>(4);
        // Null or empty input returns an empty list.
        bool flag = data == null || array == null || data.Length < 1 || array.Length < 1;
        List<byte[]> result;
        if (flag)
        {
            result = list;
        }
        else
        {
            int num = ByteSearch.IndexOf2(data, array, 0, data.Length);
            while (num >= 0)
            {
                bool flag2 = num + array.Length > data.Length;
                if (flag2)
                {
                    break;
                }
                // The search resumes just past the current start code, so any hit is at least 3
                // and the "> 0" test means "found".
                int num2 = ByteSearch.IndexOf2(data, array, num + array.Length, data.Length - num - array.Length);
                bool flag3 = num2 > 0;
                if (flag3)
                {
                    // The extra leading zero turns the 3-byte start code into 00 00 00 01. With
                    // 4-byte start codes in the input, the zero before the next 00 00 01 stays at
                    // the end of this unit.
                    byte[] array2 = new byte[num2 - num + 1];
                    array2[0] = 0;
                    Buffer.BlockCopy(data, num, array2, 1, array2.Length - 1);
                    list.Add(array2);
                }
                else
                {
                    // The last unit runs to the end of data.
                    byte[] array3 = new byte[data.Length - num + 1];
                    array3[0] = 0;
                    Buffer.BlockCopy(data, num, array3, 1, array3.Length - 1);
                    list.Add(array3);
                }
                num = num2;
            }
            result = list;
        }
        return result;
    }

    protected bool AwaitingKeyFrame = true;

    protected SliceHeaderParser SliceParser = new SliceHeaderParser();

    /// <summary>
    /// Used only to check a new SPS+PPS pair. SliceParser is given the pair only after this parser
    /// returns 0 for it.
    /// </summary>
    protected SliceHeaderParser SpecInitParser = new SliceHeaderParser();

    private H264FrameAssembler.FrameBuffer _frameBuffer = new H264FrameAssembler.FrameBuffer();

    public H264FrameAssembler()
    {
        this.MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
        this.FramePool = new RawFrame[512];
    }

    /// <summary>
    /// Forces a fresh SPS/PPS pair and a new key frame. SliceParser is replaced, but
    /// SpecInitParser, GovFrameCount and the frame buffer's SpecInitData and NalSliceType keep
    /// their values.
    /// </summary>
    public void Reset()
    {
        this.AwaitingKeyFrame = true;
        this._sps = null;
        this._pps = null;
        this.SpecInitData = null;
        this.SliceParser = new SliceHeaderParser();
        this._frameBuffer.Segments.Clear();
    }

    /// <summary>
    /// Low five bits of the NAL header byte. For example 0x65 gives 5 (IDR slice), 0x67 gives 7
    /// (SPS) and 0x7C gives 28 (FU-A).
    /// </summary>
    protected int GetNalUnitType(byte[] data, int offset)
    {
        return (int)(data[offset] & 31);
    }

    /// <summary>
    /// Requires both _sps and _pps to be non-null. If the parser does not return 0 for the joined
    /// bytes, the previous SpecInitData stays in use.
    /// </summary>
    private void UpdateSpecInitData()
    {
        byte[] array = new byte[this._sps.Length + this._pps.Length];
        Buffer.BlockCopy(this._sps, 0, array, 0, this._sps.Length);
        Buffer.BlockCopy(this._pps, 0, array, this._sps.Length, this._pps.Length);
        bool flag = this.SpecInitParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(array) == 0;
        if (flag)
        {
            this.SpecInitData = array;
            this._frameBuffer.SpecInitData = this.SpecInitData;
            this.SliceParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(this.SpecInitData);
        }
    }

    /// <summary>
    /// Does not clear the segments; both callers do that afterwards.
    /// </summary>
    protected void EmitFrame(H264FrameAssembler.FrameBuffer frameBuffer, Guid id, ref long value)
    {
        // -1 means no slice header has been parsed into this buffer yet. The value is not reset
        // after emission, so a later frame can reuse the type of the previous one.
        bool flag = frameBuffer.NalSliceType == -1;
        if (flag)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
        }
        else
        {
            bool flag2 = frameBuffer.SpecInitData == null;
            if (flag2)
            {
                Logger.Log("frameBuffer.SpecInitData == null");
            }
            else
            {
                H264_FrameTypes h264_FrameTypes = SliceHeaderParser.ToFrameType(frameBuffer.NalSliceType);
                int num = 0;
                bool flag3 = h264_FrameTypes == H264_FrameTypes.I;
                if (flag3)
                {
                    num += frameBuffer.SpecInitData.Length;
                }
                foreach (ByteSearch.ByteSegment segment in frameBuffer.Segments)
                {
                    num += segment._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
                }
                byte[] array = new byte[num];
                int num2 = 0;
                bool flag4 = h264_FrameTypes == H264_FrameTypes.I;
                if (flag4)
                {
                    Buffer.BlockCopy(frameBuffer.SpecInitData, 0, array, num2, frameBuffer.SpecInitData.Length);
                    num2 += frameBuffer.SpecInitData.Length;
                }
                foreach (ByteSearch.ByteSegment segment2 in frameBuffer.Segments)
                {
                    Buffer.BlockCopy(segment2._YZUBn4S0DM4OZ6wkyQml7DAkbDd, segment2._e4cH66Dq9j5XKIJ3eUu5vDotU5g, array, num2, segment2._3Bm9LWcckCNLB2SRyyIqGo8Twxc);
                    num2 += segment2._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
                }
                RawH264Frame rawFrame = null;
                switch (h264_FrameTypes)
                {
                    case H264_FrameTypes.I:
                    {
                        RawH264IFrame frame = new RawH264IFrame(this.MemoryManager.CreateReferencedBytesFrom(array));
                        rawFrame = this.PrepareKeyFrame(frame);
                        this.AwaitingKeyFrame = false;
                        break;
                    }
                    case H264_FrameTypes.P:
                    {
                        bool awaitingKeyFrame = this.AwaitingKeyFrame;
                        if (!awaitingKeyFrame)
                        {
                            RawH264PFrame frame2 = new RawH264PFrame(this.MemoryManager.CreateReferencedBytesFrom(array));
                            rawFrame = this.IncrementGovCount(frame2);
                        }
                        break;
                    }
                    // The exception propagates out of ProcessNalUnit, whose finally block still
                    // clears the segments.
                    case H264_FrameTypes.B:
                        throw new Exception("Неверный тип КАДРА : тип кадра = B");
                    default:
                        throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
                }
                bool flag5 = rawFrame != null;
                if (flag5)
                {
                    this.FrameReady(rawFrame);
                }
            }
        }
    }

    /// <summary>
    /// data[offset] starts a unit of length bytes: 4 prefix bytes, then the NAL header at offset+4.
    /// Frame-ending units trigger EmitFrame. Note that the FU paths write into data in place.
    /// </summary>
    public void ProcessNalUnit(byte[] data, int offset, int length, bool endOfFrame, Guid id, ref long value)
    {
        bool flag;
        if (data != null)
        {
            // At least 5 bytes (prefix plus header) must be present within data, otherwise the
            // call does nothing.
            flag = (length >= 5 && data.Length - offset >= length);
        }
        else
        {
            flag = false;
        }
        if (flag)
        {
            this._payloadOffset = 0;
            this._insertStartCode = false;
            int num = this.GetNalUnitType(data, offset + 4);
            bool flag2 = num == 7 || num == 8;
            if (flag2)
            {
                bool flag3 = false;
                bool flag4 = num == 7;
                if (flag4)
                {
                    // A null cache is compared as a zero-length range. The SPS is copied only when
                    // its bytes differ from the cached ones.
                    bool flag5 = !ByteSearch.RangeEquals(this._sps, 0, (this._sps == null) ? 0 : this._sps.Length, data, offset, length);
                    if (flag5)
                    {
                        this._sps = new byte[length];
                        Array.Copy(data, offset, this._sps, 0, length);
                        flag3 = true;
                    }
                }
                else
                {
                    bool flag6 = !ByteSearch.RangeEquals(this._pps, 0, (this._pps == null) ? 0 : this._pps.Length, data, offset, length);
                    if (flag6)
                    {
                        this._pps = new byte[length];
                        Array.Copy(data, offset, this._pps, 0, length);
                        flag3 = true;
                    }
                }
                // SpecInitData is rebuilt only when a parameter set changed and both are present
                // and non-empty.
                bool flag7 = flag3 && this._sps != null && this._pps != null && this._sps.Length != 0 && this._pps.Length != 0;
                if (flag7)
                {
                    bool flag8 = this.SpecInitData == null;
                    if (flag8)
                    {
                        this.UpdateSpecInitData();
                    }
                    else
                    {
                        this.UpdateSpecInitData();
                    }
                }
            }
            else
            {
                // Apart from STAP-A and STAP-B, units are dropped unless
                // SliceParser._CcUAIluhYRS0RSlkR1mnyiXARhP() returns true. SPS and PPS were
                // already handled above this check.
                bool flag9 = !this.SliceParser._CcUAIluhYRS0RSlkR1mnyiXARhP() && num != 24 && num != 25;
                if (!flag9)
                {
                    bool flag10 = num == 5 || num == 1;
                    if (flag10)
                    {
                        // A single slice: its header fills NalSliceType and _frameNumber, and the
                        // whole unit, prefix included, becomes one segment.
                        this.SliceParser._c2delvl2oIYzaJ7zpij8m50rukJ(data, offset + 4, ref this._frameBuffer.NalSliceType, ref this._frameNumber);
                        this._payloadOffset = 0;
                    }
                    else
                    {
                        bool flag11 = num == 6;
                        if (flag11)
                        {
                            return;
                        }
                        // Types 0, 2–4 and 9–23 are logged and not added to the frame.
                        bool flag12 = num == 0 || num == 2 || num == 3 || num == 4 || (num >= 9 && num <= 23);
                        if (flag12)
                        {
                            Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + num);
                            return;
                        }
                        bool flag13 = num == 28;
                        if (flag13)
                        {
                            bool flag14 = data.Length - offset < 6;
                            if (flag14)
                            {
                                return;
                            }
                            // FU-A start fragment. The byte at offset+5 is rewritten into the
                            // original NAL header, taking F/NRI from the indicator and the type
                            // from the FU header. For example, 0x7C and 0x85 give 0x60 + 5 = 0x65.
                            // The segment then starts at that rebuilt byte.
                            bool flag15 = (data[offset + 5] & 128) == 128;
                            if (flag15)
                            {
                                this.SliceParser._c2delvl2oIYzaJ7zpij8m50rukJ(data, offset + 5, ref this._frameBuffer.NalSliceType, ref this._frameNumber);
                                this._payloadOffset = 5;
                                data[offset + 5] = (byte)((int)(data[offset + 4] & 224) + (int)(data[offset + 5] & 31));
                                this._insertStartCode = true;
                            }
                            else
                            {
                                // Middle and end fragments both skip the prefix, indicator and FU
                                // header (6 bytes) and append only raw payload.
                                bool flag16 = (data[offset + 5] & 64) == 64;
                                if (flag16)
                                {
                                    this._payloadOffset = 6;
                                }
                                else
                                {
                                    this._payloadOffset = 6;
                                }
                            }
                        }
                        else
                        {
                            bool flag17 = num == 24;
                            if (flag17)
                            {
                                // STAP-A: after the indicator at offset+4, each inner unit is a
                                // 16-bit big-endian size followed by that many bytes. For example,
                                // 00 0A means 10 bytes. Parsing stops at the first size that runs
                                // past offset+length.
                                int i = offset + 5;
                                while (i + 2 <= offset + length)
                                {
                                    ushort num3 = (ushort)((int)data[i + 1] | (int)data[i] << 8);
                                    i += 2;
                                    bool flag18 = (int)num3 > offset + length - i;
                                    if (flag18)
                                    {
                                        break;
                                    }
                                    byte[] array = new byte[(int)num3 + 4];
                                    array[3] = 1;
                                    Buffer.BlockCopy(data, i, array, 4, (int)num3);
                                    // Each inner unit gets a fresh 00 00 00 01 prefix and is
                                    // processed recursively with the caller's endOfFrame flag.
                                    this.ProcessNalUnit(array, 0, array.Length, endOfFrame, id, ref value);
                                    i += (int)num3;
                                }
                                return;
                            }
                            bool flag19 = num == 29;
                            if (flag19)
                            {
                                // FU-B needs prefix, indicator, FU header and a 2-byte DON, which
                                // is 8 bytes before the payload.
                                bool flag20 = data.Length - offset < 8;
                                if (flag20)
                                {
                                    return;
                                }
                                bool flag21 = (data[offset + 5] & 128) == 128;
                                if (flag21)
                                {
                                    this.SliceParser._c2delvl2oIYzaJ7zpij8m50rukJ(data, offset + 7, ref this._frameBuffer.NalSliceType, ref this._frameNumber);
                                    // The rebuilt header overwrites the last DON byte at offset+7,
                                    // so the segment from offset+7 begins with the original NAL
                                    // header.
                                    data[offset + 7] = (byte)((int)(data[offset + 4] & 224) + (int)(data[offset + 5] & 31));
                                    this._insertStartCode = true;
                                    this._payloadOffset = 7;
                                }
                                else
                                {
                                    bool flag22 = (data[offset + 5] & 64) == 64;
                                    if (flag22)
                                    {
                                        this._payloadOffset = 8;
                                    }
                                    else
                                    {
                                        this._payloadOffset = 8;
                                    }
                                }
                            }
                            else
                            {
                                bool flag23 = num == 25;
                                if (flag23)
                                {
                                    // STAP-B: the 2-byte DON after the indicator is skipped before
                                    // the size-prefixed units, which are handled as in STAP-A.
                                    int i = offset + 7;
                                    while (i + 2 <= offset + length)
                                    {
                                        ushort num4 = (ushort)((int)data[i + 1] | (int)data[i] << 8);
                                        i += 2;
                                        bool flag24 = (int)num4 > offset + length - i;
                                        if (flag24)
                                        {
                                            break;
                                        }
                                        byte[] array2 = new byte[(int)num4 + 4];
                                        array2[3] = 1;
                                        Buffer.BlockCopy(data, i, array2, 4, (int)num4);
                                        this.ProcessNalUnit(array2, 0, array2.Length, endOfFrame, id, ref value);
                                        i += (int)num4;
                                    }
                                    return;
                                }
                            }
                        }
                    }
                    bool insertStartCode = this._insertStartCode;
                    if (insertStartCode)
                    {
                        this._frameBuffer.Segments.Add(new ByteSearch.ByteSegment(new byte[]
                        {
                            0,
                            0,
                            0,
                            1
                        }, 0, 4));
                    }
                    // Any other type that passed the check above (for example 26, 27, 30 or 31) is
                    // appended whole with payload offset 0.
                    this._frameBuffer.Segments.Add(new ByteSearch.ByteSegment(data, offset + this._payloadOffset, length - this._payloadOffset));
                    bool flag25 = endOfFrame;
                    if (flag25)
                    {
                        // The finally block empties the buffer even when EmitFrame throws, so the
                        // next frame starts clean.
                        try
                        {
                            this.EmitFrame(this._frameBuffer, id, ref value);
                        }
                        finally
                        {
                            this._frameBuffer.Segments.Clear();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Emits pending segments when no unit carried endOfFrame. If SpecInitData has not been set on
    /// the buffer yet, the segments stay queued.
    /// </summary>
    public void FlushFrame(Guid id, ref long value)
    {
        bool flag = this._frameBuffer.Segments.Count >= 1;
        if (flag)
        {
            bool flag2 = this._frameBuffer.SpecInitData != null;
            if (flag2)
            {
                this.EmitFrame(this._frameBuffer, id, ref value);
                this._frameBuffer.Segments.Clear();
            }
        }
    }

    /// <summary>
    /// Starts a new GOP count and attaches the current SPS/PPS bytes to the key frame.
    /// </summary>
    protected RawH264IFrame PrepareKeyFrame(RawH264IFrame frame)
    {
        this.GovFrameCount = 0L;
        frame.SpecInitData = this.SpecInitData;
        return frame;
    }

    protected RawH264PFrame IncrementGovCount(RawH264PFrame frame)
    {
        long num = this.GovFrameCount += 1L;
        bool flag = num > (long)CameraSettings.MaxGovSize;
        if (flag)
        {
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }
        return frame;
    }

    /// <summary>
    /// Per-frame accumulation state shared across ProcessNalUnit calls. SpecInitData is set by
    /// UpdateSpecInitData and read by EmitFrame and FlushFrame.
    /// </summary>
    public class FrameBuffer
    {
        public byte[] SpecInitData;

        public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();

        /// <summary>
        /// Slice type from the most recently parsed slice header. EmitFrame maps it to I, P or B.
        /// </summary>
        public int NalSliceType = -1;

        public FrameBuffer()
        {
        }

        public FrameBuffer(byte[] specInitData)
        {
            this.SpecInitData = specInitData;
        }
    }

    public delegate void FrameHandler(RawH264Frame frame);
}
