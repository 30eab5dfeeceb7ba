using System;
using System.Collections.Generic;

using Gardalor;

using Basic.Parsing.ContentLevel.H264;

public class H264StreamParser3
{
    /// <summary>
    /// Receives each completed frame. EmitFrame calls FrameReady directly, so a handler must be
    /// attached before marked units arrive.
    /// </summary>
    public delegate void FrameReadyHandler(Gardalor.Frames.Video.RawH264Frame _frame);

    protected IBytesMemoryManager MemoryManager;
    public H264StreamParser3.FrameReadyHandler FrameReady;
    /// <summary>
    /// SPS followed by PPS, each with the start code it arrived with. It stays null until
    /// BuildSpecInitData gets a result of 0 from ParameterSetParser.
    /// </summary>
    protected byte[] SpecInitData;

    /// <summary>
    /// Each 0,0,1 position returned by IndexOfSequence starts a unit that runs to the next position
    /// or to the end of data. A zero byte is put in front so each unit begins 0,0,0,1. Example: for
    /// 00 00 01 67 AA 00 00 01 68 BB, with positions 0 and 5 reported, the result is 00 00 00 01 67
    /// AA and 00 00 00 01 68 BB.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] data)
    {
        byte[] startCode = new byte[3] { 0, 0, 1 };
        List<byte[]> units = new List<byte[]>(4);
        if (data == null || startCode == null || data.Length < 1 || startCode.Length < 1)
        { return units; }
        int start = _9jssuMOBdrg7FXZsd82LRSXpeeG.IndexOfSequence(data, startCode, 0, data.Length);
        while (start >= 0)
        {
            if (start + startCode.Length > data.Length)
            { break; }
            int next = _9jssuMOBdrg7FXZsd82LRSXpeeG.IndexOfSequence(data, startCode, start + startCode.Length, data.Length - start - startCode.Length);
            // A later match is always past start, so any positive value is a real next code. A
            // negative result means this is the last unit, which takes the rest of data.
            if (next > 0)
            {
                byte[] unit = new byte[next - start + 1];
                unit[0] = 0;
                System.Buffer.BlockCopy(data, start, unit, 1, unit.Length - 1);
                units.Add(unit);
            }
            else
            {
                byte[] unit = new byte[data.Length - start + 1];
                unit[0] = 0;
                System.Buffer.BlockCopy(data, start, unit, 1, unit.Length - 1);
                units.Add(unit);
            }
            {
                // When there is no further match, next is negative, which ends the loop after the
                // last unit.
                start = next;
            }
        }
        return units;
    }

    protected Gardalor.Frames.RawFrame[] RawFrames;
    protected long ReservedCounterOne;
    protected long ReservedCounterTwo;
    protected long ReservedCounterThree;
    protected long GovFrameCount;
    protected bool AwaitingKeyFrame = true;

    private int lastFrameNumber;
    private int nalSliceType;

    protected SliceHeaderParser SliceParser = new SliceHeaderParser();
    protected SliceHeaderParser ParameterSetParser = new SliceHeaderParser();
    private byte[] sps;
    private byte[] pps;

    /// <summary>
    /// Collects the segments of the frame being assembled. Segments are cleared after each emit,
    /// but its NalSliceType keeps the last parsed value.
    /// </summary>
    private H264StreamParser3.FrameBuffer currentFrame = new H264StreamParser3.FrameBuffer();

