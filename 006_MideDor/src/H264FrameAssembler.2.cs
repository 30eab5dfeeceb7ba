using System;
using System.Collections.Generic;
using System.Linq;
using Basic.Parsing.ContentLevel.H264;
using Gardalor;
using Gardalor.Frames.Hardware;
using Gardalor.Frames.Video;

public class H264FrameAssembler {
    protected IBytesMemoryManager MemoryManager;
    public FrameReadyHandler FrameReady;
    protected byte[] SpecInitData;
    protected Gardalor.Frames.RawFrame[] FramePool;
    protected long LastTimestamp;
    protected long ByteCounter;
    protected long FrameCounter;
    protected long GopFrameCount;
    private int previousFrameNumber;
    private int sliceType;
    private byte[] sps;
    private byte[] pps;
    private int payloadOffset;
    private bool insertStartCode;
    private int frameNumber;

    public class FrameBuffer
    {
        public byte[] SpecInitData;

        public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();

        /// <summary>
        /// -1 means no slice header has been parsed into this buffer yet, and EmitFrame refuses to
        /// emit such a buffer.
        /// </summary>
        public int SliceType = -1;

        public FrameBuffer()
        {
        }

        public FrameBuffer(byte[] b)
        {
            SpecInitData = b;
        }
    }

    /// <summary>
    /// Cuts an Annex B stream at every 00 00 01 start code and returns each unit prefixed with the
    /// four-byte 00 00 00 01 code. For example, 00 00 01 67 AA 00 00 01 68 BB yields 00 00 00 01 67
    /// AA and 00 00 00 01 68 BB, and the last unit runs to the end of the input.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] b)
    {
        byte[] c = new byte[3] { 0, 0, 1 };
        List<byte[]> e = new List<byte[]>(4);
        if (b == null || c == null || b.Length < 1 || c.Length < 1)
        {
            return e;
        }
        int f = ByteSearch.IndexOf2(b, c, 0, b.Length);
        while (f >= 0)
        {
            if (f + c.Length > b.Length)
            {
                break;
            }
            int m = ByteSearch.IndexOf2(b, c, f + c.Length, b.Length - f - c.Length);
            if (m > 0)
            {
                // The extra byte holds the leading zero, and the copied bytes run from this start
                // code up to just before the next one.
                byte[] p = new byte[m - f + 1];
                p[0] = 0;
                Buffer.BlockCopy(b, f, p, 1, p.Length - 1);
                e.Add(p);
            }
            else
            {
                byte[] s = new byte[b.Length - f + 1];
                s[0] = 0;
                Buffer.BlockCopy(b, f, s, 1, s.Length - 1);
                e.Add(s);
            }
            f = m;
        }
        return e;
    }

    public H264FrameAssembler()
    {
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
        FramePool = new Gardalor.Frames.RawFrame[512];
    }

    protected bool awaitingKeyFrame = true;

    protected SliceHeaderParser SliceParser = new SliceHeaderParser();

    /// <summary>
    /// Only used to validate candidate SPS+PPS bytes, so SliceParser is fed parameter sets only
    /// after they parse with result 0.
    /// </summary>
    protected SliceHeaderParser parameterSetParser = new SliceHeaderParser();

    private FrameBuffer currentFrame = new FrameBuffer();

    public void ResetState()
    {
        awaitingKeyFrame = true;
        sps = null;
        pps = null;
        SpecInitData = null;
        SliceParser = new SliceHeaderParser();
    }

    /// <summary>
    /// The low five bits of the NAL header byte are nal_unit_type, e.g. 0x65 &amp; 31 = 5 (IDR
    /// slice).
    /// </summary>
    protected int GetNalType(byte[] b, int c)
    {
        return b[c] & 31;
    }

    /// <summary>
    /// Requires both sps and pps to be non-null. The stored units keep their own start codes, so
    /// the result is SPS then PPS, each prefixed by 00 00 00 01, ready to place in front of I-frame
    /// data.
    /// </summary>
    private void BuildSpecInitData()
    {
        byte[] b = new byte[sps.Length + pps.Length];
        Buffer.BlockCopy(sps, 0, b, 0, sps.Length);
        Buffer.BlockCopy(pps, 0, b, sps.Length, pps.Length);
        if (parameterSetParser.ParseParameterSets(b) == 0)
        {
            SpecInitData = b;
            currentFrame.SpecInitData = SpecInitData;
            SliceParser.ParseParameterSets(SpecInitData);
        }
    }

