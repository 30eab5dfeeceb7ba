using System;
using System.Collections.Generic;
using Gardalor;
using Basic.Parsing.ContentLevel.H264;
using Gardalor.Frames.Video;

/// <summary>
/// Keeps per-stream state across calls, so one instance serves one stream and units must be passed
/// in stream order.
/// </summary>
public class H264FrameAssembler
{
    protected IBytesMemoryManager memoryManager;

    public delegate void FrameReadyHandler(RawH264Frame _frame);
    /// <summary>
    /// Invoked synchronously from EmitFrame, so handlers run inside ProcessNalUnit or FlushFrame on
    /// the caller's thread.
    /// </summary>
    public FrameReadyHandler FrameReady;


    protected byte[] SpecInitData;

    protected Gardalor.Frames.RawFrame[] RecentFrames;

    protected long FirstSampleTime;

    protected long LastSampleTime;

    protected long SampleCount;

    protected long GovFrameCount;


    /// <summary>
    /// Splits an Annex B byte stream at each 00 00 01 start code and gives each piece one extra
    /// leading zero, so it starts with 00 00 00 01. For 00 00 01 67 AA 00 00 01 68 BB it returns 00
    /// 00 00 01 67 AA and 00 00 00 01 68 BB. Null or empty input yields an empty list.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] b)
    {
        byte[] c = {
            0,
            0,
            1
        };

        List<byte[]> e = new List<byte[]>(4);

        if (b == null || c == null || b.Length < 1 || c.Length < 1)
        {
            return e;
        }

        {
            int m = ByteArrayUtils.IndexOfSequence(b, c, 0, b.Length);

            int p;

            for (; m >= 0; m = p)
            {

                if (m + c.Length > b.Length)
                {
                    break;
                }

                // The search starts past the current start code, so p is either -1 or greater than
                // m, and the piece runs from m up to the next start code.
                p = ByteArrayUtils.IndexOfSequence(b, c, m + c.Length, b.Length - m - c.Length);

                if (p > 0)
                {
                    byte[] s = new byte[p - m + 1];

                    {
                        s[0] = 0;
                        Buffer.BlockCopy(b, m, s, 1, s.Length - 1);
                        e.Add(s);
                    }

                }
                else
                {
                    // The last unit takes the rest of the input; p is negative here, which ends
                    // the loop.
                    byte[] x = new byte[b.Length - m + 1];
                    x[0] = 0;
                    Buffer.BlockCopy(b, m, x, 1, x.Length - 1);
                    e.Add(x);
                }
            }
        }


        return e;
    }

    #region

    protected bool waitingForKeyFrame = true;

    protected SliceHeaderParser nalParser = new SliceHeaderParser();

    /// <summary>
    /// A separate parser used only to test a new SPS/PPS pair, so a pair that fails leaves
    /// nalParser with the sets it already holds.
    /// </summary>
    protected SliceHeaderParser initValidator = new SliceHeaderParser();

    private FrameBuffer frameBuffer = new FrameBuffer();


    /// <summary>
    /// Gathers the segments of the frame being assembled. SliceType stays -1 until a slice header
    /// is parsed, and EmitFrame will not emit while it is -1.
    /// </summary>
    public class FrameBuffer
    {
        public byte[] SpecInitData;

        public List<ByteArrayUtils.NalSegment> Segments = new List<ByteArrayUtils.NalSegment>();

        public int SliceType = -1;


        public FrameBuffer()
        {
        }


        public FrameBuffer(byte[] b)
        {
            SpecInitData = b;
        }
    }

    #endregion


