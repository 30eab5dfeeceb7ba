using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;

public class H264Depacketizer
{
    protected IBytesMemoryManager MemoryManager;
    public delegate void FrameReceivedHandler(RawH264Frame _frame);
    /// <summary>
    /// EmitFrame calls this delegate directly, so it must be assigned before any frame is
    /// completed.
    /// </summary>
    public FrameReceivedHandler FrameReady;
    /// <summary>
    /// SPS bytes followed by PPS bytes, each as received including its leading four bytes; it is
    /// replaced only when m_initDataParser accepts a new pair.
    /// </summary>
    protected byte[] SpecInitData;
    protected RawFrame[] RawFrames;
    protected long BaseTimestamp, m_numPFrames, m_numBFrames, GovCount;
    private int m_curPpsId;
    /// <summary>
    /// Last SPS and PPS units received; new arrivals are compared with them so that repeats do not
    /// rebuild the init data.
    /// </summary>
    private byte[] m_SPSCopy, m_PPSCopy;
    private int m_ppsId;
    /// <summary>
    /// Set again by Reset; while it is true, P frames and unknown slice types are discarded.
    /// </summary>
    protected bool AwaitingKeyFrame = true;
    protected SliceHeaderParser SliceParser = new SliceHeaderParser();
    /// <summary>
    /// Used only to check a candidate SPS+PPS pair before it replaces SpecInitData; Reset does not
    /// replace it.
    /// </summary>
    protected SliceHeaderParser m_initDataParser = new SliceHeaderParser();
    /// <summary>
    /// Shared by all calls, including the recursive ones for aggregates, so units unpacked from a
    /// STAP end up in the same frame.
    /// </summary>
    private FrameBuffer curBuffer = new FrameBuffer();
    /// <summary>
    /// Splits on each 0 0 1 start code and puts a zero byte in front of every piece, so each piece
    /// starts with 0 0 0 1; bytes before the first start code are dropped. Example: 00 00 01 65 AA
    /// 00 00 01 41 gives 00 00 00 01 65 AA and 00 00 00 01 41. Null or empty input gives an empty
    /// list.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] data)
    {
        byte[] del = new byte[] { 0x00, 0x00, 0x01 };//Разделяет все NAL внутри кадра (один кадр может содержать в себе несколько NAL  ) , игнорится первый байт.
        var result = new List<byte[]>(4);
        if (data == null || del == null
            || data.Length < 1 || del.Length < 1)
            return result;

        int curIndex = ByteSearch.IndexOf2(data, del, 0,data.Length);
        while (curIndex >= 0)
        {
            if (curIndex + del.Length > data.Length)
            {
                break;
            }
            int newIndex = ByteSearch.IndexOf2(data, del,
                curIndex + del.Length,
                 data.Length - curIndex - del.Length);
            // The search begins after the current start code, so a later match is positive;
            // otherwise the piece runs to the end of data.
            if (newIndex > 0)
            {
                byte[] arr = new byte[newIndex - curIndex + 1];
                arr[0] = 0;
                Buffer.BlockCopy(data, curIndex, arr, 1, arr.Length - 1);
                result.Add(arr);
            }
            else
            {
                byte[] arr = new byte[data.Length - curIndex + 1];
                arr[0] = 0;
                Buffer.BlockCopy(data, curIndex, arr, 1, arr.Length - 1);
                result.Add(arr);
            }
            curIndex = newIndex;
        }
        return result;
    }
    /// <summary>
    /// The caller checks that both copies exist. If the parser rejects the pair (a non-zero
    /// result), the previous SpecInitData, curBuffer and SliceParser state stay unchanged.
    /// </summary>
    private void createInitData()
    {
        byte[] so_far_sps_pps = new byte[m_SPSCopy.Length + m_PPSCopy.Length];
        Buffer.BlockCopy(m_SPSCopy, 0, so_far_sps_pps, 0, m_SPSCopy.Length);
        Buffer.BlockCopy(m_PPSCopy, 0, so_far_sps_pps, m_SPSCopy.Length, m_PPSCopy.Length);
        if (m_initDataParser.ParseParameterSets(so_far_sps_pps) == 0)
        {
            SpecInitData = so_far_sps_pps;
            curBuffer.SpecInitData = SpecInitData;
            SliceParser.ParseParameterSets(SpecInitData);
        }
    }
    public class FrameBuffer
    {
        public byte[] SpecInitData;
        public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();
        /// <summary>
        /// -1 means no slice header has been parsed for the frame being built; EmitFrame refuses to
        /// emit it then.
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
    public H264Depacketizer()
    {
        MemoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16777216L, 0x80000);
        RawFrames = new RawFrame[512];
    }
    public void Reset()
    {
        AwaitingKeyFrame = true;
        m_SPSCopy = null;
        m_PPSCopy = null;
        SpecInitData = null;
        SliceParser = new SliceHeaderParser();
        curBuffer.Segments.Clear();
        curBuffer.SpecInitData = null;
        curBuffer.NalSliceType = -1;
    }
    protected int GetNalUnitType(byte[] Bytes, int offset)
    {
        // The low five bits of the NAL header byte are nal_unit_type in H.264.
        return Bytes[offset] & 31;
    }

