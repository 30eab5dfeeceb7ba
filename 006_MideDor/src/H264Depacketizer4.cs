using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel;
using Basic.Parsing.ContentLevel.H264;
using System.Collections.Concurrent;

public class H264Depacketizer4
{

    protected IBytesMemoryManager memoryManager;
    public FrameCallback FrameReceived;
    protected byte[] _recordingData;
    protected RawFrame[] FrameCache;
    protected long StartTime;
    protected long FramesCount;
    protected long FramesOnSecCount;
    protected long GovCounter;

    private int globalFrameNumBase;
    private int sliceType;
    /// <summary>
    /// Holds the whole unit as received, including its 4-byte prefix, so SPS followed by PPS forms
    /// ready-to-emit init data.
    /// </summary>
    private byte[] sps;
    private byte[] pps;
    /// <summary>
    /// Number of bytes skipped from offset when the current unit is appended to frameBuffer.
    /// </summary>
    private int headerOffset;
    /// <summary>
    /// Set only on the start fragment of FU-A/FU-B, so a 00 00 00 01 start code is added once
    /// before the reassembled unit.
    /// </summary>
    private bool isFirstFragment;
    private int globalFrameNum;

    #region H264

    /// <summary>
    /// Splits on each 00 00 01 and copies each unit with an extra leading zero, giving 4-byte start
    /// codes. For example, 00 00 01 AA 00 00 01 BB gives i=0, j=4 and then the tail, producing 00
    /// 00 00 01 AA and 00 00 00 01 BB. A match at the buffer's end breaks the loop.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] bytes)
    {
        byte[] pattern = new byte[] { 0, 0, 1 };
        List<byte[]> results = new List<byte[]>(4);
        if (bytes == null || pattern == null || bytes.Length < 1 || pattern.Length < 1)
        {
            return results;
        }

        int i = ByteSearch.IndexOf2(bytes, pattern, 0, bytes.Length);
        while (i >= 0)
        {
            if (i + pattern.Length > bytes.Length) break;
            // Find next match.
            int j = ByteSearch.IndexOf2(bytes, pattern, i + pattern.Length, bytes.Length - i - pattern.Length);
            // No later match means this unit runs to the end of the buffer; j then ends the loop.
            if (j <= 0)
            {
                byte[] nextnalu = new byte[(bytes.Length - i) + 1];
                nextnalu[0] = 0;
                Buffer.BlockCopy(bytes, i, nextnalu, 1, nextnalu.Length - 1);
                results.Add(nextnalu);
            }
            else
            {
                byte[] nextnalu = new byte[(j - i) + 1];
                nextnalu[0] = 0;

                Buffer.BlockCopy(bytes, i, nextnalu, 1, nextnalu.Length - 1);
                results.Add(nextnalu);
            }
            i = j;
        }
        return results;
    }

    protected bool awaitingIFrame = true;
    protected SliceHeaderParser parser = new SliceHeaderParser();
    /// <summary>
    /// Only checks candidate SPS/PPS, so the main parser is fed only init data that parsed with a
    /// zero result.
    /// </summary>
    protected SliceHeaderParser validationParser = new SliceHeaderParser();
    private AccessUnit2 frameBuffer = new AccessUnit2();

