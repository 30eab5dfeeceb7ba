using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

using Basic.Parsing.ContentLevel.H264;
using H264Utils = ByteSearch;

public class H264FrameAssembler8
{
    /// <summary>
    /// Разбивает поданный буфер на массив меньших буферов-кск кадров начинающихся
    /// последовательость [0, 0, 1].
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] buffer)
    {
        // The search pattern is the three-byte code, but each piece gets one extra leading zero. A
        // unit found after 00 00 01 therefore comes out with a four-byte 00 00 00 01 prefix.
        byte[] startCode = new byte[] { 0, 0, 1 };

        List<byte[]> result = new List<byte[]>(4);
        if ((buffer == null) || (startCode == null) ||
           (buffer.Length < 1) || (startCode.Length < 1))
        {
            return result;
        }

        int start = H264Utils.IndexOfSequence(buffer, startCode, 0, buffer.Length);

        while (start >= 0)
        {
            if (start + startCode.Length > buffer.Length)
                break;

            // The search starts just past the current code, so next is either greater than start
            // or negative. Example: codes at 0 and 9 give start 0 and next 9, so the unit is 10
            // bytes, a zero followed by bytes 0 to 8.
            int next = H264Utils.IndexOfSequence(buffer, startCode, start + startCode.Length, buffer.Length - start - startCode.Length);

            if (next > 0)
            {
                byte[] unit = new byte[next - start + 1];
                unit[0] = 0;
                System.Buffer.BlockCopy(buffer, start, unit, 1, unit.Length - 1);
                result.Add(unit);
            }
            else
            {
                // No further code was found, so the rest of the buffer becomes the last unit and
                // next (negative) ends the loop.
                byte[] tail = new byte[buffer.Length - start + 1];
                tail[0] = 0;
                System.Buffer.BlockCopy(buffer, start, tail, 1, tail.Length - 1);
                result.Add(tail);
            }

            start = next;
        }

        return result;
    }

    protected bool AwaitingKeyFrame = true;
    protected SliceHeaderParser Parser = new SliceHeaderParser();
    /// <summary>
    /// Checks each new SPS plus PPS pair before it replaces SpecInitData, so the main Parser only
    /// ever sees a pair that parsed with result 0.
    /// </summary>
    protected SliceHeaderParser SpsPpsValidator = new SliceHeaderParser();
    public delegate void FrameReadyHandler(RawH264Frame _frame);

    protected IBytesMemoryManager MemoryManager;
    public FrameReadyHandler FrameReady;

    private FrameBuffer _frameBuffer = new FrameBuffer();

    protected byte[] SpecInitData;
    protected RawFrame[] RawFrames;

    protected long StartTimestamp;
    protected long LastTimestamp;
    protected long FrameTimestamp;
    protected long GovFrameCount;

    public H264FrameAssembler8()
    {
        MemoryManager = MemoryManagerFactory.
            GetDefaultProvider().
            CreateBytesMemoryManager(16777216L, 524288);

        RawFrames = new RawFrame[512];
    }

    public void Reset()
    {
        AwaitingKeyFrame = true;
        _sps = null;
        _pps = null;
        SpecInitData = null;
        Parser = new SliceHeaderParser();
    }

    /// <summary>
    /// Reads the low five bits of the NAL header byte, for example 0x65 gives 5 (IDR slice) and
    /// 0x67 gives 7 (SPS).
    /// </summary>
    protected int GetNalUnitType(byte[] data, int offset)
    {
        return data[offset] & 0x1F;
    }

    private byte[] _sps;
    private byte[] _pps;

    private void UpdateSpecInitData()
    {
        byte[] combined = new byte[_sps.Length + _pps.Length];

        System.Buffer.BlockCopy(_sps, 0, combined, 0, _sps.Length);
        System.Buffer.BlockCopy(_pps, 0, combined, _sps.Length, _pps.Length);

        if (SpsPpsValidator.Parse(combined) == 0)
        {
            SpecInitData = combined;
            _frameBuffer.SpecInitData = SpecInitData;
            Parser.Parse(SpecInitData);
        }
    }

    /// <summary>
    /// Returns without output if no slice type was parsed into the buffer or no parameter sets are
    /// attached to it.
    /// </summary>
    protected void DecodeFrame(FrameBuffer frameBuffer, Guid sourceId, ref long frameNumber)
    {
        if (frameBuffer.SliceType == -1) { Logger.Log("frameBuffer.NALsliceType == -1"); return; }
        if (frameBuffer.SpecInitData == null) { Logger.Log("frameBuffer.SpecInitData == null"); return; }

        H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(frameBuffer.SliceType);

        int size = 0;
        if (frameType == H264_FrameTypes.I)
            size += frameBuffer.SpecInitData.Length;

        foreach (H264Utils.NalSegment segment in frameBuffer.Segments)
            size += segment.Length;

        byte[] data = null;
        data = new byte[size];

        int position = 0;
        if (frameType == H264_FrameTypes.I)
        {
            System.Buffer.BlockCopy(frameBuffer.SpecInitData, 0, data, position, frameBuffer.SpecInitData.Length);
            position += frameBuffer.SpecInitData.Length;
        }

        foreach (H264Utils.NalSegment segment in frameBuffer.Segments)
        {
            System.Buffer.BlockCopy(segment.Buffer, segment.Offset, data, position, segment.Length);
            position += segment.Length;
        }

        RawH264Frame frame = null;
        switch (frameType)
        {
            case H264_FrameTypes.P:
                if (!AwaitingKeyFrame)
                {
                    RawH264PFrame pFrame = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(data));
                    frame = CountGovFrame(pFrame);
                }
                break;
            case H264_FrameTypes.I:
                RawH264IFrame iFrame = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(data));
                frame = AttachParameterSets(iFrame);
                AwaitingKeyFrame = false;
                break;
            case H264_FrameTypes.B:
                throw new System.Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                Logger.Log("Неверный тип КАДРА (кадр " + frameNumber + " не является I, P, B)");
                break;
        }

        if (frame != null)
        {
            // FrameReady must be assigned before the first complete frame, because invoking a null
            // delegate throws.
            FrameReady(frame);
        }
    }

    private int _previousFrameNumber;
    private int _sliceType;
    private int _payloadOffset;
    private bool _insertStartCode;
    private int _frameNumber;

    /// <summary>
    /// data at offset must start with a four-byte start code, because the NAL header is read at
    /// offset + 4. Parameter-set units only update state, while slice and fragment payloads are
    /// added to the shared buffer until a unit with marker set completes the frame.
    /// </summary>
    public void ProcessNalUnit(byte[] data, int offset, int length, bool marker, Guid sourceId, ref long frameNumber)
    {
        if (data == null || length < 5 || data.Length - offset < length)
            return;

        _payloadOffset = 0;
        _insertStartCode = false;
        
        int nalType = GetNalUnitType(data, offset + 4);

        // Новые параметры
        if (nalType == 7 || nalType == 8)
        {
            bool reparsesisnecessary = false;

            if (nalType == 7)
            {
                // The stored SPS is replaced and the pair rebuilt only when the incoming bytes
                // differ, so repeated identical parameter sets cost a comparison and nothing more.
                if (!H264Utils.RegionEquals(_sps, 0,
                    _sps == null ? 0 : _sps.Length, data, offset, length))
                {
                    _sps = new byte[length];
                    System.Array.Copy(data, offset, _sps, 0, length);
                    reparsesisnecessary = true;
                }
            }
            else
            {
                if (!H264Utils.RegionEquals(_pps, 0,
         _pps == null ? 0 : _pps.Length, data, offset, length))
                {
                    _pps = new byte[length];
                    System.Array.Copy(data, offset, _pps, 0, length);
                    reparsesisnecessary = true;
                }
            }

            if (reparsesisnecessary)
            {
                if (_sps != null && _pps != null &&
                    _sps.Length != 0 && _pps.Length != 0)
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
            }

            return;
        }

        // Slice data is dropped until the parser reports that it has received parameter sets.
        if (!Parser.NewSPSandPPSreceived())
            return;

        int IsFirstMacroblockInSlice = 1;

        if (nalType == 5 || nalType == 1)
        {
            // The unit's bytes are added only when this call returns 0 and the unit is at least 7
            // bytes long.
            IsFirstMacroblockInSlice = Parser.DecodeNalUnitAndSEI(data, offset + 4, ref _frameBuffer.SliceType, ref _frameNumber);
            if (length < 7 || IsFirstMacroblockInSlice != 0) return;
            _payloadOffset = 0;
        }
        else if (nalType == 6)
        {
            return;
        }
        else if (nalType == 0 || nalType == 2 || nalType == 3 || nalType == 4 || (nalType >= 9 && nalType <= 23))
        {
            Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + nalType);
            return;
        }
        else if (nalType == 28)
        {
            if (data.Length - offset < 6) return;
            // FU-A start fragment: the original NAL header is rebuilt from the F and NRI bits of
            // the indicator and the type bits of the FU header. It is written into the caller's
            // array at offset + 5, and a separate start-code segment is queued in front of it.
            if ((data[offset + 5] & 0x80) == 0x80)
            {
                IsFirstMacroblockInSlice = Parser.DecodeNalUnitAndSEI(data, offset + 5, ref _frameBuffer.SliceType, ref _frameNumber);
                _payloadOffset = 5;
                data[offset + 5] = (byte)((data[offset + 4] & 0xE0) + (data[offset + 5] & 0x1F));
                _insertStartCode = true;
            }
            else if ((data[offset + 5] & 0x40) == 0x40)
            {
                // Middle and end fragments skip the prefix, FU indicator and FU header, so only
                // the slice bytes at offset + 6 are added.
                _payloadOffset = 6;
            }
            else
            {
                _payloadOffset = 6;
            }
        }
        else if (nalType == 24)
        {
            int position = offset + 5;
            while (position + 2 <= offset + length)
            {
                // Aggregated unit sizes are 16-bit big-endian. Each unit is given a 00 00 00 01
                // prefix and fed back through this method. The packet's marker is passed only to
                // the last inner unit, so all slices of the packet end up in one frame.
                ushort unitSize = (ushort)(data[position + 1] | (data[position] << 8));
                position += 2;
                // Example: offset 0, length 20, sizes read at bytes 5 and 6, so position becomes
                // 7. A size above 13 ends the loop without processing that unit.
                if (unitSize > offset + length - position)
                    break;
                byte[] unit = new byte[unitSize + 4];
                unit[3] = 1;
                System.Buffer.BlockCopy(data, position, unit, 4, unitSize);
                ProcessNalUnit(unit, 0, unit.Length, marker && position + unitSize + 2 > offset + length, sourceId, ref frameNumber);
                position += unitSize;
            }
            return;
        }
        else if (nalType == 29)
        {
            // FU-B needs bytes up to offset + 7.
            if (data.Length - offset < 8) return;
            if ((data[offset + 5] & 0x80) == 0x80)
            {
                // FU-B start fragment: the rebuilt header is written at offset + 7, over the low
                // DON byte, and the segment starts there.
                data[offset + 7] = (byte)((data[offset + 4] & 0xE0) + (data[offset + 5] & 0x1F));
                IsFirstMacroblockInSlice = Parser.DecodeNalUnitAndSEI(data, offset + 7, ref _frameBuffer.SliceType, ref _frameNumber);
                _insertStartCode = true;
                _payloadOffset = 7;
            }
            else if ((data[offset + 5] & 0x40) == 0x40)
            {
                // Middle and end FU-B fragments skip the prefix, indicator, header and the
                // two-byte DON, leaving the payload at offset + 8.
                _payloadOffset = 8;
            }
            else
            {
                _payloadOffset = 8;
            }
        }
        else if (nalType == 25)
        {
            // STAP-B carries a two-byte DON after its header, so the first unit size is read at
            // offset + 7 instead of offset + 5.
            int position = offset + 7;
            while (position + 2 <= offset + length)
            {
                ushort unitSize = (ushort)(data[position + 1] | (data[position] << 8));
                position += 2;
                if (unitSize > offset + length - position)
                    break;
                byte[] unit = new byte[unitSize + 4];
                unit[3] = 1;
                System.Buffer.BlockCopy(data, position, unit, 4, unitSize);
                ProcessNalUnit(unit, 0, unit.Length, marker && position + unitSize + 2 > offset + length, sourceId, ref frameNumber);
                position += unitSize;
            }
            return;
        }

        if (_insertStartCode)
            _frameBuffer.Segments.Add(new H264Utils.NalSegment(new byte[4] { 0, 0, 0, 1 }, 0, 4));

        _frameBuffer.Segments.Add(new H264Utils.NalSegment(data, offset + _payloadOffset, length - _payloadOffset));
        _previousFrameNumber = _frameNumber;

        // The marker flag closes the frame. The segments are cleared after decoding, but SliceType
        // and SpecInitData stay in the buffer for the next frame.
        if (marker)
        {
            DecodeFrame(_frameBuffer, sourceId, ref frameNumber);
            _frameBuffer.Segments.Clear();
        }
    }

    /// <summary>
    /// Emits segments already collected without waiting for a marker. It does nothing if the buffer
    /// is empty or no parameter sets have been accepted.
    /// </summary>
    public void FlushFrame(Guid sourceId, ref long frameNumber)
    {
        if (_frameBuffer.Segments.Count < 1 || _frameBuffer.SpecInitData == null)
            return;

        DecodeFrame(_frameBuffer, sourceId, ref frameNumber);
        _frameBuffer.Segments.Clear();
    }

    public class FrameBuffer
    {
        public byte[] SpecInitData;
        public List<H264Utils.NalSegment> Segments = new List<H264Utils.NalSegment>();

        /// <summary>
        /// -1 means no slice header has been parsed into this buffer yet, and DecodeFrame refuses
        /// to build a frame in that state.
        /// </summary>
        public int SliceType = -1;

        public FrameBuffer() { }
        public FrameBuffer(byte[] specInitData) { SpecInitData = specInitData; }
    }

    protected RawH264IFrame AttachParameterSets(RawH264IFrame frame) {
        GovFrameCount = 0L;
        frame.SpecInitData = SpecInitData;
        return frame;
    }

    protected RawH264PFrame CountGovFrame(RawH264PFrame frame)
    {
        if (++GovFrameCount > CameraSettings.MaxGovSize)
        {
            throw new System.ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }

        return frame;
    }
}
