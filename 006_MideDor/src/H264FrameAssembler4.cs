using System;
using System.Collections.Generic;
using Basic.Parsing.ContentLevel.H264;
using Gardalor.Frames.Video;

public class H264FrameAssembler4
{
    public delegate void FrameReceivedHandler(Gardalor.Frames.Video.RawH264Frame frame);

    /// <summary>
    /// Collects the pieces of one frame until it is emitted; the assembler reuses a single instance
    /// and clears its segments after each frame.
    /// </summary>
    public class FrameBuffer
    {
        public byte[] SpecInitData;

        public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();

        /// <summary>
        /// Slice type taken from the last parsed slice header; -1 means none has been parsed, and
        /// EmitFrame refuses such a buffer.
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

    protected Gardalor.IBytesMemoryManager MemoryManager;

    public FrameReceivedHandler FrameReceived;

    protected byte[] SpecInitData;

    protected Gardalor.Frames.RawFrame[] RawFrameBuffer;

    protected long PreviousTimestamp;

    protected long BaseTimestamp;

    protected long TimestampOffset;

    protected long GovFrameCount;

    private int _iPacketSize;

    private int _nalSliceType;

    private byte[] _SpsArrData;

    private byte[] _PpsArrData;

    /// <summary>
    /// Number of bytes at the start of the current unit that are left out of the frame segment: 0
    /// for plain slices, 5 or 7 for a fragment start, 6 or 8 for later fragments.
    /// </summary>
    private int _preH264HeaderSize;

    /// <summary>
    /// Set when a fragment start had its NAL header rebuilt, so a 4-byte start code segment is
    /// queued in front of it.
    /// </summary>
    private bool zFlagMember;

    private int _FramePartSize;

    // Packet payload
    static public List<byte[]> SplitNalUnits(byte[] data)
    {
        byte[] key = { 0, 0, 1 };

        var nals = new List<byte[]>(4);

        if (null == data || null == key || data.Length < 1 || key.Length < 1)
            return nals;

        int valOfRes = ByteSearch.IndexOf2(data, key, 0, data.Length);

        while (valOfRes >= 0)
        {
            // A start code at the very end of the data has no payload, so the scan stops.
            if (valOfRes + key.Length > data.Length)
                break;

            int endOfRbsp = ByteSearch.IndexOf2(data, key, valOfRes + key.Length, data.Length - valOfRes - key.Length);

            if (endOfRbsp > 0)
            {
                var newArray = new byte[endOfRbsp - valOfRes + 1];

                newArray[0] = 0;

                Buffer.BlockCopy(data, valOfRes, newArray, 1, newArray.Length - 1);

                nals.Add(newArray);
            }
            else
            {
                var newArray = new byte[data.Length - valOfRes + 1];

                newArray[0] = 0;

                Buffer.BlockCopy(data, valOfRes, newArray, 1, newArray.Length - 1);

                nals.Add(newArray);
            }

            // The next search starts from the following start code; a negative result ends the
            // loop.
            valOfRes = endOfRbsp;
        }

        return nals;
    }

    protected bool AwaitingIFrame = true;

    protected SliceHeaderParser ParameterSets = new SliceHeaderParser();

    protected SliceHeaderParser rawHelper = new SliceHeaderParser();

    private FrameBuffer localFrameBuffer = new FrameBuffer();

    public H264FrameAssembler4()
    {
        // Emitted frames get their bytes from this manager through CreateReferencedBytesFrom.
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
        RawFrameBuffer = new Gardalor.Frames.RawFrame[512];
    }

    public void ResetState()
    {
        AwaitingIFrame = true;
        _SpsArrData = null;
        _PpsArrData = null;
        SpecInitData = null;

        ParameterSets = new SliceHeaderParser();
        localFrameBuffer.Segments.Clear();
    }

    protected int GetNalUnitType(byte[] fullNalData, int offset)
    {
        // The low five bits of the NAL header give the type: 0x67 gives 7 (SPS), 0x65 gives 5 (IDR
        // slice), and 0x7C gives 28.
        return fullNalData[offset] & 0x1F;
    }

    private void RelFullSpecInit()
    {
        byte[] linked = new byte[_SpsArrData.Length + _PpsArrData.Length];

        Buffer.BlockCopy(_SpsArrData, 0, linked, 0, _SpsArrData.Length);

        Buffer.BlockCopy(_PpsArrData, 0, linked, _SpsArrData.Length, _PpsArrData.Length);

        // SpecInitData is replaced only when the joined pair parses with a result of 0; otherwise
        // the previous parameter sets stay in use.
        if (rawHelper.ParseParameterSets(linked) == 0)
        {
            SpecInitData = linked;
            localFrameBuffer.SpecInitData = SpecInitData;
            ParameterSets.ParseParameterSets(SpecInitData);
        }
    }

    protected void EmitFrame(FrameBuffer frameBuffer, Guid sourceAddress, ref long familyIterator)
    {
        if (-1 == frameBuffer.NalSliceType)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }

        if (null == frameBuffer.SpecInitData)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }

        H264_FrameTypes currentFrame = SliceHeaderParser.ToFrameType(frameBuffer.NalSliceType);