    public H264Depacketizer4()
    {
        memoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16777216L, 524288);
        FrameCache = new RawFrame[512];
    }

    public void Reset()
    {
        awaitingIFrame = true;
        sps = null;
        pps = null;
        _recordingData = null;
        parser = new SliceHeaderParser();
        frameBuffer.Segments.Clear();
        frameBuffer.UnitSpecInitData = null;
    }

    /// <summary>
    /// Low 5 bits of the NAL header byte, e.g. 0x65 gives 5 and 0x41 gives 1.
    /// </summary>
    protected int GetNalType(byte[] data, int ind)
    {
        return data[ind] & 0x1F;
    }

    private void BuildSpecInitData()
    {
        byte[] data = new byte[sps.Length + pps.Length];
        Buffer.BlockCopy(sps, 0, data, 0, sps.Length);
        Buffer.BlockCopy(pps, 0, data, sps.Length, pps.Length);
        // If the pair is rejected, the previous init data stays in use.
        if (validationParser.ParseSpecInitData(data) == 0)
        {
            _recordingData = data;
            frameBuffer.UnitSpecInitData = _recordingData;
            parser.ParseSpecInitData(_recordingData);
        }
    }

    protected void EmitAccessUnit(AccessUnit2 frameB, Guid frameId, ref long SOVerificationCode_ref)
    {
        if (frameB.SliceType == -1)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }
        if (frameB.UnitSpecInitData == null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }

        H264_FrameTypes type = SliceHeaderParser.ToFrameType(frameB.SliceType);
        int indL = 0;

        if (type == H264_FrameTypes.I)
        {
            indL += frameB.UnitSpecInitData.Length;
        }
        foreach (ByteSearch.ByteSegment buf in frameB.Segments)
            indL += buf.count;
        byte[] data = new byte[indL];
        int ind = 0;
        if (type == H264_FrameTypes.I)
        {
            Buffer.BlockCopy(frameB.UnitSpecInitData, 0,
                data, ind, frameB.UnitSpecInitData.Length);
            ind += frameB.UnitSpecInitData.Length;
        }

        foreach (ByteSearch.ByteSegment buf in frameB.Segments)
        {
            Buffer.BlockCopy(buf.arr, buf.offset, data, ind, buf.count);
            ind += buf.count;
        }

        RawH264Frame frame = null;
        switch (type)
        {
            case H264_FrameTypes.P:
                if (!awaitingIFrame)
                {

                    var _frameFP = new RawH264PFrame(memoryManager.CreateReferencedBytesFrom(data));

                    TrackGovSize(_frameFP);
                    frame = _frameFP;
                }
                break;
            case H264_FrameTypes.I:
                var _frameFI = new RawH264IFrame(memoryManager.CreateReferencedBytesFrom(data));
                CreateRawH264IFrame(_frameFI);
                frame = _frameFI;
                awaitingIFrame = false;
                break;
            case H264_FrameTypes.B:
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }
        if (frame != null)
        {
            FrameReceived(frame);
        }
    }

    /// <summary>
    /// Needs count &gt;= 5 and offset+count within the array, with the NAL header at offset+4.
    /// Fragment headers are rewritten in place in the caller's bytes, and segments point into that
    /// array until the unit is emitted.
    /// </summary>
    public void ParseNalUnit(byte[] bytes, int offset, int count, bool lastNALOK, Guid frameId, ref long SOVerificationCode_ref)
    {
        if (bytes == null || count < 5 || bytes.Length - offset < count) return;
        headerOffset = 0;
        isFirstFragment = false;
        int type = GetNalType(bytes, offset + 4);
        if (type == 7 || type == 8)
        {
            // info data
            bool changed = false;
            if (type == 7)
            {
                // Compares the whole incoming range, prefix included, with the cached copy, so a
                // repeated SPS/PPS does not rebuild init data.
                if (!ByteSearch.RangeEquals(sps, 0, sps == null ? 0 : sps.Length, bytes, offset, count))
                {
                    // candidate new SPS
                    sps = new byte[count];
                    Array.Copy(bytes, offset, sps, 0, count);
                    changed = true;
                }
            }
            else if (!ByteSearch.RangeEquals(pps, 0, pps == null ? 0 : pps.Length, bytes, offset, count))
            {
                // candidate new PPS
                pps = new byte[count];
                Array.Copy(bytes, offset, pps, 0, count);
                changed = true;
            }
            if (changed && (sps != null && sps.Length != 0) && (pps != null && pps.Length != 0))
            {
                BuildSpecInitData();
            }
            return;
        }

        // check AU separation
        if (!parser.ContinueConditionCHECK() && type != 24 && type != 25)
            return;
        // calculating infos by slice header
        int profileLen = 1;

        if (type == 5 || type == 1)
        {
            // Fills frameBuffer.SliceType and globalFrameNum from the slice header. headerOffset 0
            // keeps the 4-byte prefix as the unit's start code.
            profileLen = parser.NALType5And1_DetectCALC(bytes, offset + 4, ref frameBuffer.SliceType, ref this.globalFrameNum);
            headerOffset = 0;
        }
        else if (type == 6) // NALU type SEI
        {
            return;
        }
        else if (type == 0 ||
                type == 2 ||
                type == 3 ||
                type == 4 ||
                (type >= 9 && type <= 23))
        {
            Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + type);
            return;
        }
        else if (type == 28) // NALU type FU-A
        {
            if (bytes.Length - offset < 6)
            {
                return;
            }
            // Тип FU = b[offset + 5], тип NALU = b[offset + 4]
            if ((bytes[offset + 5] & 0x80) == 0x80)
            {
                // first fragmented unit
                profileLen = parser.NALType5And1_DetectCALC(bytes, offset + 5, ref frameBuffer.SliceType, ref this.globalFrameNum);
                headerOffset = 5;
                // Takes the F/NRI bits from the indicator and the type from the FU header, e.g.
                // 0x7C and 0x85 give 0x60+0x05=0x65. The segment then starts at this rebuilt
                // header.
                bytes[offset + 5] = (byte)((bytes[offset + 4] & 0xE0) + (bytes[offset + 5] & 0x1F)); // reconstruction of header
                isFirstFragment = true;
            }
            else if ((bytes[offset + 5] & 0x40) == 0x40)
            {
                // last fragmented unit
                headerOffset = 6;
            }
            else
            {
                // in-between fragmented unit
                headerOffset = 6;
            }
        }
        else if (type == 24)
        {
            // Starts after the prefix and STAP header; each inner unit has a 16-bit big-endian
            // size.
            int pos = offset + 5;
            ushort len;
            byte[] rn;
            while (pos + 2 <= offset + count)
            {
                len = (ushort)((bytes[pos + 1]) | (bytes[pos] << 8));
                pos += 2;
                // A size running past offset+count stops unpacking and drops the rest of the
                // packet.
                if (len > offset + count - pos)
                    break;
                // A new zeroed buffer with rn[3]=1 gives the 00 00 00 01 prefix the recursive call
                // expects.
                rn = new byte[len + 4];
                rn[3] = 1;
                Buffer.BlockCopy(bytes, pos, rn, 4, len);
                // Passes lastNALOK only for the inner unit with no room for another size after it.
                // For example, with offset 0 and count 10, a 3-byte unit at pos 7 gives 7+3+2=12 >
                // 10.
                ParseNalUnit(rn, 0, rn.Length, lastNALOK && pos + len + 2 > offset + count, frameId, ref SOVerificationCode_ref);
                pos += len;
            }
            return;
        }
        else if (type == 29) // NALU type FU-B
        {
            // FU-B has two more bytes after the FU header, so every offset is two larger than in
            // FU-A.
            if (bytes.Length - offset < 8)
            {
                return;
            }
            // Тип FU = b[offset + 5], тип NALU = b[offset + 4]
            if ((bytes[offset + 5] & 0x80) == 0x80)
            {
                // first fragmented unit
                profileLen = parser.NALType5And1_DetectCALC(bytes, offset + 7, ref frameBuffer.SliceType, ref this.globalFrameNum);
                bytes[offset + 7] = (byte)((bytes[offset + 4] & 0xE0) + (bytes[offset + 5] & 0x1F)); // reconstruction of header
                isFirstFragment = true;
                headerOffset = 7;
            }
            else if ((bytes[offset + 5] & 0x40) == 0x40)
            {
                // last fragmented unit
                headerOffset = 8;
            }
            else
            {
                // in-between fragmented unit
                headerOffset = 8;
            }
        }
        else if (type == 25)
        {
            // Skips the prefix, the STAP-B header and two more bytes before the first size field.
            int pos = offset + 7;
            ushort len;
            byte[] rn;
            while (pos + 2 <= offset + count)
            {
                len = (ushort)((bytes[pos + 1]) | (bytes[pos] << 8));
                pos += 2;
                if (len > offset + count - pos)
                    break;
                rn = new byte[len + 4];
                rn[3] = 1;
                Buffer.BlockCopy(bytes, pos, rn, 4, len);
                ParseNalUnit(rn, 0, rn.Length, lastNALOK && pos + len + 2 > offset + count, frameId, ref SOVerificationCode_ref);
                pos += len;
            }
            return;
        }

        if (isFirstFragment)
        {
            frameBuffer.Segments.Add(
            new ByteSearch.ByteSegment(
                new byte[] { 0, 0, 0, 1 }, 0, 4
            ));
        }

        frameBuffer.Segments.Add(
            new ByteSearch.ByteSegment(
                bytes, offset + headerOffset, count - headerOffset
            ));
        globalFrameNumBase = globalFrameNum;
        // Emits on the caller's end marker. The segment list is cleared even if the unit was
        // dropped.
        if (lastNALOK)
        {
            EmitAccessUnit(frameBuffer, frameId, ref SOVerificationCode_ref);
            frameBuffer.Segments.Clear();
        }
    }


    /// <summary>
    /// Emits whatever is buffered without a last marker, but only once init data exists.
    /// </summary>
    public void FlushPending(Guid frameId, ref long SOVerificationCode_ref)
    {
        // Add finalizing NalUnit
        if (frameBuffer.Segments.Count >= 1 && frameBuffer.UnitSpecInitData != null)
        {
            EmitAccessUnit(frameBuffer, frameId, ref SOVerificationCode_ref);

            frameBuffer.Segments.Clear();
        }
    }
    #endregion H264
    protected RawH264IFrame CreateRawH264IFrame(RawH264IFrame rawFrame)
    {
        GovCounter = 0;
        rawFrame.SpecInitData = _recordingData;
        return (rawFrame as RawH264IFrame);
    }
    protected RawH264PFrame TrackGovSize(RawH264PFrame rawFrame)
    {
        if (++GovCounter > CameraSettings.MaxGovSize)
        {
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }
        return rawFrame as RawH264PFrame;
    }

    public class AccessUnit2
    {
        public byte[] UnitSpecInitData;
        public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();
        /// <summary>
        /// -1 means no slice header has been parsed into this unit yet, and EmitAccessUnit refuses
        /// it.
        /// </summary>
        public int SliceType = -1;

        public AccessUnit2()
        {
        }

        public AccessUnit2(byte[] specInitData)
        {
            UnitSpecInitData = specInitData;
        }
    }

    public delegate void FrameCallback(RawH264Frame frame);
}
