using System;
using System.Collections.Generic;
using System.Linq;




using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

using Newtonsoft.Json;

using Basic.Parsing.ContentLevel.H264;

/// <summary>
/// All parsing state lives in instance fields, so one instance handles one stream's packets in
/// arrival order.
/// </summary>
public class H264RtpDepacketizer
{
    protected IBytesMemoryManager memoryManager;

    public delegate void FrameReceivedHandler(RawH264Frame _frame);
    
    public FrameReceivedHandler FrameReceived;

    /// <summary>
    /// Holds the pieces of one frame between emissions: the parameter-set bytes in force while it
    /// was filled and the payload segments in arrival order.
    /// </summary>
    public class FrameBuffer
    {
        public byte[] specInitData;

        public List<ByteSearch.ByteSegment> segments = new List<ByteSearch.ByteSegment>();

        /// <summary>
        /// -1 means no slice header has been parsed yet, and EmitFrame logs and drops such a
        /// buffer; ParseSliceHeader sets it through a ref.
        /// </summary>
        public int NalSliceType = -1;

        public FrameBuffer()
        {
        }

        public FrameBuffer(byte[] b)
        {
            this.specInitData = b;
        }
    }

    protected bool awaitingKeyFrame = true;

    /// <summary>
    /// SPS followed by PPS, each with its four leading bytes, adopted only after checkParser
    /// accepts the pair.
    /// </summary>
    protected byte[] specInitData;

    protected RawFrame[] rawFrames;

    protected SliceHeaderParser parameterSets = new SliceHeaderParser();

    /// <summary>
    /// Parses each new SPS/PPS pair first, so parameterSets is re-parsed only with a pair that
    /// returned 0.
    /// </summary>
    protected SliceHeaderParser checkParser = new SliceHeaderParser();

    protected long firstTimestamp;

    protected long lastTimestamp;

    protected long timestampOffset;

    protected long govFrameCount;

    private int lastFrameNum;

    private int nalSliceType;

    /// <summary>
    /// Last SPS seen, four leading bytes included; a repeat that compares equal byte for byte
    /// changes nothing.
    /// </summary>
    private byte[] sps;

    private byte[] pps;

    /// <summary>
    /// Leading bytes of the current unit left out of its segment: 0 for whole slices, 5 or 7 for a
    /// first fragment, 6 or 8 for later fragments.
    /// </summary>
    private int payloadOffset;

    /// <summary>
    /// Set for a first fragment, whose rebuilt payload has no prefix of its own, so a 00 00 00 01
    /// segment goes in front of it.
    /// </summary>
    private bool needsStartCode;

    private int frameNum;
    
    /// <summary>
    /// Reused for every frame; its segments are cleared after each emission.
    /// </summary>
    private FrameBuffer currentFrame = new FrameBuffer();

    public H264RtpDepacketizer()
    {
        this.memoryManager = PluginHostHolder.Host.CreateBytesMemoryManager((long)(16777216), 512 * 1024);
        
        this.rawFrames = new RawFrame[512];
    }

    /// <summary>
    /// Splits an Annex B byte stream at each 00 00 01 and returns every unit with an extra leading
    /// zero, giving it a four-byte 00 00 00 01 prefix.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] b)
    {
        byte[] startCode = new byte[]
        {
            0,
            0,
            1
        };

        List<byte[]> nalUnits = new List<byte[]>(4);

        // A null or empty input yields an empty list.
        if (b == null || startCode == null || b.Length < 1 || startCode.Length < 1)
        {
            return nalUnits;
        }

        // Bytes before the first start code are skipped; the result is used as an absolute index
        // into b.
        int i = ByteSearch.IndexOf2(b, startCode, 0, b.Length);

        while (i >= 0)
        {
            if (i + startCode.Length > b.Length)
            {
                break;
            }

            // The search for the next start code begins just past the current one.
            int j = ByteSearch.IndexOf2(b, startCode, i + startCode.Length, b.Length - i - startCode.Length);

            if (j > 0)
            {
                // For input 00 00 01 67 AA 00 00 01 68 BB, i = 0 and j = 5, so the first unit is 6
                // bytes: 0 then 00 00 01 67 AA.
                byte[] nalUnit = new byte[j - i + 1];

                nalUnit[0] = 0;

                Buffer.BlockCopy(b, i, nalUnit, 1, nalUnit.Length - 1);

                nalUnits.Add(nalUnit);

                i = j;
            }
            else
            {
                // The last unit runs to the end of b; in the example it is 10 - 5 + 1 = 6 bytes.
                byte[] nalUnit = new byte[b.Length - i + 1];

                nalUnit[0] = 0;

                Buffer.BlockCopy(b, i, nalUnit, 1, nalUnit.Length - 1);

                nalUnits.Add(nalUnit);

                break;
            }
        }

        return nalUnits;
    }