        int fullArraySize = 0;
        if (currentFrame == H264_FrameTypes.I)
            fullArraySize += frameBuffer.SpecInitData.Length;

        foreach (ByteSearch.ByteSegment segment in frameBuffer.Segments)
        {
            fullArraySize += segment.Size;
        }

        byte[] ret = null;
        ret = new byte[fullArraySize];

        int pos = 0;
        if (currentFrame == H264_FrameTypes.I)
        {
            Buffer.BlockCopy(frameBuffer.SpecInitData, 0, ret, pos, frameBuffer.SpecInitData.Length);
            pos += frameBuffer.SpecInitData.Length;
        }

        foreach (ByteSearch.ByteSegment segment in frameBuffer.Segments)
        {
            Buffer.BlockCopy(segment.Data, segment.Offset, ret, pos, segment.Size);
            pos += segment.Size;
        }

        Gardalor.Frames.Video.RawH264Frame frame = null;

        switch (currentFrame)
        {
            case H264_FrameTypes.P:
                if (!AwaitingIFrame)
                {
                    Gardalor.Frames.Video.RawH264PFrame rf = new Gardalor.Frames.Video.RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(ret));
                    frame = CheckGovSize(rf);
                }
                break;
            case H264_FrameTypes.I:
                Gardalor.Frames.Video.RawH264IFrame ig = new Gardalor.Frames.Video.RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(ret));
                frame = FrameForIFrame(ig);
                // From this point on, P frames are delivered.
                AwaitingIFrame = false;
                break;
            case H264_FrameTypes.B:
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }

        if (null != frame)
            FrameReceived(frame);
    }

    public void ProcessNalUnit(byte[] rbspData, int offset, int size, bool isLast, Guid sourceAddress, ref long familyIterator)
    {
        // Units need a 4-byte start code and at least one header byte, so anything under 5 bytes
        // is ignored.
        if (null == rbspData || size < 5 || rbspData.Length - offset < size)
            return;

        _preH264HeaderSize = 0;

        zFlagMember = false;

        int rawNalUnitType = GetNalUnitType(rbspData, offset + 4);
        
        if (rawNalUnitType == 7 || rawNalUnitType == 8) // SPS or PPS
        {
            bool bFlagForParams = false;

            // SPS
            if (7 == rawNalUnitType)
            {
                // A parameter set identical to the cached one is ignored, so repeated SPS or PPS
                // units do not cause a reparse.
                if (!ByteSearch.RangeEquals(_SpsArrData, 0,
                    (null == _SpsArrData ? 0 : _SpsArrData.Length), rbspData, offset, size))
                {
                    _SpsArrData = new byte[size];

                    Array.Copy(rbspData, offset, _SpsArrData, 0, size);

                    bFlagForParams = true;
                }
            }
            // PPS
            else
            {
                if (!ByteSearch.RangeEquals(_PpsArrData, 0,
                    (null == _PpsArrData ? 0 : _PpsArrData.Length), rbspData, offset, size))
                {
                    _PpsArrData = new byte[size];

                    Array.Copy(rbspData, offset, _PpsArrData, 0, size);

                    bFlagForParams = true;
                } 
            }

            if (bFlagForParams)
            {
                if (_PpsArrData != null && _SpsArrData != null && _PpsArrData.Length != 0 && _SpsArrData.Length != 0)
                {
                    if (SpecInitData == null)
                    {
                        RelFullSpecInit();
                    }
                    else
                    {
                        RelFullSpecInit();
                    }
                }
            }

            return;
        }
        // don't need processing when no initdata
        else if (ParameterSets.HasParameterSets() == false && rawNalUnitType != 24 && rawNalUnitType != 25)
            return;

        int iCutStart = 1; // = nal header size

        if (rawNalUnitType == 5 || rawNalUnitType == 1) // Type I or P
        {
            // Fills the frame buffer's slice type and _FramePartSize from the slice header that
            // follows the start code. The whole unit, start code included, becomes one segment.
            iCutStart = ParameterSets.ParseSliceHeader(rbspData, offset + 4, ref localFrameBuffer.NalSliceType, ref _FramePartSize);

            _preH264HeaderSize = 0;
        }
        else if (rawNalUnitType == 6)
        {
            return;
        }
        else if (rawNalUnitType == 0 || rawNalUnitType == 2 || rawNalUnitType == 3 ||
                rawNalUnitType == 4 || (rawNalUnitType >= 9 && rawNalUnitType <= 23)) // Others
        {
            Logger.Log(String.Format("H.264 Предупреждение: пришел NalUnit с типом = {0}", rawNalUnitType));
            return;
        }
        else if (rawNalUnitType == 28)
        {
            if (size < 6)
                return;

            // Fragment unit: byte offset+4 is the indicator and offset+5 the fragment header,
            // whose 0x80 bit marks the first fragment and 0x40 the last.
            if ((rbspData[offset + 5] & 0x80) == 0x80) // If it's the start:
            {
                iCutStart = ParameterSets.ParseSliceHeader(rbspData, offset + 5, ref localFrameBuffer.NalSliceType, ref _FramePartSize);

                _preH264HeaderSize = 5;

                // Rebuilds the original NAL header over the fragment header. The F and NRI bits
                // come from the indicator and the type from the fragment header; for example, 0x7C
                // and 0x85 give 0x60 + 0x05 = 0x65.
                rbspData[offset + 5] = (byte)((rbspData[offset + 4] & 224) + (rbspData[offset + 5] & 0x1f));

                zFlagMember = true;
            }
            else if ((rbspData[offset + 5] & 0x40) == 0x40) // If it's the end:
            {
                _preH264HeaderSize = 6;
            }
            else // If it's middle:
            {
                _preH264HeaderSize = 6;
            }
        }
        else if (rawNalUnitType == 24)
        {
            int index = offset + 5;

            // Each aggregated unit is a 16-bit big-endian length followed by that many bytes. For
            // example, bytes 00 05 give a 5-byte unit that is copied after a 00 00 00 01 start
            // code.
            while (index + 1 < offset + size)
            {
                ushort length = (ushort)(rbspData[index + 1] | (rbspData[index] << 8));
                index += 2;

                if (index + length > offset + size)
                    break;

                byte[] nal = new byte[length + 4];
                nal[3] = 1;

                Buffer.BlockCopy(rbspData, index, nal, 4, length);

                // Only the aggregated unit that reaches the end of the packet inherits isLast, so
                // the frame is emitted once, after its final unit.
                ProcessNalUnit(nal, 0, nal.Length, isLast && index + length >= offset + size, sourceAddress, ref familyIterator);

                index += length;
            }

            return;
        }
        else if (rawNalUnitType == 29)
        {
            // This fragment type carries two more bytes after the fragment header, so every offset
            // is 2 bytes later than in type 28.
            if (size < 8)
                return;

            if ((rbspData[offset + 5] & 0x80) == 0x80) // If it's the start:
            {
                // The rebuilt header is written into the last of the two extra bytes, directly in
                // front of the slice payload.
                rbspData[offset + 7] = (byte)((rbspData[offset + 4] & 224) + (rbspData[offset + 5] & 0x1f));

                iCutStart = ParameterSets.ParseSliceHeader(rbspData, offset + 7, ref localFrameBuffer.NalSliceType, ref _FramePartSize);

                _preH264HeaderSize = 7;

                zFlagMember = true;
            }
            else if ((rbspData[offset + 5] & 0x40) == 0x40) // If it's the end:
            {
                _preH264HeaderSize = 8;
            }
            else // If it's middle:
            {
                _preH264HeaderSize = 8;
            }
        }
        else if (rawNalUnitType == 25)
        {
            // Aggregation with two extra bytes after the header; length-prefixed units begin at
            // offset+7.
            int index = offset + 7;

            while (index + 1 < offset + size)
            {
                ushort length = (ushort)(rbspData[index + 1] | (rbspData[index] << 8));
                index += 2;

                if (index + length > offset + size)
                    break;

                byte[] nal = new byte[length + 4];
                nal[3] = 1;

                Buffer.BlockCopy(rbspData, index, nal, 4, length);

                ProcessNalUnit(nal, 0, nal.Length, isLast && index + length >= offset + size, sourceAddress, ref familyIterator);

                index += length;
            }

            return;
        }

        if (zFlagMember)
        {
            localFrameBuffer.Segments.Add(new ByteSearch.ByteSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
        }

        // Stores a range of rbspData, and the fragment start above modifies that array in place.
        localFrameBuffer.Segments.Add(new ByteSearch.ByteSegment(rbspData, (offset + (int)_preH264HeaderSize), (size - (int)_preH264HeaderSize)));

        _iPacketSize = (int)_FramePartSize;

        if (isLast)
        {
            // The finally block clears the segments even when EmitFrame throws, for example on a B
            // frame or an oversized GOV.
            try
            {
                EmitFrame(localFrameBuffer, sourceAddress, ref familyIterator);
            }
            finally
            {
                localFrameBuffer.Segments.Clear();
            }
        }
    }

    public void FlushFrame(Guid sourceAddress, ref long familyIterator)
    {
        // Nothing is emitted without queued segments or without parameter sets attached to the
        // buffer.
        if (localFrameBuffer.Segments.Count < 1 || localFrameBuffer.SpecInitData == null)
            return;

        EmitFrame(localFrameBuffer, sourceAddress, ref familyIterator);
        localFrameBuffer.Segments.Clear();
    }

    protected Gardalor.Frames.Video.RawH264IFrame FrameForIFrame(Gardalor.Frames.Video.RawH264IFrame f)
    {
#pragma warning disable 0612
        GovFrameCount = 0;
        f.SpecInitData = SpecInitData;
#pragma warning restore 0612

        return f;
    }

    protected Gardalor.Frames.Video.RawH264PFrame CheckGovSize(Gardalor.Frames.Video.RawH264PFrame f)
    {
        if (++GovFrameCount > CameraSettings.MaxGovSize)
            throw new ApplicationException($"Слишком большой размер GOV (более {CameraSettings.MaxGovSize}), уменьшите размер GOV в настройке камеры.");

        return f;
    }
}//class
