using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

public class H264StreamParser
{
    private const int NalSlice = 1;
    private const int NalIdrSlice = 5;
    private const int NalSei = 6;
    private const int NalSps = 7;
    private const int NalPps = 8;
    private const int NalStapA = 24;
    private const int NalStapB = 25;
    private const int NalFuA = 28;
    private const int NalFuB = 29;

    /// <summary>
    /// Collects one frame: SpecInitData holds the joined SPS and PPS, NalUnits holds the byte
    /// ranges to concatenate in order, and SliceType stays -1 until a slice header is parsed, which
    /// EmitFrame treats as nothing to emit.
    /// </summary>
    public class FrameBuffer
    {
        public byte[] SpecInitData;

        public List<ByteSearch.ByteSegment> NalUnits =
         new List<ByteSearch.ByteSegment>();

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
    /// Cuts the data at each 00 00 01 delimiter. Each part runs from its delimiter to the next one,
    /// or to the end, and gets an extra leading 0x00, giving a four-byte start code. For example,
    /// if the next delimiter begins 5 bytes later, the part is 6 bytes: 00, then 00 00 01 and the
    /// two bytes after it. Null or empty input returns an empty list.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] data)
    {
        byte[] delimeter = { 0x00, 0x00, 0x01 };

        List<byte[]> list = new List<byte[]>(4);

        if (data == null || delimeter == null || data.Length < 1 ||
            delimeter.Length < 1)
            return list;

        int index = ByteSearch.IndexOf2(data, delimeter, 0, data.Length);
        while (index >= 0)
        {
            if (index + delimeter.Length > data.Length)
                break;

            int index2 = ByteSearch.IndexOf2(
                                    data, delimeter, index + delimeter.Length,
                                                    data.Length - index - delimeter.Length);

            if (index2 > 0)
            {
                byte[] part = new byte[index2 - index + 1];

                part[0] = 0x00;

                System.Buffer.BlockCopy(
                    data, index, part, 1, part.Length - 1);

                list.Add(part);
            }
            else
            {
                byte[] part = new byte[(data.Length - index + 1)];

                part[0] = 0x00;

                System.Buffer.BlockCopy(
                    data, index, part, 1, part.Length - 1);
                list.Add(part);
            }

            index = index2;
        }

        return list;
    }

    public delegate void FrameReceivedHandler(Gardalor.Frames.Video.RawH264Frame _frame);

    protected Gardalor.IBytesMemoryManager BytesMemory;

    public H264StreamParser.FrameReceivedHandler FrameHandler;

    protected bool AwaitingKeyFrame = true;

    /// <summary>
    /// FrameState parses slice headers and is loaded only with parameter sets that CheckState has
    /// already parsed successfully, so a bad SPS/PPS pair does not replace a working one.
    /// </summary>
    protected SliceHeaderParser FrameState =
        new SliceHeaderParser();

    protected SliceHeaderParser CheckState =
        new SliceHeaderParser();

    protected byte[] SpecInitData;

    protected Gardalor.Frames.RawFrame[] FramePool;

    protected long BaseTimestamp;

    protected long CurrentTimestamp;

    protected long PreviousTimestamp;

    protected long GopFrameCount;

    private int _lastFrameNum;

    private int _sliceType;

    private byte[] _sps;

    private byte[] _pps;

    private int _payloadOffset;

    private bool _fragmentStart;

    private H264StreamParser.FrameBuffer
        _frameBuffer = new H264StreamParser.FrameBuffer();

    private int _frameNum;

    public H264StreamParser()
    {
        BytesMemory = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216, 0x80000);
        FramePool = new Gardalor.Frames.RawFrame[0x200];
    }

    public void Reset()
    {
        AwaitingKeyFrame = true;
        _sps = null;
        _pps = null;
        SpecInitData = null;
        _frameBuffer.NalUnits.Clear();
        _frameBuffer.SpecInitData = null;
        FrameState = new SliceHeaderParser();
    }

    /// <summary>
    /// The type is the low five bits of the header byte; for example 0x67 &amp; 0x1F = 7 (SPS) and
    /// 0x65 &amp; 0x1F = 5 (IDR slice).
    /// </summary>
    protected int GetNalType(byte[] b, int c)
    {
        return b[c] & 0x1f;
    }