    public void Reset()
    {
        this.awaitingKeyFrame = true;

        this.sps = null;

        this.pps = null;
        
        this.specInitData = null;

        // A fresh parser is not ready, so slices are dropped until a new SPS and PPS are parsed.
        this.parameterSets = new SliceHeaderParser();
    }

    protected int GetNalType(byte[] b, int c)
    {
        // The low five bits of the NAL header give its type, e.g. 0x65 & 31 = 5 and 0x67 & 31 = 7.
        return b[c] & 31;
    }

    private  void UpdateSpecInitData()
    {
        // Callers call this only when both sps and pps are non-null and non-empty.
        byte[] spsAndPps = new byte[this.sps.Length + this.pps.Length];

        Buffer.BlockCopy(this.sps, 0, spsAndPps, 0, this.sps.Length);
        
        Buffer.BlockCopy(this.pps, 0, spsAndPps, this.sps.Length, this.pps.Length);

        // On a nonzero result the previous specInitData, and the parsers' state, stay as they
        // were.
        if (this.checkParser.ParseParameterSets(spsAndPps) == 0)
        {
            this.specInitData = spsAndPps;

            this.currentFrame.specInitData = this.specInitData;
            
            this.parameterSets.ParseParameterSets(this.specInitData);
        }
    }

    protected void EmitFrame(FrameBuffer b, Guid c, ref long e)
    {
        if (b.NalSliceType == -1)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");

            return;
        }

        if (b.specInitData == null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");

            return;
        }

        H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(b.NalSliceType);

        int frameLength = 0;

        if (frameType == H264_FrameTypes.I)
        {
            frameLength += b.specInitData.Length;
        }

        foreach (var segment in b.segments)
        {
            frameLength += segment.Count;
        }

        byte[] data = null;

        data = new byte[frameLength];

        int offset = 0;

        if (frameType == H264_FrameTypes.I)
        {
            Buffer.BlockCopy(b.specInitData, 0, data, offset, b.specInitData.Length);

            offset += b.specInitData.Length;
        }

        foreach (var segment in b.segments)
        {
            Buffer.BlockCopy(segment.Array, segment.Offset, data, offset, segment.Count);

            offset += segment.Count;
        }

        RawH264Frame frame = null;

        switch (frameType)
        {
            case H264_FrameTypes.P:
                {
                    // Without a prior key frame the P frame is not built or raised.
                    if (!this.awaitingKeyFrame)
                    {
                        RawH264PFrame pFrame = new RawH264PFrame(this.memoryManager.CreateReferencedBytesFrom(data));
                        
                        frame = PreparePFrame(pFrame);
                    }

                    break;
                }
            case H264_FrameTypes.I:
                {
                    RawH264IFrame iFrame = new RawH264IFrame(this.memoryManager.CreateReferencedBytesFrom(data));

                    frame = PrepareIFrame(iFrame);

                    this.awaitingKeyFrame = false;
                    
                    break;
                }
            case H264_FrameTypes.B:
                // Both throws reach callers that clear the segments in a finally block, so the bad
                // frame's data is dropped.
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }

        if (frame != null)
        {
            FrameReceived.Invoke(frame);
        }
    }

    public void ProcessNalUnit(byte[] b, int c, int e, bool f, Guid m, ref long p)
    {
        // At least the four leading bytes and the NAL header must be present, and the range c..c+e
        // must lie inside b.
        if (b == null || e < 5 || (b.Length - c) < e)
        {
            return;
        }

        // Reset on every call, including the recursive calls made for aggregated units.
        this.payloadOffset = 0;

        this.needsStartCode = false;

        int nalType = this.GetNalType(b, c + 4);

        if (nalType == 7 || nalType == 8)
        {
            bool parameterSetsChanged = false;

            if (nalType == 7)
            {
                if (!ByteSearch.RangeEquals(this.sps, 0, (this.sps == null) ? 0 : this.sps.Length, b, c, e))
                {
                    this.sps = new byte[e];

                    Array.Copy(b, c, this.sps, 0, e);

                    parameterSetsChanged = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(this.pps, 0, (this.pps == null) ? 0 : this.pps.Length, b, c, e))
                {
                    this.pps = new byte[e];
                    
                    Array.Copy(b, c, this.pps, 0, e);
                    
                    parameterSetsChanged = true;
                }
            }

            // specInitData is rebuilt only when one of the two changed and both are known.
            if (parameterSetsChanged && this.sps != null && this.pps != null &&
                this.sps.Length != 0 && this.pps.Length != 0)
            {
                if (this.specInitData == null)
                {
                    this.UpdateSpecInitData();
                }
                else
                {
                    this.UpdateSpecInitData();
                }
            }
            
            return;
        }

        // Until a valid SPS and PPS are parsed, slice and fragment data is discarded.
        if (!this.parameterSets.IsReady())
        {
            return;
        }

        int d = 1;

        if (nalType == 5 || nalType == 1)
        {
            // Single-unit slices keep their four leading bytes, so payloadOffset 0 copies them in
            // front of the NAL header.
            d = this.parameterSets.ParseSliceHeader(
                b, c + 4, 
                ref this.currentFrame.NalSliceType,
                ref this.frameNum);

            this.payloadOffset = 0;
        }
        else if (nalType == 6)
        {
            return; // 6 SEI (Supplemental Enhancement Information)
        }
        else if (nalType == 0
            || nalType == 2 // B
            || nalType == 3
            || nalType == 4
            || (nalType >= 9 && nalType <= 23))
        {
            return;
        }
        else if (nalType == 28)
        {
            // (5) 28; Fragmentation Unit (FU-A)

            if ((b.Length - c) < 6)
            {
                return;
            }

            // The S bit marks the first fragment. The FU header is overwritten with a rebuilt NAL
            // header: indicator 0x7C and FU header 0x85 give (0x7C & 224) + 5 = 0x65, an IDR slice
            // header.
            if ((b[c + 5] & 128) == 128)
            {
                d = this.parameterSets.ParseSliceHeader(
                    b, c + 5,
                    ref this.currentFrame.NalSliceType,
                    ref this.frameNum);

                this.payloadOffset = 5;

                b[c + 5] = (byte)((b[c + 4] & 224) + (b[c + 5] & 31));

                this.needsStartCode = true;
            }
            else if ((b[c + 5] & 64) == 64)
            {
                this.payloadOffset = 6;
            }
            else
            {
                this.payloadOffset = 6;
            }
        }
        else if (nalType == 24)
        {
            // (3) 24; STAP-A
            
            int j = c + 5; // 4 (NAL заголовок) + 1 (агрегационный заголовок);

            // Each aggregated unit is a two-byte big-endian size followed by that many bytes, e.g.
            // 0x00 0x1A announces 26 bytes.
            while (j + 2 <= c + e)
            {
                ushort unitSize = (ushort)(b[j + 1] | b[j] << 8);
                
                j += 2;
                
                // A size that runs past the end of the packet stops the loop and drops the
                // remaining units.
                if (unitSize > c + e - j)
                {
                    break;
                }

                byte[] nalUnit = new byte[unitSize + 4];

                nalUnit[3] = 1;

                Buffer.BlockCopy(b, j, nalUnit, 4, (int)unitSize);

                // Only a unit after which no further size field fits inherits f: with c = 0 and e
                // = 40, a unit ending at 40 gives 42 > 40, while one ending at 38 does not.
                this.ProcessNalUnit(nalUnit, 0, nalUnit.Length, f && j + unitSize + 2 > c + e, m, ref p);

                j += (int)unitSize;
            }
            
            return;
        }
        else if (nalType == 29)
        {
            // (4) 29; Fragmentation Unit (FU-B)

            if ((b.Length - c) < 8)
            {
                return;
            }

            // The parsed header starts at c + 7, after the FU indicator, FU header and two-byte
            // decoding order number.
            if ((b[c + 5] & 128) == 128)
            {
                d = this.parameterSets.ParseSliceHeader(
                    b, c + 7,
                    ref this.currentFrame.NalSliceType,
                    ref this.frameNum);

                // FU-B carries a two-byte decoding order number after the FU header, so the
                // rebuilt NAL header goes at c+7 and the payload starts there.
                b[c + 7] = (byte)((b[c + 4] & 224) + (b[c + 5] & 31));

                this.needsStartCode = true;

                this.payloadOffset = 7;
            }
            else if ((b[c + 5] & 64) == 64)
            {
                // Later fragments skip the prefix, FU indicator, FU header and the two-byte
                // decoding order number.
                this.payloadOffset = 8;
            }
            else
            {
                this.payloadOffset = 8;
            }
        }
        else if (nalType == 25)
        {
            // (2) 25; STAP-B

            int j = c + 7; // 4 (NAL заголовок) + 1 (агрегационный заголовок) + 2 (первый unitDecodingOrder)

            // The first size field follows the STAP-B header and its two-byte decoding order
            // number; later units carry only a size.
            while (j + 2 <= c + e)
            {
                ushort unitSize = (ushort)(b[j + 1] | b[j] << 8);
                
                j += 2;
                
                if (unitSize > c + e - j)
                {
                    break;
                }

                byte[] nalUnit = new byte[unitSize + 4];

                nalUnit[3] = 1;

                Buffer.BlockCopy(b, j, nalUnit, 4, (int)unitSize);

                this.ProcessNalUnit(nalUnit, 0, nalUnit.Length, f && j + unitSize + 2 > c + e, m, ref p);
                
                j += unitSize;
            }
            
            return;
        }

        // Goes before the first fragment's rebuilt header, so each NAL unit in the joined frame
        // starts with a start code.
        if (this.needsStartCode)
        {
            this.currentFrame.segments.Add(new ByteSearch.ByteSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
        }

        this.currentFrame.segments.Add(new ByteSearch.ByteSegment(b, c + this.payloadOffset, e - this.payloadOffset));

        this.lastFrameNum = this.frameNum;

        if (f) // f конец целого блока     
        {
            try
            {
                // The finally block clears the segments even when EmitFrame throws, so the next
                // frame starts empty.
                this.EmitFrame(this.currentFrame, m, ref p);
            }
            finally
            {
                this.currentFrame.segments.Clear();
            }
        }
    }

    /// <summary>
    /// Emits whatever has been collected without waiting for an end-of-frame flag; it does nothing
    /// if no segments are waiting or no parameter sets have been adopted.
    /// </summary>
    public void Flush(Guid b, ref long c)
    {
        if (this.currentFrame.segments.Count < 1 || this.currentFrame.specInitData == null)
        {
            return;
        }

        try
        {
            this.EmitFrame(this.currentFrame, b, ref c);
        }
        finally
        {
            this.currentFrame.segments.Clear();
        }
    }

    protected RawH264IFrame PrepareIFrame(RawH264IFrame b)
    {
        // Starts a new GOV count and attaches the depacketizer's current specInitData.
        govFrameCount = 0;

        b.SpecInitData = this.specInitData;

        return b;
    }

    protected RawH264PFrame PreparePFrame(RawH264PFrame b)
    {
        unchecked
        {
            // The 1st through MaxGovSize-th P frame after a key frame pass; the next one throws.
            if (++this.govFrameCount > CameraSettings.MaxGovSize)
            {
                throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
            }
        }

        return b;
    }
}