    public H264FrameAssembler()
    {
        // Every emitted frame's bytes are placed through this memory manager in EmitFrame.
        memoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16777216L, 524288);
        RecentFrames = new Gardalor.Frames.RawFrame[512];
    }


    public void Reset()
    {
        waitingForKeyFrame = true;
        sps = null;
        pps = null;
        SpecInitData = null;
        nalParser = new SliceHeaderParser();
        frameBuffer.Segments.Clear();
    }

    #region

    /// <summary>
    /// Takes the low five bits of the NAL header byte at offset c: 0x65 gives 5, 0x67 gives 7.
    /// </summary>
    protected int GetNalUnitType(byte[] b, int c)
    {
        return (int)(b[c] & 0x1F);
    }

    /// <summary>
    /// The last SPS seen, copied together with its four-byte start code; pps is kept the same way.
    /// </summary>
    private byte[] sps;

    private byte[] pps;

    /// <summary>
    /// Called only once both sps and pps are non-empty.
    /// </summary>
    private void UpdateSpecInitData()
    {

        byte[] b = new byte[sps.Length + pps.Length];

        Buffer.BlockCopy(sps, 0, b, 0, sps.Length);

        Buffer.BlockCopy(pps, 0, b, sps.Length, pps.Length);

        // The joined sets are adopted and nalParser reloaded only when initValidator returns 0 for
        // them; otherwise the previous SpecInitData stays in use.
        if (initValidator.ParseParameterSets(b) == 0)
        {
            SpecInitData = b;

            frameBuffer.SpecInitData = SpecInitData;
            nalParser.ParseParameterSets(SpecInitData);
        }
    }

    protected void EmitFrame(FrameBuffer b, Guid c, ref long e)
    {

        if (b.SliceType == -1)
        {
            Logger.Warn("frameBuffer.NALsliceType == -1");
            return;
        }

        if (b.SpecInitData == null)
        {
            Logger.Warn("frameBuffer.SpecInitData == null");
            return;
        }

        H264_FrameTypes m = SliceHeaderParser.ToFrameType(b.SliceType);

        int p = 0;

        if (m == H264_FrameTypes.I)
        {
            p += b.SpecInitData.Length;
        }

        foreach (var @as in b.Segments)
        {
            p += @as.Length;
        }

        byte[] s = null;

        s = new byte[p];

        {
            int by = 0;

            if (m == H264_FrameTypes.I)
            {
                Buffer.BlockCopy(b.SpecInitData, 0, s, by, b.SpecInitData.Length);
                by += b.SpecInitData.Length;
            }

            foreach (var ev in b.Segments)
            {
                Buffer.BlockCopy(ev.Data, ev.Offset, s, by, ev.Length);
                by += ev.Length;
            }

            RawH264Frame x = null;
            switch (m)
            {
                case H264_FrameTypes.P:
                    if (!waitingForKeyFrame)
                    {
                        RawH264PFrame id = new RawH264PFrame(memoryManager.CreateReferencedBytesFrom(s));
                        x = PreparePFrame(id);
                    }
                    break;

                case H264_FrameTypes.I:

                    RawH264IFrame gd = new RawH264IFrame(memoryManager.CreateReferencedBytesFrom(s));
                    x = PrepareIFrame(gd);
                    waitingForKeyFrame = false;

                    break;

                // B slices, and any type that is not I, P or B, throw instead of being emitted.
                case H264_FrameTypes.B:

                    throw new Exception("Неверный тип КАДРА : тип кадра = B");

                default:
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");

            }

            if (x != null)
            {
                FrameReady.Invoke(x);
            }
        }
    }

    #region

    private int lastFrameNumber;

    private int sliceType;

    /// <summary>
    /// Takes one NAL unit of length e at offset c in b. It must start with a four-byte start code,
    /// so the header byte sits at c + 4. A true m marks the last unit of a frame and triggers
    /// emission. Units shorter than five bytes, or running past the array, are ignored.
    /// </summary>
    public void ProcessNalUnit(byte[] b, int c, int e, bool m, Guid p, ref long s)
    {

        if (b == null || e < 5 || (b.Length - c) < e)
        {
            return;
        }

        // Reset on each call; the packet branches below set these for the segment appended at the
        // end.
        payloadOffset = 0;

        insertStartCode = false;

        int x = GetNalUnitType(b, c + 4);

        // SPS (7) and PPS (8) are stored, never appended. A repeat identical to the stored copy
        // changes nothing.
        if (x == 0x07 || x == 0x08)
        {
            bool @as = false;
            if (x == 0x07)
            {
                if (!ByteArrayUtils.RegionEquals(sps, 0, sps == null ? 0 : sps.Length, b, c, e))
                {
                    sps = new byte[e];
                    Array.Copy(b, c, sps, 0, e);
                    @as = true;
                }
            }
            else
            {
                if (!ByteArrayUtils.RegionEquals(pps, 0, pps == null ? 0 : pps.Length, b, c, e))
                {
                    pps = new byte[e];
                    Array.Copy(b, c, pps, 0, e);
                    @as = true;
                }
            }
            if (@as && sps != null && pps != null && sps.Length > 0 && pps.Length > 0)
            {
                if (SpecInitData == null)
                {

                    UpdateSpecInitData();
                }
                else
                {
                    UpdateSpecInitData();
                }
            }
            return;
        }

        // Until parameter sets are loaded, only STAP-A (24) and STAP-B (25) pass, since they may
        // carry the SPS and PPS.
        if (!nalParser.IsInitialized() && x != 24 && x != 25)
        {
            return;
        }

        // IDR (5) and non-IDR (1) slices are appended whole, start code included, after their
        // header has set SliceType and frameNumber.
        if (x == 5 || x == 1)
        {
            nalParser.ParseSliceHeader(b, c + 4, ref frameBuffer.SliceType, ref frameNumber);
            payloadOffset = 0;
        }
        else
        {
            if (x == 6)
            {
                return;
            }

            if (x == 0x00 || x == 0x02 || x == 0x03 || x == 0x04 || (x >= 0x09 && x <= 0x17))
            {
                Logger.Warn("H.264 Предупреждение: пришел NalUnit с типом = " + x);
                return;
            }

            // FU-A fragment: byte c+4 is the indicator, c+5 is the FU header, and bit 0x80 marks
            // the first fragment.
            if (x == 0x1C)
            {
                if ((b.Length - c) < 6)
                {
                    return;
                }

                if ((b[c + 5] & 0x80) == 0x80)
                {
                    nalParser.ParseSliceHeader(b, c + 5, ref frameBuffer.SliceType, ref frameNumber);
                    payloadOffset = 5;
                    // Rebuilds the original NAL header in place of the FU header, inside the
                    // caller's array. Indicator 0x7C with FU header 0x85 gives 0x60 + 0x05 = 0x65,
                    // an IDR header, and the segment then starts at c+5 behind a new start code.
                    b[c + 5] = (byte)((b[c + 4] & 0xE0) + (b[c + 5] & 0x1F));
                    insertStartCode = true;
                }
                else if ((b[c + 5] & 0x40) == 0x40)
                {
                    // Middle and last fragments skip the indicator and the FU header, so their
                    // bytes follow the previous fragment directly.
                    payloadOffset = 6;
                }
                else
                {
                    payloadOffset = 6;
                }
            }
            else
            {
                // STAP-A: from c+5, each inner unit is a two-byte big-endian size followed by that
                // many bytes, so 00 0A means ten. Each unit is copied behind a new start code and
                // processed recursively.
                if (x == 0x18)
                {
                    int by = c + 5;

                    while (by + 1 < c + e)
                    {
                        ushort @do = (ushort)((ushort)b[by + 1] + (ushort)(b[by] << 8));
                        by += 2;

                        // A size larger than the bytes left stops unpacking rather than reading
                        // past the unit.
                        if (@do > c + e - by)
                        {
                            break;
                        }

                        byte[] ev = new byte[@do + 4];
                        ev[3] = 1;

                        Buffer.BlockCopy(b, by, ev, 4, @do);

                        ProcessNalUnit(ev, 0, ev.Length, m, p, ref s);

                        by += @do;
                    }

                    return;
                }
                else
                if (x == 0x1D)
                {
                    if ((b.Length - c) < 8)
                    {
                        return;
                    }

                    if ((b[c + 5] & 0x80) == 0x80)
                    {
                        nalParser.ParseSliceHeader(b, c + 7, ref frameBuffer.SliceType, ref frameNumber);
                        b[c + 7] = (byte)((b[c + 4] & 0xE0) + (b[c + 5] & 0x1F));
                        insertStartCode = true;
                        payloadOffset = 7;
                    }
                    else if ((b[c + 5] & 0x40) == 0x40)
                    {
                        payloadOffset = 8;
                    }
                    else
                    {
                        payloadOffset = 8;
                    }
                }
                else
                {
                    // STAP-B: a two-byte decoding order number at c+5 comes before the first size
                    // field, so unpacking starts at c+7.
                    if (x == 0x19)
                    {
                        int gd = c + 7;

                        while (gd + 1 < c + e)
                        {
                            ushort id = (ushort)((ushort)b[gd + 1] + (ushort)(b[gd] << 8));
                            gd += 2;

                            if (id > c + e - gd)
                            {
                                break;
                            }

                            byte[] @if = new byte[id + 4];
                            @if[3] = 1;

                            Buffer.BlockCopy(b, gd, @if, 4, id);

                            ProcessNalUnit(@if, 0, @if.Length, m, p, ref s);

                            gd += id;
                        }

                        return;
                    }
                }
            }
        }

        // Set only for the first fragment of FU-A or FU-B, whose own bytes carry no start code.
        if (insertStartCode)
        {
            frameBuffer.Segments.Add(new ByteArrayUtils.NalSegment(new byte[]{0,0,0,1}, 0, 4));
        }

        // EmitFrame later reads this segment back through its Data, Offset and Length.
        frameBuffer.Segments.Add(new ByteArrayUtils.NalSegment(b, c + payloadOffset, e - payloadOffset));
        lastFrameNumber = frameNumber;

        // The end-of-frame flag emits the buffer and clears its segments; SliceType is left as it
        // is.
        if (m)
        {
            EmitFrame(frameBuffer, p, ref s);
            frameBuffer.Segments.Clear();
        }
    }

    #endregion

    #region

    private int payloadOffset;

    private bool insertStartCode;

    private int frameNumber;

    #endregion

    /// <summary>
    /// Emits the buffered segments without waiting for the end-of-frame flag. Does nothing when the
    /// buffer is empty or no parameter sets are known.
    /// </summary>
    public void FlushFrame(Guid b, ref long c)
    {
        if (frameBuffer.Segments.Count < 1 || frameBuffer.SpecInitData == null)
        {
            return;
        }

        EmitFrame(frameBuffer, b, ref c);
        frameBuffer.Segments.Clear();
    }

    /// <summary>
    /// Restarts the P-frame count and attaches the current parameter sets to the key frame.
    /// </summary>
    protected RawH264IFrame PrepareIFrame(RawH264IFrame b)
    {
        GovFrameCount = 0L;

        b.SpecInitData = SpecInitData;

        return (b);
    }

    protected RawH264PFrame PreparePFrame(RawH264PFrame b)
    {
        GovFrameCount = ++GovFrameCount;

        if (GovFrameCount > H264Limits.MaxGovLength)
        {
            throw new ApplicationException("Слишком большой размер GOV (более " + H264Limits.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");
        }

        return (b);
    }

    #endregion


}
