using System;
using System.Collections.Generic;
using Basic.Parsing.ContentLevel.H264;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using ByteArrayHelper = ByteSearch;

public class H264FrameExtractor
{
    protected Gardalor.IBytesMemoryManager BytesMemory;

    public FrameHandler FrameReceived;
    protected byte[] SpecInitData;
    protected RawFrame[] RawFrames;
    protected long ReceivedFrameCount;
    protected long LostFrameCount;
    protected long LastTimestamp;
    protected long GovCounter;
    private int _lastFrameNumber;
    private byte[] _sps;
    private byte[] _pps;
    private int _payloadOffset;
    private bool _insertStartCode;
    private int _frameNumber;

    /// <summary>
    /// Splits an Annex B byte stream on three-byte 00 00 01 start codes. Each unit runs from its
    /// start code to the next one, with an extra leading zero so it begins with 00 00 00 01. Bytes
    /// before the first start code are dropped, and null or empty input gives an empty list.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] data)
    {
        byte[] startCode = new byte[] { 0x0, 0x0, 0x1 };
        List<byte[]> result = new List<byte[]>(4);
        if (data == null || startCode == null || data.Length < 1 || startCode.Length < 1)
        {
            return result;
        }

        {
            int start = ByteArrayHelper.IndexOfSequence(data, startCode, 0, data.Length);
            int next;
            while (start >= 0)
            {
                if (start + startCode.Length > data.Length)
                {
                    break;
                }
                // The search starts just past the current start code, so the same code is never
                // found again. A result of -1 makes the else branch take the rest of the data and
                // then ends the loop through start = next.
                next = ByteArrayHelper.IndexOfSequence(data, startCode, start + startCode.Length, data.Length - start - startCode.Length);
                if (next > 0)
                {
                    // Example: for 00 00 01 67 AA 00 00 01 68 BB, start is 0 and next is 5. The
                    // unit is 6 bytes, 00 00 00 01 67 AA, and the last unit is 00 00 00 01 68 BB.
                    byte[] unit = new byte[next - start + 1];
                    unit[0] = 0x0;
                    Buffer.BlockCopy(data, start, unit, 1, unit.Length - 1);
                    result.Add(unit);
                }
                else
                {
                    byte[] lastUnit = new byte[data.Length - start + 1];
                    lastUnit[0] = 0x0;
                    Buffer.BlockCopy(data, start, lastUnit, 1, lastUnit.Length - 1);
                    result.Add(lastUnit);
                }

                start = next;
            }
        }

        return result;
    }

    protected bool AwaitingIFrame = true;

    protected SliceHeaderParser SpsParser = new SliceHeaderParser();

    protected SliceHeaderParser PpsParser = new SliceHeaderParser();

    /// <summary>
    /// Collects the segments of the frame being assembled. ParseNalUnit fills it, and it is cleared
    /// after each EmitFrame call that ParseNalUnit or Flush makes.
    /// </summary>
    private AccessUnit _accessUnit = new AccessUnit();

    public H264FrameExtractor()
    {
        BytesMemory = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(0x1000000, 0x80000);
        RawFrames = new RawFrame[0x200];
    }

    public delegate void FrameHandler(RawH264Frame _frame);

    public void Reset()
    {
        AwaitingIFrame = true;
        _sps = null;
        _pps = null;
        SpecInitData = null;
        SpsParser = new SliceHeaderParser();
        _accessUnit = new AccessUnit();
    }

    /// <summary>
    /// Reads the low five bits of the NAL header byte. For example, 0x67 &amp; 0x1f = 7, which is
    /// an SPS, and 0x65 gives 5, an IDR slice.
    /// </summary>
    protected int GetNalUnitType(byte[] buffer, int offset)
    {
        return buffer[offset] & 0x1f;
    }