    /// <summary>
    /// Requires both _sps and _pps. Each is stored with its start code, and the joined buffer is
    /// published and loaded into FrameState only when CheckState returns 0; otherwise the previous
    /// SpecInitData stays in use.
    /// </summary>
    private void UpdateSpecInitData()
    {
        byte[] buffer =
                        new byte[_sps.Length +
                                 _pps.Length];

        System.Buffer.BlockCopy(_sps, 0, buffer, 0,
                                _sps.Length);

        System.Buffer.BlockCopy(_pps, 0, buffer,
                                _sps.Length,
                                _pps.Length);

        if ((CheckState.ParseSpecInitData(buffer) == 0))
        {
            SpecInitData = buffer;
            _frameBuffer.SpecInitData =
                SpecInitData;
            FrameState.ParseSpecInitData(
                                            SpecInitData);
        }
    }

    protected void EmitFrame(
        FrameBuffer b, Guid c, ref long e)
    {
        if (b.SliceType == -1)
        {
            Logger.Log(
                "frameBuffer.NALsliceType == -1");

            return;
        }

        if (b.SpecInitData == null)
        {
            Logger.Log(
                "frameBuffer.SpecInitData == null");

            return;
        }

        Gardalor.Frames.Video.H264_FrameTypes type;

        type = SliceHeaderParser.ToFrameType(
                                    b.SliceType);

        int size = 0;
        if (type == Gardalor.Frames.Video.H264_FrameTypes.I)
        {
            size += b.SpecInitData.Length;
        }

        foreach (ByteSearch.ByteSegment part in b.NalUnits)
        {
            size += part.Count;
        }

        byte[] datas = null;
        datas = new byte[size];
        int offset = 0;

        if (type == Gardalor.Frames.Video.H264_FrameTypes.I)
        {
            System.Buffer.BlockCopy(b.SpecInitData, 0, datas,
                                    offset,
                                    b.SpecInitData.Length);

            offset += b.SpecInitData.Length;
        }

        foreach (ByteSearch.ByteSegment part in b.NalUnits)
        {
            System.Buffer.BlockCopy(part.Buffer,
                                    part.Offset,
                                    datas, offset,
                                    part.Count);
            offset += part.Count;
        }

        Gardalor.Frames.Video.RawH264Frame frame = null;

        switch (type)
        {
            case Gardalor.Frames.Video.H264_FrameTypes.P:
                {
                    if (!AwaitingKeyFrame)
                    {
                        Gardalor.Frames.Video.RawH264PFrame rawFrame =
                            new Gardalor.Frames.Video.RawH264PFrame(
                                BytesMemory.CreateReferencedBytesFrom(datas));

                        frame =
                            CountGopFrame(
                                                        rawFrame);
                    }

                    break;
                }
            case Gardalor.Frames.Video.H264_FrameTypes.I:
                {
                    Gardalor.Frames.Video.RawH264IFrame rawFrame = new Gardalor.Frames.Video.RawH264IFrame(
                        BytesMemory.CreateReferencedBytesFrom(
                                datas));
                    frame =
                        PrepareKeyFrame(rawFrame);
                    AwaitingKeyFrame = false;
                    break;
                }
            case Gardalor.Frames.Video.H264_FrameTypes.B:
                {
                    throw new System.Exception(
                        "Неверный тип КАДРА : тип кадра = B");
                }
            default:
                {
                    if (!AwaitingKeyFrame)
                    {
                        Gardalor.Frames.Video.RawH264PFrame rawFrame =
                            new Gardalor.Frames.Video.RawH264PFrame(BytesMemory.CreateReferencedBytesFrom(datas));
                        frame =
                            CountGopFrame(
                                                        rawFrame);
                    }

                    break;
                }
        }

        if (frame != null)
        {
            FrameHandler(frame);
        }
    }

