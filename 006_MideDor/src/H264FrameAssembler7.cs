using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic;
using Basic.Parsing.ContentLevel.H264;
using System;
using System.Collections.Generic;

public class H264FrameAssembler7
{
    protected IBytesMemoryManager MemoryManager;


    public delegate void FrameReadyHandler(RawH264Frame frame);

    /// <summary>
    /// EmitFrame invokes this directly for each completed frame, so it must be assigned before the
    /// first frame completes.
    /// </summary>
    public FrameReadyHandler FrameReceived;

    protected byte[] SpecInitData;
    protected RawFrame[] FrameSlots;
    protected long FirstTimestamp;
    protected long LastTimestamp;
    protected long TimestampBase;
    protected long GovFrameCount;

    private int lastFrameNumber;

    private int nalSliceType;

    private byte[] sps;
    private byte[] pps;

    /// <summary>
    /// Number of leading bytes of the current input to leave out of the appended segment. It is
    /// reset at each call and set by packet type.
    /// </summary>
    private int payloadOffset;

    /// <summary>
    /// When true, a 00 00 00 01 segment is added before the payload. This is set for the first
    /// fragment of a fragmentation unit, whose NAL header is rebuilt in place.
    /// </summary>
    private bool prependStartCode;

    private int sliceFrameNumber;

    /// <summary>
    /// Splits a byte stream at each 00 00 01 start code. Each piece runs from its start code to the
    /// next start code, or to the end when none follows, and gets one extra leading zero. Example:
    /// 00 00 01 67 AA 00 00 01 68 BB gives 00 00 00 01 67 AA and 00 00 00 01 68 BB.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] data)
    {
        byte[] array = { 0, 0, 1 };
        List<byte[]> list = new List<byte[]>(4);
        if (data == null || array == null || data.Length < 1 || array.Length < 1)
        {
            return list;
        }
        int num = ByteSearch.IndexOf2(data, array, 0, data.Length);
        while (num >= 0)
        {
            if (num + array.Length > data.Length)
            {
                break;
            }
            int num2 = ByteSearch.IndexOf2(data, array, num + array.Length, data.Length - num - array.Length);
            if (num2 > 0)
            {
                byte[] array2 = new byte[num2 - num + 1];
                array2[0] = 0;
                Buffer.BlockCopy(data, num, array2, 1, array2.Length - 1);
                list.Add(array2);
            }
            else
            {
                byte[] array3 = new byte[data.Length - num + 1];
                array3[0] = 0;
                Buffer.BlockCopy(data, num, array3, 1, array3.Length - 1);
                list.Add(array3);
            }
            // The next start code becomes the current one, and a negative result ends the loop.
            num = num2;
        }
        return list;
    }

    protected bool WaitingForIFrame = true;

    /// <summary>
    /// Loaded with SpecInitData by UpdateSpecInitData, then used to write slice type and frame
    /// number from slice headers into currentFrame.NalSliceType and sliceFrameNumber.
    /// </summary>
    protected SliceHeaderParser SliceParser = new SliceHeaderParser();

    /// <summary>
    /// Tests a new SPS/PPS pair before it replaces SpecInitData, so a rejected pair leaves
    /// SliceParser as it was.
    /// </summary>
    protected SliceHeaderParser SpecCheckParser = new SliceHeaderParser();

    private FrameBuffer currentFrame = new FrameBuffer();

    public class FrameBuffer
    {
        public byte[] SpecInitData;

        /// <summary>
        /// Segments of one frame in arrival order, which EmitFrame concatenates.
        /// </summary>
        public List<ByteSearch.ByteSegment> NalSegments = new List<ByteSearch.ByteSegment>();

        /// <summary>
        /// Slice type from the last parsed slice header. It is -1 until a header is parsed, and
        /// EmitFrame drops the frame while it is -1.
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

    public H264FrameAssembler7()
    {
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
        FrameSlots = new RawFrame[512];
    }

