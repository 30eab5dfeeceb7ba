/*
 * Rebuilds whole H.264 frames from NAL units that arrive one at a time, mostly as RTP payloads,
 * and hands each finished frame to OnFrameReady. ProcessNalUnit stores SPS and PPS into
 * SpecInitData, unpacks aggregation packets by calling itself, strips fragmentation headers, and
 * appends what remains as segments of the shared frameBuffer. A true marker, or a later Flush,
 * makes EmitFrame join those segments into one array. Key frames get SpecInitData prepended and
 * end the wait for the first I-frame, and predicted frames before that are dropped. Reset returns
 * the builder to waiting for new parameter sets and a key frame.
 */
using System;
using System.Collections.Generic;

using Gardalor;

public class H264FrameBuilder
{
    public delegate void FrameReadyHandler(Gardalor.Frames.Video.RawH264Frame _frame);

    public FrameReadyHandler OnFrameReady = null;

    protected IBytesMemoryManager MemoryManager;

    /// <summary>
    /// Cuts data at every 00 00 01 and prefixes each piece with one zero byte, so each unit starts
    /// with 00 00 00 01. For example, 00 00 01 65 AA 00 00 01 41 BB gives 00 00 00 01 65 AA and 00
    /// 00 00 01 41 BB. Any bytes before the first pattern are dropped.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] data)
    {
        byte[] pattern = new byte[] { 0, 0, 1 };

        List<byte[]> res = new List<byte[]>(4);

        if (data == null || pattern == null || data.Length < 1 || pattern.Length < 1)
        {
            return res;
        }

        int index = ByteArrayUtils.IndexOfSequence(data, pattern, 0, data.Length);
        while (index >= 0)
        {
            if (index + pattern.Length > data.Length)
            {
                break;
            }
            // The search starts just past the current pattern, so it cannot find the same start
            // code again.
            int nextIndex = ByteArrayUtils.IndexOfSequence(data, pattern, index + pattern.Length, data.Length - index - pattern.Length);

            if (nextIndex > 0)
            {

                // One extra byte holds the added leading zero; nextIndex - index bytes are copied,
                // up to the next start code.
                byte[] picture = new byte[nextIndex - index + 1];
                
                picture[0] = 0;

                System.Buffer.BlockCopy(data, index, picture, 1, picture.Length - 1);

                res.Add(picture);
            } else
            {
                // The last unit runs to the end of data.
                byte[] picture = new byte[data.Length - (index) + 1];

                picture[0] = 0;

                System.Buffer.BlockCopy(data, index, picture, 1, picture.Length - 1);

                res.Add(picture);
            }

            index = nextIndex;
        }

        return res;
    }

    #region H264

    public H264FrameBuilder()
    {
        MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16777216, 524288);