    /// <summary>
    /// Handles the unit at b[c..c+e), whose header byte sits at c+4 after the start code. f marks
    /// the last unit of a frame, while m and p are only passed through. Units shorter than five
    /// bytes or running past the end of b are ignored.
    /// </summary>
    public void ProcessNalUnit(
       byte[] b, int c, int e, bool f, Guid m, ref long p)
    {
        if (b == null)
            return;
        if (e < 5)
            return;
        if ((b.Length - c) < e) return;
        _payloadOffset = 0;
        _fragmentStart = false;
        int nal_unit_type = GetNalType(b, c + 4);

        // Parameter sets never enter a frame buffer. A changed SPS or PPS is copied whole, start
        // code included, and once both exist SpecInitData is rebuilt.
        if ((nal_unit_type == NalSps) ||
            (nal_unit_type == NalPps))
        {
            bool renew = false;
            if (nal_unit_type == NalSps)
            {
                if (!ByteSearch.RangeEquals(
                    _sps, 0,
                    _sps == null
                        ? 0
                        : _sps.Length, b, c, e))
                {
                    _sps = new byte[e];
                    Array.Copy(b, c, _sps, 0, e);
                    renew = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(_pps, 0,
                              _pps == null
                                  ? 0
                                  : _pps.Length, b, c, e))
                {
                    _pps = new byte[e];
                    Array.Copy(b, c, _pps, 0, e);
                    renew = true;
                }
            }

            if (renew && _sps != null &&
                _pps != null &&
                _sps.Length != 0 &&
                _pps.Length != 0)
            {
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
        else if (!FrameState.IsInitialized())
        {
            // Slices that arrive before a valid SPS/PPS pair is loaded are discarded.
            return;
        }

        int fs_offset = 1;

        // A whole slice is stored as it is, start code included, after its header gives the slice
        // type and frame number.
        if ((nal_unit_type == NalIdrSlice) ||
            (nal_unit_type == NalSlice))
        {
            fs_offset = FrameState.ParseSliceHeader(b, c + 4,
                                    ref _frameBuffer
                                            .SliceType,
                                    ref _frameNum);

            _payloadOffset = 0;
        }
        else if (nal_unit_type == NalSei)
        {
            return;
        }
        else if ((nal_unit_type == 0) || (nal_unit_type == 2) ||
                 (nal_unit_type == 3) || (nal_unit_type == 4) ||
                 ((nal_unit_type >= 9) && (nal_unit_type <= 23)))
        {
            // Like SEI above, these types never reach a frame.
            return;
        }
        else if (nal_unit_type == NalFuA)
        {
            // b[c+4] is the FU indicator and b[c+5] the FU header, whose 0x80 bit marks the first
            // fragment. That fragment's FU header is overwritten with a rebuilt NAL header made
            // from the indicator's top three bits plus the header's type, e.g. 0x7C and 0x85 give
            // 0x60 + 0x05 = 0x65. Storage then starts there. Later fragments skip all six leading
            // bytes.
            if (((b.Length - c) < 6)) return;
            if ((b[c + 5] & 0x80) == 0x80)
            {
                fs_offset = FrameState.ParseSliceHeader(b, c + 5,
                                        ref _frameBuffer
                                                .SliceType,
                                        ref _frameNum);

                _payloadOffset = 5;
                b[c + 5] = ((byte)((b[c + 4] & 0xE0) + (b[c + 5] & 0x1f)));
                _fragmentStart = true;
            }
            else if ((b[c + 5] & 0x40) == 0x40)
            {
                _payloadOffset = 6;
            }
            else
            {
                _payloadOffset = 6;
            }
        }
        else if (nal_unit_type == NalStapA)
        {
            // Each aggregated unit is a two-byte big-endian size followed by its bytes. It is
            // copied behind a new 00 00 00 01 start code and fed back through this method. The
            // loop stops at a truncated size field or at a size that runs past the unit.
            int i = c + 5;
            while (i < c + e)
            {
                if (i + 2 > c + e)
                {
                    break;
                }
                ushort nalu_size = (ushort)(b[i + 1] | (b[i + 0] << 8));
                i += 2;
                if (nalu_size > ((c + e) - i))
                {
                    break;
                }
                byte[] NALU_SLICE_buffer = new byte[nalu_size + 4];
                NALU_SLICE_buffer[3] = 0x01;
                System.Buffer.BlockCopy(b, i, NALU_SLICE_buffer, 4, nalu_size);
                // Only the sub-unit that leaves fewer than two bytes after it gets the end flag.
                // With c = 0 and e = 20, a sub-unit ending at 19 gives 21 > 20, true, and one
                // ending at 18 gives 20 > 20, false.
                ProcessNalUnit(NALU_SLICE_buffer, 0, NALU_SLICE_buffer.Length, f && (i + nalu_size + 2 > c + e), m, ref p);
                i += nalu_size;
            }
            return;

        }
        else if (nal_unit_type == NalFuB)
        {
            // The rebuilt NAL header for a first fragment goes two bytes later than in FU-A, at
            // c+7, and storage starts there.
            if (((b.Length - c) < 8)) return;
            if ((b[c + 5] & 0x80) == 0x80)
            {
                b[c + 7] = ((byte)((b[c + 4] & 0xE0) + (b[c + 5] & 0x1f)));
                fs_offset = FrameState.ParseSliceHeader(b, c + 7,
                                        ref _frameBuffer
                                                .SliceType,
                                        ref _frameNum);

                _fragmentStart = true;
                _payloadOffset = 7;
            }
            else if ((b[c + 5] & 0x40) == 0x40)
            {
                _payloadOffset = 7;
            }
            else
            {
                _payloadOffset = 7;
            }
        }
        else if (nal_unit_type == NalStapB)
        {
            // Same as STAP-A, but the size fields start at c+7.
            int i = c + 7;
            while (i < c + e)
            {
                if (i + 2 > c + e)
                {
                    break;
                }
                ushort nalu_size = (ushort)(b[i + 1] | (b[i + 0] << 8));
                i += 2;
                if (nalu_size > ((c + e) - i))
                {
                    break;
                }
                byte[] NALU_SLICE_buffer = new byte[nalu_size + 4];
                NALU_SLICE_buffer[3] = 0x01;
                System.Buffer.BlockCopy(b, i, NALU_SLICE_buffer, 4, nalu_size);
                ProcessNalUnit(NALU_SLICE_buffer, 0, NALU_SLICE_buffer.Length, f && (i + nalu_size + 2 > c + e), m, ref p);
                i += nalu_size;
            }
            return;

        }

        // A first fragment has no start code of its own, so a separate four-byte start code
        // segment goes in front of it.
        if (_fragmentStart)
        {
            _frameBuffer.NalUnits.Add
                                (new ByteSearch.ByteSegment(
                                 new byte[] { 0x00, 0x00, 0x00, 0x01 },
                                 0, 0x04));
        }

        _frameBuffer.NalUnits.Add
                            (new ByteSearch.ByteSegment(
                                b, c + _payloadOffset, e - _payloadOffset));

        _lastFrameNum =
                _frameNum;

        // The segments are emitted on the last unit of a frame, then cleared so the next frame
        // starts empty.
        if (f)
        {
            EmitFrame(
                _frameBuffer,
                m, ref p);
            _frameBuffer.NalUnits.Clear();
        }
    }

    /// <summary>
    /// Emits any pending segments without an end-of-frame flag, provided parameter sets are
    /// attached.
    /// </summary>
    public void Flush(Guid b, ref long c)
    {
        if (_frameBuffer.NalUnits.Count <
            1 ||
            _frameBuffer.SpecInitData == null)
            return;

        EmitFrame(
            _frameBuffer,
            b, ref c);

        _frameBuffer.NalUnits.Clear();
    }

    protected Gardalor.Frames.Video.RawH264IFrame PrepareKeyFrame(
        Gardalor.Frames.Video.RawH264IFrame _frame)
    {
        GopFrameCount = ((long)(0));
        _frame.SpecInitData = SpecInitData;

        return _frame;
    }

    /// <summary>
    /// Throws when the count of P frames since the last key frame passes CameraSettings.MaxGovSize.
    /// With a limit of 60, the 60th P frame passes and the 61st throws.
    /// </summary>
    protected Gardalor.Frames.Video.RawH264PFrame CountGopFrame(
        Gardalor.Frames.Video.RawH264PFrame _frame)
    {
        if (++GopFrameCount > (Int64)CameraSettings.MaxGovSize)
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");

        return _frame;
    }
}