    public void Reset()
    {
        WaitingForIFrame = true;
        sps = null;
        pps = null;
        SpecInitData = null;
        SliceParser = new SliceHeaderParser();
    }

    /// <summary>
    /// Takes nal_unit_type from the low five bits of the header byte. For example, 0x65 gives 5
    /// (IDR slice), 0x67 gives 7 (SPS) and 0x7C gives 28.
    /// </summary>
    protected int GetNalType(byte[] data, int offset)
    {
        return data[offset] & 0x1F;
    }

    /// <summary>
    /// Joins SPS and PPS into one array. It becomes SpecInitData, replaces
    /// currentFrame.SpecInitData and reloads SliceParser only if
    /// SpecCheckParser._jqLbMzMdLGZxtR1FaoWXW9wayraA returns 0 for it; otherwise the earlier
    /// parameters stay in use.
    /// </summary>
    private void UpdateSpecInitData()
    {
        byte[] array = new byte[sps.Length + pps.Length];
        Buffer.BlockCopy(sps, 0, array, 0, sps.Length);
        Buffer.BlockCopy(pps, 0, array, sps.Length, pps.Length);
        if (SpecCheckParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(array) == 0)
        {
            SpecInitData = array;
            currentFrame.SpecInitData = SpecInitData;
            SliceParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(SpecInitData);
        }
    }