        FramePool = new Gardalor.Frames.RawFrame[512];
    }

    /// <summary>
    /// While true, P-frames are discarded in EmitFrame; the first IDR frame clears it and Reset
    /// sets it again.
    /// </summary>
    protected bool AwaitingIFrame = true;

    /// <summary>
    /// Clears buffered segments and parameter sets, so slices are dropped until a new SPS and PPS
    /// arrive and a new SpsParser has parsed them.
    /// </summary>
    public void Reset()
    {
        AwaitingIFrame = true;

        frameBuffer.Segments.Clear();

        sps = null;
        pps = null;
        SpecInitData = null;

        SpsParser = new SliceHeaderParser();
    }

    protected SliceHeaderParser SpsParser = new SliceHeaderParser();
    protected SliceHeaderParser PpsParser = new SliceHeaderParser();

    /// <summary>
    /// The low 5 bits of the NAL header byte give the type, e.g. 0x65 gives 5 (IDR slice) and 0x67
    /// gives 7 (SPS).
    /// </summary>
    protected int GetNalType(byte[] data, int offset)
    {
        return (data[offset]) & 0x1f;
    }

    /// <summary>
    /// SPS bytes followed by PPS bytes, each still carrying the start code it arrived with.
    /// </summary>
    protected byte[] SpecInitData;

    protected Gardalor.Frames.RawFrame[] FramePool;
    
    protected long StartTimestamp;
    protected long LastTimestamp;

    protected long TimeOffset;

    /// <summary>
    /// Number of P-frames since the last key frame, checked against VideoSettings.MaxGovLength.
    /// </summary>
    protected long GovFrameCount;

    /// <summary>
    /// Both sps and pps must be non-null; the caller checks this. The new pair is adopted only when
    /// PpsParser.Parse returns 0, otherwise the previous SpecInitData stays in use.
    /// </summary>
    private void UpdateSpecInitData()
    {
        byte[] tmp = new byte[sps.Length + pps.Length];

        Array.Copy(sps, 0, tmp, 0, sps.Length);
        Array.Copy(pps, 0, tmp, sps.Length, pps.Length);

        if (PpsParser.Parse(tmp) == 0)
        {
            SpecInitData = tmp;
            frameBuffer.SpecInitData = SpecInitData;

            SpsParser.Parse(SpecInitData);
        }
    }

    /// <summary>
    /// Skips the buffer when no slice header has set SliceType or no parameter sets exist yet. It
    /// copies the segments into one new array, so the caller's arrays may be reused after it
    /// returns.
    /// </summary>
    protected void EmitFrame(FrameBuffer buffer, Guid sourceId, ref long frameCounter)
    {
        if (buffer.SliceType == -1)
        {
            Logger.Write("frameBuffer.NALsliceType == -1");

            return;
        }

        if (buffer.SpecInitData == null)
        {
            Logger.Write("frameBuffer.SpecInitData == null");

            return;
        }

        Basic.Parsing.ContentLevel.H264.H264_FrameTypes f = SliceHeaderParser.ToFrameType(buffer.SliceType);

        int len = 0;

        // Key frames are made self-contained by putting SPS and PPS in front of the slice data.
        if (f == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.FrameIDR)
        {
            len += buffer.SpecInitData.Length;
        }

        foreach (ByteArrayUtils.NalSegment tmp in buffer.Segments)
        {
            len += tmp.Length;
        }

        byte[] frame = null;

        frame = new byte[len];

        int start = 0;

        if (f == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.FrameIDR)
        {
            System.Buffer.BlockCopy(buffer.SpecInitData, 0, frame, start, buffer.SpecInitData.Length);
            start += buffer.SpecInitData.Length;
        }

        foreach (ByteArrayUtils.NalSegment tmp in buffer.Segments)
        {
            System.Buffer.BlockCopy(tmp.Data, tmp.Offset, frame, start, tmp.Length);
            start += tmp.Length;
        }

        Gardalor.Frames.Video.RawH264Frame res = null;

        switch (f)
        {
            case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.FrameP:
                // P-frames received before the first IDR frame produce no output.
                if (!AwaitingIFrame)
                {
                    Gardalor.Frames.Video.RawH264PFrame outputFrame = new Gardalor.Frames.Video.RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(frame));

                    res = PreparePredictedFrame(outputFrame);
                }

                break;
            case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.FrameIDR:
                Gardalor.Frames.Video.RawH264IFrame outputFrame2 = new Gardalor.Frames.Video.RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(frame));

                res = PrepareKeyFrame(outputFrame2);

                AwaitingIFrame = false;

                break;
            case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.FrameB:
                // B-frames and any other type throw instead of being skipped.
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }

        if (res != null)
        {
            OnFrameReady(res);
        }
    }

    /// <summary>
    /// data[start] to data[start + 3] must hold a 4-byte start code, with the NAL header at start +
    /// 4; anything shorter than 5 bytes is ignored. Buffered segments point into data without
    /// copying, so the array must stay unchanged until the frame is emitted.
    /// </summary>
    public void ProcessNalUnit(byte[] data, int start, int length, bool marker, Guid sourceId, ref long frameCounter)
    {
        if (data == null || length < 5 || data.Length - start < length)
        {
            return;
        }

        nalSkip = 0;
        addStartCode = false;

        int type = GetNalType(data, start + 4);

        if (type == 7 || type == 8)
        {
            bool exec = false;

            if (type == 7)
            {
                // The whole region, start code included, is compared, so a repeated identical SPS
                // or PPS does not rebuild SpecInitData.
                if (!ByteArrayUtils.RegionEquals(sps, 0, sps == null ? 0 : sps.Length,    data, start, length))
                {
                    sps = new byte[length];

                    System.Array.Copy(data, start, sps, 0, length);

                    exec = true;
                }
            }
            else
            {
                if (!ByteArrayUtils.RegionEquals(pps, 0, pps == null ? 0 : pps.Length,    data, start, length))
                {
                    pps = new byte[length];

                    System.Array.Copy(data, start, pps, 0, length);

                    exec = true;
                }
            }

            if (
                    exec &&

                    sps != null && pps != null &&

                    sps.Length != 0 && pps.Length != 0

                )
            {
                // Both paths call UpdateSpecInitData and then return.
                if (SpecInitData == null)
                {
                    UpdateSpecInitData();

                    return;
                }
                else
                {
                    UpdateSpecInitData();
                }
            }

            return;
        }

        // Until a valid SPS/PPS pair has been parsed, every slice is dropped.
        if (!SpsParser.IsInitialized())
        {
            return;
        }

        int skip = 1;

        if (type == 5 || type == 1)
        {
            // Passes the NAL header byte; the parser sets frameBuffer.SliceType and framePosition
            // through the ref arguments.
            skip = SpsParser.ParseSliceHeader(data, start + 4, ref frameBuffer.SliceType, ref framePosition);
            nalSkip = 0;
        }
        else
        {
            switch (type)
            {
                case 0:
                case 2:
                case 3:
                case 4:
                case 6:
                    return;

                case 28:
                    if (length < 6)
                    {
                        return;
                    }

                    // Start bit of the FU header: only the first fragment carries the slice
                    // header.
                    if ((data[start + 5] & 0x80) == 0x80)
                    {
                        skip = SpsParser.ParseSliceHeader(data, start + 5, ref frameBuffer.SliceType, ref framePosition);

                        nalSkip = 5;
                        // Builds the original NAL header in place of the FU header, writing into
                        // the caller's array: indicator 0x7C and FU header 0x85 give (0x60) + 0x05
                        // = 0x65, an IDR slice header.
                        data[start + 5] = (byte)((data[start + 4] & 0xE0) + (data[start + 5] & 0x1f));
                        addStartCode = true;
                    }
                    else
                    {
                        // Later fragments skip 6 bytes (start code, indicator, FU header) whether
                        // or not the end bit is set, so their payload joins the previous fragment
                        // directly.
                        if ((data[start + 5] & 0x40) == 0x40)
                        {
                            nalSkip = 6;
                        }
                        else
                        {
                            nalSkip = 6;
                        }
                    }
                    break;

                case 24:
                    // Aggregated units follow the start code and one aggregation header byte, each
                    // preceded by a 2-byte size.
                    int offset = start + 5;

                    while (offset + 1 < start + length)
                    {
                        // Big-endian size: bytes 0x01 0x2C give 300.
                        int blockSize = ((int)data[offset + 1]) | (((int)data[offset]) << 8);
                        offset += 2;

                        if (offset + blockSize > start + length)
                        {
                            break;
                        }

                        // Gives each inner unit a 00 00 00 01 start code so the recursive call
                        // finds its header at offset 4.
                        byte[] nal = new byte[blockSize + 4];

                        nal[3] = 0x01;

                        System.Buffer.BlockCopy(data, offset, nal, 4, blockSize);

                        ProcessNalUnit(nal, 0, nal.Length, marker, sourceId, ref frameCounter);

                        offset += blockSize;
                    }

                    return;

                case 29:
                    if (length < 8)
                    {
                        return;
                    }

                    if ((data[start + 5] & 0x80) == 0x80)
                    {
                        skip = SpsParser.ParseSliceHeader(data, start + 7, ref frameBuffer.SliceType, ref framePosition);

                        // Same header rebuild for the interleaved fragmentation type, which
                        // carries a 2-byte decoding order number after the indicator, so the
                        // rebuilt header goes at start + 7 and 7 bytes are skipped on later
                        // fragments.
                        data[start + 7] = (byte)((data[start + 4] & 0xE0) + (data[start + 5] & 0x1f));

                        addStartCode = true;

                        nalSkip = 7;
                    }
                    else
                    {
                        if ((data[start + 5] & 0x40) == 0x40)
                        {
                            nalSkip = 7;
                        }
                        else
                        {
                            nalSkip = 7;
                        }
                    }

                    break;

                case 25:
                    // Skips the start code, the aggregation header and a 2-byte decoding order
                    // number before the first size field.
                    int offset24 = start + 7;

                    while (offset24 + 1 < start + length)
                    {
                        int blockSize = ((int)data[offset24 + 1]) | (((int)data[offset24]) << 8);
                        offset24 += 2;

                        if (offset24 + blockSize > start + length)
                        {
                            break;
                        }

                        byte[] nal = new byte[blockSize + 4];

                        nal[3] = 0x01;

                        System.Buffer.BlockCopy(data, offset24, nal, 4, blockSize);

                        ProcessNalUnit(nal, 0, nal.Length, marker, sourceId, ref frameCounter);

                        offset24 += blockSize;
                    }

                    return;


                default:
                    // Types 9 to 23 are dropped; the remaining types (26, 27, 30, 31) fall through
                    // and are buffered whole.
                    if (type >= 9 && type <= 23)
                    {
                        return;
                    }
                    break;
            }
                        
        }

        // Set only for a first fragment, whose rebuilt header needs its own start code in front.
        if (addStartCode)
        { // add start code
            frameBuffer.Segments.Add(new ByteArrayUtils.NalSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
        }

        // Stores only a reference to the region after the skipped header bytes.
        frameBuffer.Segments.Add(new ByteArrayUtils.NalSegment(data, start + nalSkip, length - nalSkip));

        lastBufferedPosition = framePosition;

        // The marker ends the frame, so the segments are emitted and cleared before the next frame
        // starts.
        if (marker)
        {
            EmitFrame(frameBuffer, sourceId, ref frameCounter);

            frameBuffer.Segments.Clear();
        }
    }

    /// <summary>
    /// Emits segments still buffered when no marker has arrived, for example at the end of a
    /// stream.
    /// </summary>
    public void Flush(Guid sourceId, ref long frameCounter)
    {
        if (frameBuffer.Segments.Count < 1 || frameBuffer.SpecInitData == null)
        {
            return;
        }

        EmitFrame(frameBuffer, sourceId, ref frameCounter);

        frameBuffer.Segments.Clear();
    }

    /// <summary>
    /// Restarts the P-frame count and attaches the current parameter sets to the key frame.
    /// </summary>
    protected Gardalor.Frames.Video.RawH264IFrame PrepareKeyFrame(Gardalor.Frames.Video.RawH264IFrame frame)
    {
        GovFrameCount = 0;

        frame.SpecInitData = SpecInitData;

        return frame;
    }

    /// <summary>
    /// Throws once more P-frames than VideoSettings.MaxGovLength follow a key frame.
    /// </summary>
    protected Gardalor.Frames.Video.RawH264PFrame PreparePredictedFrame(Gardalor.Frames.Video.RawH264PFrame frame)
    {
        if (++GovFrameCount > VideoSettings.MaxGovLength)
        {
            throw new ApplicationException("Слишком большой размер GOV (более " + VideoSettings.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");
        }

        return frame;
    }

    
    /// <summary>
    /// Collects the pieces of one frame until EmitFrame joins them.
    /// </summary>
    public class FrameBuffer
    {
        public FrameBuffer()
        {

        }

        public FrameBuffer(byte[] specInitData)
        {
            SpecInitData = specInitData;
        }

        public byte[] SpecInitData;

        public List<ByteArrayUtils.NalSegment> Segments = new List<ByteArrayUtils.NalSegment>();

        /// <summary>
        /// -1 means no slice header has been parsed, so EmitFrame skips the buffer.
        /// </summary>
        public int SliceType = -1;
    }

    private FrameBuffer frameBuffer = new FrameBuffer();

    #endregion

    int lastBufferedPosition; // hold only last bufferedFrame position

    int sliceType; // sliceType

    byte[] sps; // sps
    byte[] pps; // pps
    /// <summary>
    /// Bytes cut from the front of the current unit when it is buffered; reset to 0 at the start of
    /// each ProcessNalUnit call.
    /// </summary>
    int nalSkip; // Nal skip
    /// <summary>
    /// Also reset on each call; set only for the first fragment of a fragmented unit.
    /// </summary>
    bool addStartCode = false;
    /// <summary>
    /// Written by ParseSliceHeader and copied into lastBufferedPosition when a segment is buffered.
    /// </summary>
    int framePosition;
}