    /// <summary>
    /// Joins the stored SPS and PPS, each still with its four-byte prefix, in that order. The
    /// result is accepted only when PpsParser returns 0; otherwise the previous SpecInitData stays
    /// in use.
    /// </summary>
    private void UpdateSpecInitData()
    {
        byte[] combined = new byte[_sps.Length + _pps.Length];
        Buffer.BlockCopy(_sps, 0, combined, 0, _sps.Length);
        Buffer.BlockCopy(_pps, 0, combined, _sps.Length, _pps.Length);
        if (PpsParser.ParseSpecInitData(combined) == 0)
        {
            SpecInitData = combined;
            _accessUnit.SpecInitData = SpecInitData;
            SpsParser.ParseSpecInitData(SpecInitData);
        }
    }

    /// <summary>
    /// Only ParseNalUnit and Flush call this. A frame is never built before a slice header has set
    /// SliceType or before parameter sets exist. The caller clears the segment list afterwards.
    /// </summary>
    protected void EmitFrame(H264FrameExtractor.AccessUnit unit, Guid sourceId, ref long timestamp)
    {
        if (unit.SliceType == -1)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }

        if (unit.SpecInitData == null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }

        H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(unit.SliceType);
        int size = 0;
        if (frameType == H264_FrameTypes.I)
        {
            size += unit.SpecInitData.Length;
        }

        foreach (ByteArrayHelper.NalSegment segment in unit.NalUnits)
        {
            size += segment.Length;
        }