    protected void EmitFrame(FrameBuffer frameBuffer, Guid cameraId, ref long timestamp)
    {
        if (frameBuffer.NalSliceType == -1)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }
        if (frameBuffer.SpecInitData == null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }
        H264_FrameTypes h264_FrameTypes = SliceHeaderParser.ToFrameType(frameBuffer.NalSliceType);
        int num = 0;
        if (h264_FrameTypes == H264_FrameTypes.I)
        {
            num += frameBuffer.SpecInitData.Length;
        }
        foreach (ByteSearch.ByteSegment vData in frameBuffer.NalSegments)
        {
            // _3Bm9LWcckCNLB2SRyyIqGo8Twxc is the segment's byte count. The copy below takes that
            // many bytes from array _YZUBn4S0DM4OZ6wkyQml7DAkbDd, starting at
            // _e4cH66Dq9j5XKIJ3eUu5vDotU5g.
            num += vData._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
        }
        byte[] array = null;
        array = new byte[num];
        int srcOffset = 0;
        if (h264_FrameTypes == H264_FrameTypes.I)
        {
            Buffer.BlockCopy(frameBuffer.SpecInitData, 0, array, srcOffset, frameBuffer.SpecInitData.Length);
            srcOffset += frameBuffer.SpecInitData.Length;
        }
        foreach (ByteSearch.ByteSegment vData2 in frameBuffer.NalSegments)
        {
            Buffer.BlockCopy(vData2._YZUBn4S0DM4OZ6wkyQml7DAkbDd, vData2._e4cH66Dq9j5XKIJ3eUu5vDotU5g, array, srcOffset, vData2._3Bm9LWcckCNLB2SRyyIqGo8Twxc);
            srcOffset += vData2._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
        }
        RawH264Frame rawH264Frame = null;
        switch (h264_FrameTypes)
        {
            case H264_FrameTypes.P:
                {
                    if (WaitingForIFrame)
                    {
                        break;
                    }
                    RawH264PFrame rawH264PFrame = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(array));
                    rawH264Frame = CountGovFrame(rawH264PFrame);
                    break;
                }
            case H264_FrameTypes.I:
                {
                    RawH264IFrame rawH264IFrame = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(array));
                    rawH264Frame = PrepareIFrame(rawH264IFrame);
                    WaitingForIFrame = false;
                    break;
                }
            case H264_FrameTypes.B:
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }
        if (rawH264Frame != null)
        {
            FrameReceived(rawH264Frame);
        }
    }

    /// <summary>
    /// Handles one unit in data from offset for length bytes, with the NAL header at offset+4.
    /// Input shorter than 5 bytes, or input that runs past the array, is ignored. For the first
    /// fragment of a fragmentation unit, one byte of data is rewritten in place.
    /// </summary>
    public void ProcessNalUnit(byte[] data, int offset, int length, bool isLastPacket, Guid cameraId, ref long timestamp)
    {
        if (data == null || length < 5 || data.Length - offset < length)
        {
            return;
        }
        // These are reset so that settings from an earlier packet do not carry into this one.
        payloadOffset = 0;
        prependStartCode = false;
        int num = GetNalType(data, offset + 4);
        if (num == 7 || num == 8)
        {
            bool flag = false;
            if (num == 7)
            {
                // Stores the whole input, prefix included. An identical repeat changes nothing and
                // triggers no new check.
                if (!ByteSearch.RangeEquals(sps, 0, (sps != null) ? sps.Length : 0, data, offset, length))
                {
                    sps = new byte[length];
                    Array.Copy(data, offset, sps, 0, length);
                    flag = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(pps, 0, (pps != null) ? pps.Length : 0, data, offset, length))
                {
                    pps = new byte[length];
                    Array.Copy(data, offset, pps, 0, length);
                    flag = true;
                }
            }
            // The pair is rechecked only after a change and only once both SPS and PPS are known
            // and non-empty.
            if (flag && sps != null && pps != null && sps.Length != 0 && pps.Length != 0)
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
        // All non-parameter units are dropped until SliceParser._CcUAIluhYRS0RSlkR1mnyiXARhP
        // returns true.
        if (!SliceParser._CcUAIluhYRS0RSlkR1mnyiXARhP())
        {
            return;
        }
        int num2 = 1;
        if (num == 5 || num == 1)
        {
            // For plain slices (5 and 1), the header is parsed right after the prefix and the
            // whole input is kept.
            num2 = SliceParser._c2delvl2oIYzaJ7zpij8m50rukJ(data, offset + 4, ref currentFrame.NalSliceType, ref sliceFrameNumber);
            payloadOffset = 0;
        }
        else
        {
            switch (num)
            {
                // SEI and the other listed types are dropped. Types 26, 27, 30 and 31 are not
                // listed, so they fall through and are appended whole.
                case 6:
                    return;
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
                    return;
            }
            // FU-A: offset+4 holds the FU indicator and offset+5 the FU header, with start bit
            // 0x80 and end bit 0x40.
            if (num == 28)
            {
                if (data.Length - offset < 6)
                {
                    return;
                }
                if ((data[offset + 5] & 0x80) == 128)
                {
                    num2 = SliceParser._c2delvl2oIYzaJ7zpij8m50rukJ(data, offset + 5, ref currentFrame.NalSliceType, ref sliceFrameNumber);
                    payloadOffset = 5;
                    // Rebuilds the original NAL header from the top three indicator bits and the
                    // type from the FU header. For example, 0x7C and 0x85 give 0x60 + 5 = 0x65.
                    // The segment then starts at this byte, with a start code added before it.
                    data[offset + 5] = (byte)((data[offset + 4] & 0xE0) + (data[offset + 5] & 0x1F));
                    prependStartCode = true;
                }
                else if ((data[offset + 5] & 0x40) == 64)
                {
                    // End and middle fragments alike skip the prefix, indicator and FU header (6
                    // bytes), so only raw payload is appended.
                    payloadOffset = 6;
                }
                else
                {
                    payloadOffset = 6;
                }
            }
            else
            {
                if (num == 24)
                {
                    // STAP-A: after the 1-byte header, each unit carries a 2-byte big-endian size;
                    // for example, 00 0A means 10 bytes.
                    int i2 = offset + 5;
                    while (i2 + 1 < offset + length)
                    {
                        ushort num3 = (ushort)(data[i2 + 1] | (data[i2] << 8));
                        i2 += 2;
                        // A size that runs past the input stops unpacking, and units already
                        // handled stay in the frame.
                        if (num3 > offset + length - i2)
                        {
                            break;
                        }
                        // Each unit gets a 00 00 00 01 prefix in a new array of size+4 bytes and
                        // is handled by a recursive call with the same isLastPacket.
                        byte[] array = new byte[num3 + 4];
                        array[3] = 1;
                        Buffer.BlockCopy(data, i2, array, 4, num3);
                        ProcessNalUnit(array, 0, array.Length, isLastPacket, cameraId, ref timestamp);
                        i2 += num3;
                    }
                    return;
                }
                if (num == 29)
                {
                    // FU-B works like FU-A but has a 2-byte decoding order number after the FU
                    // header. The header is therefore rebuilt at offset+7, and later fragments
                    // skip 8 bytes.
                    if (data.Length - offset < 8)
                    {
                        return;
                    }
                    if ((data[offset + 5] & 0x80) == 128)
                    {
                        num2 = SliceParser._c2delvl2oIYzaJ7zpij8m50rukJ(data, offset + 7, ref currentFrame.NalSliceType, ref sliceFrameNumber);
                        data[offset + 7] = (byte)((data[offset + 4] & 0xE0) + (data[offset + 5] & 0x1F));
                        prependStartCode = true;
                        payloadOffset = 7;
                    }
                    else if ((data[offset + 5] & 0x40) == 64)
                    {
                        payloadOffset = 8;
                    }
                    else
                    {
                        payloadOffset = 8;
                    }
                }
                else if (num == 25)
                {
                    // STAP-B: unit sizes start after the header and a 2-byte decoding order
                    // number.
                    int i = offset + 7;
                    while (i + 1 < offset + length)
                    {
                        ushort num5 = (ushort)(data[i + 1] | (data[i] << 8));
                        i += 2;
                        if (num5 > offset + length - i)
                        {
                            break;
                        }
                        byte[] array2 = new byte[num5 + 4];
                        array2[3] = 1;
                        Buffer.BlockCopy(data, i, array2, 4, num5);
                        ProcessNalUnit(array2, 0, array2.Length, isLastPacket, cameraId, ref timestamp);
                        i += num5;
                    }
                    return;
                }
            }
        }
        if (prependStartCode)
        {
            currentFrame.NalSegments.Add(new ByteSearch.ByteSegment(new byte[4] { 0, 0, 0, 1 }, 0, 4));
        }
        // The segment runs from offset+payloadOffset to the end of the input.
        currentFrame.NalSegments.Add(new ByteSearch.ByteSegment(data, offset + payloadOffset, length - payloadOffset));
        lastFrameNumber = sliceFrameNumber;
        // On the last packet the frame is emitted and its segments are cleared. NalSliceType and
        // SpecInitData are kept for the next frame.
        if (isLastPacket)
        {
            EmitFrame(currentFrame, cameraId, ref timestamp);
            currentFrame.NalSegments.Clear();
        }
    }

    /// <summary>
    /// Emits pending segments without a last-packet mark. It does nothing when there are no
    /// segments or no parameters yet.
    /// </summary>
    public void Flush(Guid cameraId, ref long timestamp)
    {
        if (currentFrame.NalSegments.Count >= 1 && currentFrame.SpecInitData != null)
        {
            EmitFrame(currentFrame, cameraId, ref timestamp);
            currentFrame.NalSegments.Clear();
        }
    }

    /// <summary>
    /// Starts a new group: the P count returns to zero and the frame gets the assembler's current
    /// SpecInitData.
    /// </summary>
    protected RawH264IFrame PrepareIFrame(RawH264IFrame frame)
    {
        GovFrameCount = 0L;
        frame.SpecInitData = SpecInitData;
        return frame;
    }

    protected RawH264PFrame CountGovFrame(RawH264PFrame frame)
    {
        long num = GovFrameCount + 1;
        GovFrameCount = num;
        if (num > (uint)CameraSettings.MaxGovSize)
        {
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }
        return frame;
    }
}