    /// <summary>
    /// Emission needs both a parsed slice type and parameter sets. Otherwise the frame is logged
    /// and skipped, and the caller still clears its segments.
    /// </summary>
    protected void EmitFrame(FrameBuffer b, Guid c, ref long e)
    {
        if (b.SliceType == -1)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }
        if (b.SpecInitData == null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }
        H264_FrameTypes f = SliceHeaderParser.ToFrameType(b.SliceType);
        int m = 0;
        if (f == H264_FrameTypes.I)
        {
            m += b.SpecInitData.Length;
        }
        foreach (ByteSearch.ByteSegment item in b.Segments)
        {
            m += item.Count;
        }
        byte[] p = null;
        p = new byte[m];
        int y = 0;
        if (f == H264_FrameTypes.I)
        {
            Buffer.BlockCopy(b.SpecInitData, 0, p, y, b.SpecInitData.Length);
            y += b.SpecInitData.Length;
        }
        foreach (ByteSearch.ByteSegment by in b.Segments)
        {
            Buffer.BlockCopy(by.Data, by.Offset, p, y, by.Count);
            y += by.Count;
        }
        RawH264Frame s = null;
        switch (f)
        {
            case H264_FrameTypes.P:
                if (!awaitingKeyFrame)
                {
                    RawH264PFrame ev = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(p));
                    s = PreparePFrame(ev);
                }
                break;
            case H264_FrameTypes.I:
                RawH264IFrame @do = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(p));
                s = PrepareIFrame(@do);
                awaitingKeyFrame = false;
                break;
            case H264_FrameTypes.B:
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }
        if (s != null)
        {
            FrameReady(s);
        }
    }

    /// <summary>
    /// Expects b[c..c+e) to hold a four-byte start code followed by the NAL header at c+4. When f
    /// is true the unit completes a frame and the buffered frame is emitted and cleared.
    /// </summary>
    public void ProcessNalUnit(byte[] b, int c, int e, bool f, Guid m, ref long p)
    {
        // At least the start code plus one header byte must be present, and the range must fit
        // inside the array.
        if (b == null || e < 5 || b.Length - c < e)
        {
            return;
        }
        payloadOffset = 0;
        insertStartCode = false;
        int s = GetNalType(b, c + 4);
        if (s == 7 || s == 8)
        {
            bool x = false;
            if (s == 7)
            {
                // A repeated, unchanged SPS or PPS does not trigger a rebuild. A changed one is
                // copied whole, including its start code.
                if (!ByteSearch.RangeEquals(sps, 0, (sps == null) ? 0 : sps.Length, b, c, e))
                {
                    sps = new byte[e];
                    Array.Copy(b, c, sps, 0, e);
                    x = true;
                }
            }
            else if (!ByteSearch.RangeEquals(pps, 0, (pps == null) ? 0 : pps.Length, b, c, e))
            {
                pps = new byte[e];
                Array.Copy(b, c, pps, 0, e);
                x = true;
            }
            if (x && sps != null && pps != null && sps.Length != 0 && pps.Length != 0)
            {
                if (SpecInitData == null)
                {
                    BuildSpecInitData();
                }
                else
                {
                    BuildSpecInitData();
                }
            }
            return;
        }
        // Until parameter sets have been accepted, slices cannot be parsed, so everything except
        // the aggregation packets, which may carry SPS/PPS, is dropped.
        if (!SliceParser.IsReady() && s != 24 && s != 25)
        {
            return;
        }
        int t = 1;
        // Plain non-IDR (1) and IDR (5) slices are appended whole, including their start code, so
        // no extra start code is inserted.
        if (s == 5 || s == 1)
        {
            t = SliceParser.ParseSliceHeader(b, c + 4, out currentFrame.SliceType, out frameNumber);
            payloadOffset = 0;
        }
        else
        {
            if (s == 6)
            {
                return;
            }
            // Types outside those this method reassembles are logged and dropped, as is SEI (6)
            // above.
            if (s == 0 || s == 2 || s == 3 || s == 4 || (s >= 9 && s <= 23))
            {
                Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + s);
                return;
            }
            // FU-A: indicator at c+4, FU header at c+5. For the start fragment the header byte is
            // overwritten in the caller's buffer with a rebuilt NAL header, and the segment begins
            // there behind a new start code.
            if (s == 28)
            {
                if (b.Length - c < 6)
                {
                    return;
                }
                if ((b[c + 5] & 0x80) == 128)
                {
                    t = SliceParser.ParseSliceHeader(b, c + 5, out currentFrame.SliceType, out frameNumber);
                    payloadOffset = 5;
                    // Keeps F and NRI from the indicator and the type from the FU header, e.g.
                    // indicator 0x7C and header 0x85 give 0x60 + 0x05 = 0x65.
                    b[c + 5] = (byte)((b[c + 4] & 0xE0) + (b[c + 5] & 0x1F));
                    insertStartCode = true;
                }
                else if ((b[c + 5] & 0x40) == 64)
                {
                    // Middle and end fragments skip indicator and FU header and are appended
                    // without a start code, so they continue the NAL begun by the start fragment.
                    payloadOffset = 6;
                }
                else
                {
                    payloadOffset = 6;
                }
            }
            else
            {
                // STAP-A: after the header each entry is a 16-bit big-endian size then a NAL unit.
                // For example, 00 0A gives size 10 and a 14-byte buffer 00 00 00 01 plus the unit,
                // which is re-entered recursively with the same f flag.
                if (s == 24)
                {
                    int y = c + 5;
                    while (y < c + e)
                    {
                        if (y + 2 > c + e)
                        {
                            break;
                        }
                        ushort @as = (ushort)(b[y + 1] | (b[y] << 8));
                        y += 2;
                        // Stops at a size that would run past the end of the packet, keeping
                        // entries already processed.
                        if (@as > c + e - y)
                        {
                            break;
                        }
                        byte[] by = new byte[@as + 4];
                        by[3] = 1;
                        Buffer.BlockCopy(b, y, by, 4, @as);
                        ProcessNalUnit(by, 0, by.Length, f, m, ref p);
                        y += @as;
                    }
                    return;
                }
                // FU-B is handled like FU-A except that a 16-bit DON follows the FU header, so the
                // rebuilt header sits at c+7 and continuation payloads start at c+8.
                if (s == 29)
                {
                    if (b.Length - c < 8)
                    {
                        return;
                    }
                    if ((b[c + 5] & 0x80) == 128)
                    {
                        t = SliceParser.ParseSliceHeader(b, c + 7, out currentFrame.SliceType, out frameNumber);
                        b[c + 7] = (byte)((b[c + 4] & 0xE0) + (b[c + 5] & 0x1F));
                        insertStartCode = true;
                        payloadOffset = 7;
                    }
                    else if ((b[c + 5] & 0x40) == 64)
                    {
                        payloadOffset = 8;
                    }
                    else
                    {
                        payloadOffset = 8;
                    }
                }
                else if (s == 25)
                {
                    // STAP-B carries a 16-bit DON after the header, so entries start two bytes
                    // later than in STAP-A.
                    int @do = c + 7;
                    while (@do < c + e)
                    {
                        if (@do + 2 > c + e)
                        {
                            break;
                        }
                        ushort ev = (ushort)(b[@do + 1] | (b[@do] << 8));
                        @do += 2;
                        if (ev > c + e - @do)
                        {
                            break;
                        }
                        byte[] gd = new byte[ev + 4];
                        gd[3] = 1;
                        Buffer.BlockCopy(b, @do, gd, 4, ev);
                        ProcessNalUnit(gd, 0, gd.Length, f, m, ref p);
                        @do += ev;
                    }
                    return;
                }
            }
        }
        if (insertStartCode)
        {
            currentFrame.Segments.Add(new ByteSearch.ByteSegment(new byte[4] { 0, 0, 0, 1 }, 0, 4));
        }
        // The segment skips payloadOffset bytes. For an FU-A start this begins at the rebuilt
        // header, and for continuations it begins at the raw payload.
        currentFrame.Segments.Add(new ByteSearch.ByteSegment(b, c + payloadOffset, e - payloadOffset));
        previousFrameNumber = frameNumber;
        if (f)
        {
            EmitFrame(currentFrame, m, ref p);
            currentFrame.Segments.Clear();
        }
    }

    /// <summary>
    /// Emits a partially collected frame, for example at end of stream, but only if parameter sets
    /// had been attached to it.
    /// </summary>
    public void Flush(Guid b, ref long c)
    {
        if (currentFrame.Segments.Count >= 1 && currentFrame.SpecInitData != null)
        {
            EmitFrame(currentFrame, b, ref c);
            currentFrame.Segments.Clear();
        }
    }

    /// <summary>
    /// Starts a new GOP count and attaches the current parameter sets to the frame.
    /// </summary>
    protected RawH264IFrame PrepareIFrame(RawH264IFrame b)
    {
        GopFrameCount = 0L;
        b.SpecInitData = SpecInitData;
        return b;
    }

    protected RawH264PFrame PreparePFrame(RawH264PFrame b)
    {
        GopFrameCount++;
        if (GopFrameCount > CameraSettings.MaxGovSize)
        {
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }
        return b;
    }

    public delegate void FrameReadyHandler(RawH264Frame _frame);
}