        byte[] data = null;
        data = new byte[size];
        {
            int position = 0;
            if (frameType == H264_FrameTypes.I)
            {
                Buffer.BlockCopy(unit.SpecInitData, 0, data, position, unit.SpecInitData.Length);
                position += unit.SpecInitData.Length;
            }

            foreach (ByteArrayHelper.NalSegment segment in unit.NalUnits)
            {
                Buffer.BlockCopy(segment.Data, segment.Offset, data, position, segment.Length);
                position += segment.Length;
            }

            RawH264Frame frame = null;
            switch (frameType)
            {
                case H264_FrameTypes.P:
                    if (!AwaitingIFrame)
                    {
                        RawH264PFrame pFrame = new RawH264PFrame(BytesMemory.CreateReferencedBytesFrom(data));
                        frame = PreparePFrame(pFrame);
                    }

                    break;
                case H264_FrameTypes.I:
                    RawH264IFrame iFrame = new RawH264IFrame(BytesMemory.CreateReferencedBytesFrom(data));
                    frame = PrepareIFrame(iFrame);
                    AwaitingIFrame = false;
                    break;
                case H264_FrameTypes.B:
                    throw new Exception("Неверный тип КАДРА : тип кадра = B");
                default:
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
            }

            if (frame != null)
            {
                // FrameReceived is called synchronously on the caller's thread, before the caller
                // clears the segment list.
                FrameReceived(frame);
            }
        }
    }

    /// <summary>
    /// Expects a four-byte prefix before the NAL header, which is why the type is read at offset +
    /// 4. Input that is null, shorter than 5 bytes or runs past the buffer is ignored.
    /// </summary>
    public void ParseNalUnit(byte[] buffer, int offset, int length, bool marker, Guid sourceId, ref long timestamp)
    {
        if (buffer == null || length < 5 || buffer.Length - offset < length)
        {
            return;
        }

        _payloadOffset = 0;
        _insertStartCode = false;
        int nalType = GetNalUnitType(buffer, offset + 4);
        // SPS and PPS are stored only when their bytes differ from the cached copy, and they are
        // never added to a frame. Repeated identical parameter sets therefore cause no reparse.
        if (nalType == 7 || nalType == 8)
        {
            bool changed = false;
            if (nalType == 7)
            {
                if (!ByteArrayHelper.RegionEquals(_sps, 0, _sps == null ? 0 : _sps.Length, buffer, offset, length))
                {
                    _sps = new byte[length];
                    Array.Copy(buffer, offset, _sps, 0, length);
                    changed = true;
                }
            }
            else
            {
                if (!ByteArrayHelper.RegionEquals(_pps, 0, _pps == null ? 0 : _pps.Length, buffer, offset, length))
                {
                    _pps = new byte[length];
                    Array.Copy(buffer, offset, _pps, 0, length);
                    changed = true;
                }
            }

            if (changed && _sps != null && _pps != null && _sps.Length != 0 && _pps.Length != 0)
            {
                if (SpecInitData == null)
                {
                    UpdateSpecInitData();
                    return;
                }

                UpdateSpecInitData();
            }

            return;
        }

        // Slices and fragments are dropped until accepted parameter sets have made SpsParser
        // ready.
        if (!SpsParser.IsReady())
        {
            return;
        }

        int sliceHeaderResult = 1;
        if (nalType == 5 || nalType == 1)
        {
            // Types 1 and 5 are whole slices. The header parse writes the slice type into the
            // access unit, and the segment keeps the buffer's own four-byte prefix because the
            // payload offset stays at 0.
            sliceHeaderResult = SpsParser.ParseSliceHeader(buffer, offset + 4, ref _accessUnit.SliceType, ref _frameNumber);
            _payloadOffset = 0;
        }
        else
        {
            // SEI units (type 6) are dropped without logging.
            if (nalType == 6)
            {
                return;
            }

            switch (nalType)
            {
                case 2:
                case 3:
                case 4:
                case 0:
                    Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + nalType);
                    return;
                default:
                    if (nalType >= 9 && nalType <= 23)
                    {
                        Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + nalType);
                        return;
                    }

                    // FU-A. Byte offset + 4 is the FU indicator and offset + 5 the FU header,
                    // whose top bit marks the first fragment. The first fragment is parsed while
                    // that byte still holds the FU header. The byte is then rewritten as a NAL
                    // header from the indicator's top three bits and the header's type bits, and a
                    // separate 00 00 00 01 segment is placed before it.
                    if (nalType == 28)
                    {
                        if (buffer.Length - offset < 6)
                        {
                            return;
                        }

                        if ((buffer[offset + 5] & 0x80) == 0x80)
                        {
                            sliceHeaderResult = SpsParser.ParseSliceHeader(buffer, offset + 5, ref _accessUnit.SliceType, ref _frameNumber);
                            _payloadOffset = 5;
                            buffer[offset + 5] = (byte)((buffer[offset + 4] & 0xe0) + (buffer[offset + 5] & 0x1f));
                            _insertStartCode = true;
                        }
                        else if ((buffer[offset + 5] & 0x40) == 0x40)
                        {
                            // Later fragments skip the prefix, indicator and header, so their
                            // bytes join straight onto the preceding fragment's data.
                            _payloadOffset = 6;
                        }
                        else
                        {
                            _payloadOffset = 6;
                        }
                    }
                    else if (nalType == 24)
                    {
                        // STAP-A. Starting after the prefix and STAP header, each unit has a
                        // two-byte big-endian size. Each unit is copied behind a 00 00 00 01
                        // prefix and parsed recursively. The loop stops when a declared size is
                        // larger than the bytes left.
                        int position = offset + 5;
                        while (position + 1 < offset + length)
                        {
                            ushort unitSize = (ushort)(buffer[position + 1] | (buffer[position] << 8));
                            position += 2;
                            if (unitSize > offset + length - position)
                            {
                                break;
                            }

                            byte[] unit = new byte[unitSize + 4];
                            unit[3] = 0x01;
                            Buffer.BlockCopy(buffer, position, unit, 4, unitSize);
                            // The marker is passed on only to a unit that ends within one byte of
                            // the packet end. Example: offset 0 and length 20, with a size read
                            // leaving position 7 and size 12, gives 7 + 12 + 1 = 20 >= 20, so the
                            // flag is kept.
                            ParseNalUnit(unit, 0, unit.Length, marker && position + unitSize + 1 >= offset + length, sourceId, ref timestamp);
                            position += unitSize;
                        }

                        return;
                    }
                    else if (nalType == 29)
                    {
                        if (buffer.Length - offset < 8)
                        {
                            return;
                        }

                        if ((buffer[offset + 5] & 0x80) == 0x80)
                        {
                            sliceHeaderResult = SpsParser.ParseSliceHeader(buffer, offset + 7, ref _accessUnit.SliceType, ref _frameNumber);
                            buffer[offset + 7] = (byte)((buffer[offset + 4] & 0xe0) + (buffer[offset + 5] & 0x1f));
                            _insertStartCode = true;
                            _payloadOffset = 7;
                        }
                        else if ((buffer[offset + 5] & 0x40) == 0x40)
                        {
                            _payloadOffset = 8;
                        }
                        else
                        {
                            _payloadOffset = 8;
                        }
                    }
                    else if (nalType == 25)
                    {
                        // STAP-B. Same walk as STAP-A, but it starts two bytes later, at offset +
                        // 7.
                        int position = offset + 7;
                        while (position + 1 < offset + length)
                        {
                            ushort unitSize = (ushort)(buffer[position + 1] | (buffer[position] << 8));
                            position += 2;
                            if (unitSize > offset + length - position)
                            {
                                break;
                            }

                            byte[] unit = new byte[unitSize + 4];
                            unit[3] = 0x01;
                            Buffer.BlockCopy(buffer, position, unit, 4, unitSize);
                            ParseNalUnit(unit, 0, unit.Length, marker && position + unitSize + 1 >= offset + length, sourceId, ref timestamp);
                            position += unitSize;
                        }

                        return;
                    }
                    // Types not handled above, such as 26, 27, 30 and 31, fall through here. They
                    // are appended whole with payload offset 0.
                    break;
            }
        }

        if (_insertStartCode)
        {
            _accessUnit.NalUnits.Add(new ByteArrayHelper.NalSegment(new byte[] { 0x0, 0x0, 0x0, 0x1 }, 0, 4));
        }

        // The segment records the caller's buffer with an offset and length. Bytes are copied out
        // of segment.Data only when EmitFrame assembles the frame.
        _accessUnit.NalUnits.Add(new ByteArrayHelper.NalSegment(buffer, offset + _payloadOffset, length - _payloadOffset));
        _lastFrameNumber = _frameNumber;
        // The marker flag marks the last packet of a frame, which triggers assembly and empties
        // the segment list for the next frame.
        if (marker)
        {
            EmitFrame(_accessUnit, sourceId, ref timestamp);
            _accessUnit.NalUnits.Clear();
        }
    }

    /// <summary>
    /// Emits whatever has been collected without waiting for a marker, for example at the end of a
    /// stream. It does nothing when there are no segments or no parameter sets yet.
    /// </summary>
    public void Flush(Guid sourceId, ref long timestamp)
    {
        if (_accessUnit.NalUnits.Count < 1 || _accessUnit.SpecInitData == null)
        {
            return;
        }

        EmitFrame(_accessUnit, sourceId, ref timestamp);
        _accessUnit.NalUnits.Clear();
    }

    protected RawH264IFrame PrepareIFrame(RawH264IFrame frame)
    {
        GovCounter = 0;
        frame.SpecInitData = SpecInitData;
        return frame;
    }

    protected RawH264PFrame PreparePFrame(RawH264PFrame frame)
    {
        if (++GovCounter > CameraSettings.MaxGovSize)
        {
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }

        return frame;
    }

    /// <summary>
    /// One frame in progress: its parameter sets, its byte segments in arrival order, and the slice
    /// type from the most recent parsed slice header, which is -1 until one is parsed.
    /// </summary>
    public class AccessUnit
    {
        public byte[] SpecInitData;

        public List<ByteArrayHelper.NalSegment> NalUnits = new List<ByteArrayHelper.NalSegment>();

        public int SliceType = -1;

        public AccessUnit()
        {
        }

        public AccessUnit(byte[] specInitData)
        {
            SpecInitData = specInitData;
        }
    }
}