    /// <summary>
    /// Does not clear the buffer; every caller clears Segments and NalSliceType afterwards.
    /// </summary>
    protected void EmitFrame(FrameBuffer _frameBuffer,Guid streamID,ref long macroscopFramePosition)
    {
        if (_frameBuffer.NalSliceType == -1)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }
        if(_frameBuffer.SpecInitData==null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }
        H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(_frameBuffer.NalSliceType);
        int size = 0;
        if (frameType == H264_FrameTypes.I)
            size += _frameBuffer.SpecInitData.Length;
        foreach (ByteSearch.ByteSegment by in _frameBuffer.Segments)
            size += by.Count;
        byte[] frame = null;
        frame = new byte[size];
        int curIndex = 0;
        if (frameType == H264_FrameTypes.I)
        {
            Buffer.BlockCopy(_frameBuffer.SpecInitData, 0, frame, curIndex, _frameBuffer.SpecInitData.Length);
            curIndex += _frameBuffer.SpecInitData.Length;
        }
        foreach (ByteSearch.ByteSegment by in _frameBuffer.Segments)
        {
            Buffer.BlockCopy(by.Bytes, by.Offset, frame, curIndex, by.Count);
            curIndex += by.Count;
        }
        RawH264Frame streamFrame = null;
        switch (frameType)
        {
            case H264_FrameTypes.P:
                if (!AwaitingKeyFrame)
                {
                    var streamFrame2 = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(frame));
                    streamFrame = TrackGovSize(streamFrame2);
                }
                break;
            case H264_FrameTypes.I:
                var frame1 = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(frame));
                streamFrame = ApplyIFrame(frame1);
                AwaitingKeyFrame = false;
                break;
            case H264_FrameTypes.B:
                // This exception leaves ProcessNalUnit or Flush, and the buffered segments are not
                // cleared by that call.
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                Logger.Log("Неверный тип КАДРА (кадр не является I, P, B)");
                if (!AwaitingKeyFrame)
                {
                    Logger.Log("Генерим P-кадр");
                    RawH264PFrame frame2 = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(frame));
                    streamFrame = TrackGovSize(frame2);
                }
                break;
        }
        if (streamFrame != null)
        {
            FrameReady(streamFrame);
        }
    }

    /// <summary>
    /// The NAL header byte is read at offset + 4, so each payload must carry four bytes in front of
    /// it, as the 0 0 0 1 prefix that the STAP branches build. completeFrame marks the last payload
    /// of a frame.
    /// </summary>
    public void ProcessNalUnit(byte[] data, int offset, int size, bool completeFrame, Guid streamID, ref long macroscopFramePosition)
    {
        if (data == null
            || size < 5
            || data.Length - offset < size) return;
        byte headerSplitter = 0;
        bool reconstructIFrame = false;
        int frameType = GetNalUnitType(data, offset + 4);
        if (frameType == 7 || frameType == 8)
        {
            bool neededH264PacketArrived = false;
            if (frameType == 7)
            {
                // A missing copy compares over zero length, so the first SPS or PPS is always
                // stored.
                if (ByteSearch.RangeEquals(m_SPSCopy, 0, m_SPSCopy == null ? 0 : m_SPSCopy.Length, data, offset, size)==false)
                {
                    m_SPSCopy = new byte[size];
                    Array.Copy(data, offset, m_SPSCopy, 0, size);
                    neededH264PacketArrived = true;
                }
            }
            else if (ByteSearch.RangeEquals(m_PPSCopy, 0, m_PPSCopy == null ? 0 : m_PPSCopy.Length, data, offset, size)==false)
            {
                m_PPSCopy = new byte[size];
                Array.Copy(data, offset, m_PPSCopy, 0, size);
                neededH264PacketArrived = true;
            }
            if (neededH264PacketArrived&& m_SPSCopy != null && m_PPSCopy != null && m_SPSCopy.Length > 0 && m_PPSCopy.Length > 0)
            {
                if (SpecInitData == null)
                {
                    createInitData();
                }
                else
                {
                    createInitData();
                }
            }
            return;
        }
        // Until parameter sets have been parsed, only aggregates get through, because they may
        // carry the SPS and PPS.
        if (!SliceParser.HasParameterSets() && frameType != 24 && frameType != 25) return;
        int frameNalSize = 1;
        if (frameType == 5 || frameType == 1)//IDR или P
        {
            // Fills NalSliceType and m_ppsId; the whole unit, including its four-byte prefix,
            // becomes the segment.
            frameNalSize = SliceParser.ParseSliceHeader(data, offset + 4, ref curBuffer.NalSliceType, ref m_ppsId);
            headerSplitter = 0;
        }
        else if (frameType == 6)
        {
            // SEI units are discarded.
            return;
        }
        else if (frameType == 0 ||
            frameType == 2 ||
            frameType == 3 ||
            frameType == 4 ||
            (frameType >= 9 && frameType <= 23))
        {
            return;
        }
        else if (frameType == 28)//FU-A
        {
            if (size < 6) return;//5 byte rtp, 1 byte nalu
            if ((data[offset + 5] & 0x80) == 0x80)//Start frag nal
            {
                frameNalSize = SliceParser.ParseSliceHeader(data, offset + 5, ref curBuffer.NalSliceType, ref m_ppsId);
                headerSplitter = 5;
                // The rebuilt NAL header takes the F and NRI bits from the FU indicator and the
                // type from the FU header. Example: indicator 0x7C and FU header 0x85 give 0x60 +
                // 0x05 = 0x65, an IDR slice. It overwrites the FU header, and the segment starts
                // there behind an added 0 0 0 1.
                data[offset + 5] = (byte)((data[offset + 4] & 0xE0) + (data[offset + 5] & 0x1f));
                reconstructIFrame = true;
            }
            else if ((data[offset + 5] & 0x40) == 0x40)//End frag nal
            {
                // Later fragments skip the prefix, the FU indicator and the FU header, so only
                // payload is added.
                headerSplitter = 6;
            }
            else
            {
                headerSplitter = 6;//Med frag nal
            }
        }
        else if (frameType == 24)//STAP-A
        {
            int currentPosition = offset + 5;//5 byte rtp , 1 byte stap frame type
            while (currentPosition + 2 <= (offset + size))
            {
                // Each aggregated unit has a 16-bit big-endian length in front of it; bytes 0x01
                // 0x2C mean 300.
                ushort nalLength = (ushort)(data[currentPosition + 1] | (data[currentPosition] << 8));
                currentPosition += 2;
                // A length that runs past the payload stops the loop, and the rest of the payload
                // is ignored.
                if (currentPosition + nalLength > (offset + size)) break;//неверный пакет
                byte[] newAnnexBFrame = new byte[nalLength + 4];//0 0 0 1 4 байта annexb заголовка
                newAnnexBFrame[3] = 1;//Заполняю начало кадра 0 0 0 1
                Buffer.BlockCopy(data, currentPosition, newAnnexBFrame, 4, nalLength);
                // Passed with completeFrame false so the units only add to curBuffer; the frame is
                // emitted after the loop.
                ProcessNalUnit(newAnnexBFrame, 0, newAnnexBFrame.Length, false, streamID, ref macroscopFramePosition);
                currentPosition += nalLength;
            }
            if (completeFrame)
            {
                EmitFrame(curBuffer,streamID,ref macroscopFramePosition);
                curBuffer.Segments.Clear();
                curBuffer.NalSliceType = -1;
            }
            return;
        }
        else if (frameType == 29)//FU-B
        {
            if (size < 8) return;//5 byte rtp, 1 byte nalu
            if ((data[offset + 5] & 0x80) == 0x80)//Start frag nal
            {
                frameNalSize = SliceParser.ParseSliceHeader(data, offset + 7, ref curBuffer.NalSliceType, ref m_ppsId);
                headerSplitter = 7;
                // For FU-B the rebuilt header is written over the last byte of the two-byte
                // decoding order number, at offset + 7, and the segment starts there.
                data[offset + 7] = (byte)((data[offset + 4] & 0xE0) + (data[offset + 5] & 0x1f));
                reconstructIFrame = true;
            }
            else if ((data[offset + 5] & 0x40) == 0x40)//End frag nal
            {
                headerSplitter = 7;
            }
            else
            {
                headerSplitter = 7;//Med frag nal
            }
        }
        else if (frameType == 25)//STAP-B
        {
            int currentPosition = offset + 7;//5 byte rtp , 1 byte stap frame type 2 byte don
            while (currentPosition + 2 <= (offset + size))
            {
                ushort nalLength = (ushort)(data[currentPosition + 1] | (data[currentPosition] << 8));
                currentPosition += 2;
                if (currentPosition + nalLength > (offset + size)) break;//неверный пакет
                byte[] newAnnexBFrame = new byte[nalLength + 4];//0 0 0 1 4 байта annexb заголовка
                newAnnexBFrame[3] = 1;//Заполняю начало кадра 0 0 0 1
                Buffer.BlockCopy(data, currentPosition, newAnnexBFrame, 4, nalLength);
                // Only the unit that reaches the end of the payload gets completeFrame, so the
                // frame is emitted inside the recursive call.
                ProcessNalUnit(newAnnexBFrame, 0, newAnnexBFrame.Length, completeFrame && currentPosition + nalLength >= offset + size, streamID, ref macroscopFramePosition);
                currentPosition += nalLength;
            }
            return;
        }
        if (reconstructIFrame)
        {
            // Supplies the start code in front of the rebuilt header of a fragmented unit.
            curBuffer.Segments.Add(new ByteSearch.ByteSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
        }
        // headerSplitter is 0 for a whole unit, 5 for an FU-A start (the rebuilt header), 6 for
        // later FU-A fragments and 7 for FU-B.
        curBuffer.Segments.Add(new ByteSearch.ByteSegment(data, offset + headerSplitter, size - headerSplitter));
        m_curPpsId = m_ppsId;
        // SpecInitData stays in curBuffer after the reset, so the next frame can be emitted.
        if (completeFrame)
        {
            EmitFrame(curBuffer,streamID,ref macroscopFramePosition);
            curBuffer.Segments.Clear();
            curBuffer.NalSliceType = -1;
        }
    }
    /// <summary>
    /// Emits a pending frame whose last payload was not marked complete; if no init data has been
    /// set, nothing is emitted and the segments stay.
    /// </summary>
    public void Flush(Guid streamID,ref long macroscopFramePosition)
    {
        if (curBuffer.Segments.Count < 1 || curBuffer.SpecInitData == null)
            return;
        EmitFrame(curBuffer,streamID,ref macroscopFramePosition);
        curBuffer.Segments.Clear();
        curBuffer.NalSliceType = -1;
    }
    protected RawH264IFrame ApplyIFrame(RawH264IFrame frame)
    {
        GovCount = 0;
        frame.SpecInitData = SpecInitData;
        return frame;
    }
    protected RawH264PFrame TrackGovSize(RawH264PFrame frame)
    {
        GovCount++;
        if (GovCount > CameraSettings.MaxGovSize)
        {
            throw new ApplicationException(String.Format("Слишком большой размер GOV (более {0}), уменьшите размер GOV в настройке камеры.", CameraSettings.MaxGovSize));
        }
        return frame;
    }

}