    public H264StreamParser3()
    {
        MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16777216, 524288);
        RawFrames = new Gardalor.Frames.RawFrame[512];
    }

    public void Reset()
    {
        // After Reset, currentFrame.SpecInitData is null, so EmitFrame refuses every frame until a
        // fresh SPS and PPS pair has been accepted again.
        AwaitingKeyFrame = true;
        sps = null;
        pps = null;
        SpecInitData = null;
        currentFrame.Segments.Clear();
        currentFrame.SpecInitData = null;
        // Only SliceParser is replaced. ParameterSetParser keeps its instance.
        SliceParser = new SliceHeaderParser();
    }

    protected int GetNalUnitType(byte[] data, int offset)
    {
        // Takes the low five bits of the NAL header, for example 0x65 gives 5 (IDR slice) and 0x67
        // gives 7 (SPS).
        return data[offset] & 0x1f;
    }

    private void BuildSpecInitData()
    {
        // Both sps and pps are non-null here, because ParseNalUnit calls this only after checking
        // both.
        byte[] combined = new byte[sps.Length + pps.Length];
        System.Buffer.BlockCopy(sps, 0, combined, 0, sps.Length);
        System.Buffer.BlockCopy(pps, 0, combined, sps.Length, pps.Length);
        // A rejected pair leaves the previous SpecInitData, and what SliceParser was given,
        // unchanged.
        if (ParameterSetParser._s6AVB8b9y31aXiYWhyVbFEgZD5O(combined) == 0)
        {
            SpecInitData = combined;

            currentFrame.SpecInitData = SpecInitData;
            SliceParser._s6AVB8b9y31aXiYWhyVbFEgZD5O(SpecInitData);
        }
    }

    /// <summary>
    /// Only the I, P, B and other cases of frame.NalSliceType decide the output. A B frame, or any
    /// other type, throws after the buffer has been built.
    /// </summary>
    protected void EmitFrame(H264StreamParser3.FrameBuffer frame, Guid sourceId, ref long frameCounter)
    {
        if (frame.NalSliceType == -1)
        {
            Logger._NQUBI8xFyUa1p6d49IY89eqNiAm("frameBuffer.NALsliceType == -1");
            return;
        }
        if (frame.SpecInitData == null)
        {
            Logger._NQUBI8xFyUa1p6d49IY89eqNiAm("frameBuffer.SpecInitData == null");
            return;
        }
        H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(frame.NalSliceType);
        int size = 0;
        if (frameType == H264_FrameTypes.I)
        {
            size += frame.SpecInitData.Length;
        }
        foreach (_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment segment in frame.Segments)
        {
            size += segment._QRn1JITz6bS1GJGCaqMtyne6d5O;
        }
        byte[] bytes = null;
        bytes = new byte[size];
        int position = 0;
        if (frameType == H264_FrameTypes.I)
        {
            System.Buffer.BlockCopy(frame.SpecInitData, 0, bytes, position, frame.SpecInitData.Length);
            position += frame.SpecInitData.Length;
        }
        foreach (_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment segment in frame.Segments)
        {
            System.Buffer.BlockCopy(segment._SbVYluzAhPf5Bi8vDxhgtOJ1LeZ, segment._8Cr5HwhgfiZZqbECiKeCX7bESs2, bytes, position, segment._QRn1JITz6bS1GJGCaqMtyne6d5O);
            position += segment._QRn1JITz6bS1GJGCaqMtyne6d5O;
        }
        Gardalor.Frames.Video.RawH264Frame result = null;
        if (frameType == H264_FrameTypes.P)
        {
            if (!AwaitingKeyFrame)
            {
                Gardalor.Frames.Video.RawH264PFrame predictedFrame = new Gardalor.Frames.Video.RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(bytes));
                result = CheckGovLength(predictedFrame);
            }
        }
        else if (frameType == H264_FrameTypes.I)
        {
            Gardalor.Frames.Video.RawH264IFrame keyFrame = new Gardalor.Frames.Video.RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(bytes));
            result = AttachSpecInitData(keyFrame);
            AwaitingKeyFrame = false;
        }
        else if (frameType == H264_FrameTypes.B)
        {
            throw new System.Exception("Неверный тип КАДРА : тип кадра = B");
        }
        else
        {
            throw new System.Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }
        if (result != null)
        {
            FrameReady(result);
        }
    }

    /// <summary>
    /// Per-call scratch state that is reset at the top of each ParseNalUnit call. STAP recursion
    /// overwrites it, but those branches return right after the loop.
    /// </summary>
    private int payloadOffset;
    private bool insertStartCode;
    private int frameNumber;
    /// <summary>
    /// data[offset..offset+3] is taken to be a start code and data[offset+4] the NAL header.
    /// Start-code bytes are never checked. For FU types the method rewrites bytes inside the
    /// caller's buffer.
    /// </summary>
    public void ParseNalUnit(byte[] data, int offset, int length, bool marker, Guid sourceId, ref long frameCounter)
    {
        // Five bytes are the minimum for a start code plus one header byte. The second test keeps
        // offset+length inside data.
        if (data == null || length < 5 || data.Length - offset < length)
        {
            return;
        }
        payloadOffset = 0;
        insertStartCode = false;
        int nalType = GetNalUnitType(data, offset + 4);
        int sliceResult;
        if (nalType == 7 || nalType == 8)
        {
            bool updated = false;
            if (nalType == 7)
            {
                // A repeated, identical SPS is ignored, so SpecInitData is rebuilt only when the
                // parameter set is new or has changed. The copy includes the start code.
                if (!_9jssuMOBdrg7FXZsd82LRSXpeeG.RegionEquals(sps,
                                                               0,
                                                               sps == null ? 0 : sps.Length,
                                                               data,
                                                               offset,
                                                               length))
                {
                    sps = new byte[length];
                    System.Array.Copy(data, offset, sps, 0, length);
                    updated = true;
                }
            }
            else
            {
                if (!_9jssuMOBdrg7FXZsd82LRSXpeeG.RegionEquals(pps,
                                                               0,
                                                               pps == null ? 0 : pps.Length,
                                                               data,
                                                               offset,
                                                               length))
                {
                    pps = new byte[length];
                    System.Array.Copy(data, offset, pps, 0, length);
                    updated = true;
                }
            }
            // An SPS alone does nothing until a PPS is also held, and the reverse.
            if (updated && sps != null && pps != null &&
                sps.Length != 0 && pps.Length != 0)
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
        // Unless SliceParser._K3V3jG3lbAEuktv3vLvk3jSkHOf() returns true, every unit is dropped
        // here except STAP-A (24) and STAP-B (25). Aggregates go on so that each inner unit is
        // checked on its own when recursed.
        if (nalType != 24 && nalType != 25 && !SliceParser._K3V3jG3lbAEuktv3vLvk3jSkHOf())
        {
            return;
        }
        sliceResult = 1;
        // Types 1 and 5 are non-IDR and IDR slices. Their header is parsed from the NAL header
        // byte, and the whole unit, start code included, becomes one segment.
        if (nalType == 5 || nalType == 1)
        {
            sliceResult = SliceParser._gSneVlBoYVJ4NjUMasb4HLnV2KH(data,
                                                                   offset + 4,
                                                                   ref currentFrame.NalSliceType,
                                                                   ref frameNumber);
            payloadOffset = 0;
        }
        else if (nalType == 6)
        {
            return;
        }
        else if (nalType == 0 || nalType == 2 || nalType == 3 || nalType == 4 || (nalType >= 9 && nalType <= 23))
        {
            Logger._NQUBI8xFyUa1p6d49IY89eqNiAm("H.264 Предупреждение: пришел NalUnit с типом = " + nalType);
            return;
        }
        else if (nalType == 28)
        {
            if (length < 6)
            {
                return;
            }
            // 0x80 is the FU start bit. Only the first fragment carries the slice header, so only
            // it updates NalSliceType.
            if ((data[offset + 5] & 0x80) == 0x80)
            {
                sliceResult = SliceParser._gSneVlBoYVJ4NjUMasb4HLnV2KH(data,
                                                                       offset + 5,
                                                                       ref currentFrame.NalSliceType,
                                                                       ref frameNumber);
                payloadOffset = 5;
                // Rebuilds the original NAL header from the F and NRI bits of the FU indicator and
                // the type bits of the FU header. Example: indicator 0x7C and header 0x85 give
                // 0x60 + 0x05 = 0x65. A start code segment is queued before it, and the payload
                // begins at this rebuilt byte.
                data[offset + 5] = (byte)((data[offset + 4] & 0xE0) + (data[offset + 5] & 0x1F));
                insertStartCode = true;
            }
            else if ((data[offset + 5] & 0x40) == 0x40)
            {
                payloadOffset = 6;
            }
            else
            {
                payloadOffset = 6;
            }
        }
        else if (nalType == 24)
        {
            // Sub-units begin after the start code and the one-byte STAP-A header. Each is a
            // 16-bit big-endian size followed by that many bytes. Example: size bytes 00 05 give a
            // 5-byte unit.
            int position = offset + 5;
            while (position + 2 <= offset + length)
            {
                ushort unitLength = (ushort)(data[position + 1] | data[position] << 8);
                position += 2;
                // A truncated last sub-unit ends parsing, and the sub-units before it have already
                // been handled.
                if (position + unitLength > offset + length)
                {
                    break;
                }
                // Each sub-unit is copied into a new buffer behind 00 00 00 01, so the recursive
                // call sees the same layout as a single unit. The same marker is passed to every
                // sub-unit.
                byte[] unit = new byte[unitLength + 4];
                unit[3] = 1;
                System.Buffer.BlockCopy(data, position, unit, 4, (int)unitLength);
                ParseNalUnit(unit, 0, unit.Length, marker, sourceId, ref frameCounter);
                position += unitLength;
            }
            return;
        }
        else if (nalType == 29)
        {
            // Eight bytes cover the start code, the FU indicator, the FU header and the two-byte
            // DON.
            if (length < 8)
            {
                return;
            }
            if ((data[offset + 5] & 0x80) == 0x80)
            {
                sliceResult = SliceParser._gSneVlBoYVJ4NjUMasb4HLnV2KH(data,
                                                                       offset + 7,
                                                                       ref currentFrame.NalSliceType,
                                                                       ref frameNumber);
                // The FU-B variant carries a 2-byte DON after the FU header, so the rebuilt NAL
                // header goes to offset+7 and payload starts there; this also writes into the
                // caller's buffer.
                data[offset + 7] = (byte)((data[offset + 4] & 0xE0) + (data[offset + 5] & 0x1F));
                insertStartCode = true;
                payloadOffset = 7;
            }
            else if ((data[offset + 5] & 0x40) == 0x40)
            {
                payloadOffset = 7;
            }
            else
            {
                payloadOffset = 7;
            }
        }
        else if (nalType == 25)
        {
            // STAP-B puts a two-byte DON after its header, so sizes start three bytes after the
            // start code rather than one.
            int position = offset + 7;
            while (position + 2 <= offset + length)
            {
                ushort unitLength = (ushort)(data[position + 1] | data[position] << 8);
                position += 2;
                if (position + unitLength > offset + length)
                {
                    break;
                }
                byte[] unit = new byte[unitLength + 4];
                unit[3] = 1;
                System.Buffer.BlockCopy(data, position, unit, 4, (int)unitLength);
                ParseNalUnit(unit, 0, unit.Length, marker, sourceId, ref frameCounter);
                position += unitLength;
            }
            return;
        }
        if (insertStartCode)
        {
            currentFrame.Segments.Add(new _9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment(new byte[] { 0x00, 0x00, 0x00, 0x01 }, 0, 4));
        }
        // The segment covers data from offset+payloadOffset to the end of the unit.
        currentFrame.Segments.Add(new _9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment(data, offset + payloadOffset, length - payloadOffset));

        lastFrameNumber = frameNumber;
        if (marker)
        {
            // The finally clears segments even when EmitFrame throws, for example on a B frame or
            // an over-long GOV, so a bad frame does not leak into the next one.
            try
            {
                EmitFrame(currentFrame, sourceId, ref frameCounter);
            }
            finally
            {
                currentFrame.Segments.Clear();
            }
        }
    }

    /// <summary>
    /// Emits whatever is pending without waiting for a marker. It does nothing while no segment is
    /// queued or no parameter sets have been accepted.
    /// </summary>
    public void FlushFrame(Guid sourceId, ref long frameCounter)
    {
        if (currentFrame.Segments.Count < 1 || currentFrame.SpecInitData == null)
        {
            return;
        }
        EmitFrame(currentFrame, sourceId, ref frameCounter);
        currentFrame.Segments.Clear();
    }

    protected Gardalor.Frames.Video.RawH264IFrame AttachSpecInitData(Gardalor.Frames.Video.RawH264IFrame frame)
    {
        GovFrameCount = 0;
        frame.SpecInitData = SpecInitData;
        return frame;
    }

    protected Gardalor.Frames.Video.RawH264PFrame CheckGovLength(Gardalor.Frames.Video.RawH264PFrame frame)
    {
        if ((++GovFrameCount) > _aFxs2n9PVQtIA1YCpDXepurE8Gm.MaxGovLength)
        {
            throw new System.ApplicationException("Слишком большой размер GOV (более " + _aFxs2n9PVQtIA1YCpDXepurE8Gm.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");
        }
        return frame;
    }

    public class FrameBuffer
    {
        public byte[] SpecInitData;
        public List<_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment> Segments = new List<_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment>();
        /// <summary>
        /// -1 means no slice header has been parsed yet. EmitFrame logs and returns for such a
        /// buffer.
        /// </summary>
        public int NalSliceType = -1;
        public FrameBuffer()
        { }
        public FrameBuffer(byte[] specInitData)
        {
            SpecInitData = specInitData;
        }
    }
}
