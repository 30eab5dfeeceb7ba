using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class H264StreamParser2 : H264FrameAssembler2
{
    protected IBytesMemoryManager MemoryManager3;
    public NewFrameHandler FrameReady;
    protected byte[] SpecInitData3;
    protected RawFrame[] FrameCache;
    protected long BaseTimestamp;
    protected long m_commonBytesCount;
    protected long m_commonFramesCount;
    protected long GovCounter;
    /// <summary>
    /// Assigned in ParseNalUnit from m_currentDelimiterOfset but not read by any code here.
    /// </summary>
    private int m_lastSPSorPPSuInt32Ofset = 0;
    private int sliceTypeFirstNALU;
    /// <summary>
    /// Raw SPS and PPS payloads, stored with the bytes in front of the NAL header. UpdateInitData
    /// joins them into SpecInitData3.
    /// </summary>
    private byte[] m_spsData;
    private byte[] m_ppsData;
    /// <summary>
    /// Number of bytes to skip at the start of the current payload before it becomes a frame
    /// segment. It is 0 for single NAL units (the prefix is kept), 5 or 6 for FU-A, and 6 or 7 for
    /// FU-B.
    /// </summary>
    private int m_nal_header_Ofset = 0;
    /// <summary>
    /// Set when a fragmented unit starts in this payload, so that a 0,0,0,1 segment is added before
    /// the rebuilt NAL header.
    /// </summary>
    private bool m_firstDelimiterInThisPacket = false;
    private int m_currentDelimiterOfset;



    /// <summary>
    /// Splits an Annex B byte stream on each 0,0,1 start code and gives every unit a leading zero,
    /// so each one begins with 0,0,0,1. For example, 00 00 01 65 AA 00 00 01 41 finds starts at 0
    /// and 5. This gives 00 00 00 01 65 AA (length 5-0+1=6) and 00 00 00 01 41. If the stream uses
    /// 4-byte start codes, the extra zero stays at the end of the previous unit.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] ba)
    {
        byte[] delimiterBytes = new byte[] { 0, 0, 1 };
        List<byte[]> nal_units = new List<byte[]>(4);

        if (ba == null || delimiterBytes == null || ba.Length < 1 || delimiterBytes.Length < 1) { return nal_units; }

        int searchIndex = ByteSearch.IndexOf2(ba, delimiterBytes, 0, ba.Length);
        while (searchIndex>=0)
        {
            if ((searchIndex + delimiterBytes.Length) > ba.Length) break;
            // Searches again just past the current start code. A result of zero or less counts as
            // no further start code, so the unit runs to the end of the array. The loop then stops
            // because searchIndex takes that result.
            int index_End = ByteSearch.IndexOf2(ba, delimiterBytes, searchIndex+delimiterBytes.Length, ba.Length - searchIndex - delimiterBytes.Length);
            if (index_End>0)
            {
                byte[] nal = new byte[(index_End - searchIndex)+1];
                nal[0] = 0;
                Buffer.BlockCopy(ba, searchIndex, nal, 1, nal.Length-1);
                nal_units.Add(nal);
            } else {
                byte[] nal = new byte[(ba.Length - searchIndex)+1];
                nal[0] = 0;
                Buffer.BlockCopy(ba, searchIndex, nal, 1, nal.Length-1);
                nal_units.Add(nal);
            }
            searchIndex = index_End;
        }
        return nal_units;
    }

    protected bool WaitingForKeyFrame = true;
    /// <summary>
    /// ParameterSets holds the sets used to parse slice headers. SpsPpsCache is used only to check
    /// that a new SPS+PPS image parses (result 0) before it is accepted.
    /// </summary>
    protected SliceHeaderParser ParameterSets = new SliceHeaderParser();
    protected SliceHeaderParser SpsPpsCache = new SliceHeaderParser();
    private FrameBuffer m_frameBuffer = new FrameBuffer();

    public H264StreamParser2()
    {
        MemoryManager3 = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
        FrameCache = new RawFrame[512];
    }

    public void Reset()
    {
        WaitingForKeyFrame = true;
        m_spsData = null;
        m_ppsData = null;
        SpecInitData3 = null;
        ParameterSets = new SliceHeaderParser();
    }

    /// <summary>
    /// The NAL unit type is the low five bits of the header byte. For example, 0x65 &amp; 0x1f = 5
    /// (IDR slice) and 0x7C &amp; 0x1f = 28 (FU-A).
    /// </summary>
    protected int GetNalUnitType(byte[] packet, int offset)
    {
        return packet[offset] & 0x1f;
    }

    /// <summary>
    /// Requires both m_spsData and m_ppsData to be non-null; ParseNalUnit checks this before
    /// calling. The joined image is accepted only while ParameterSets is not yet initialized. So
    /// after the first valid pair, later SPS/PPS changes do not replace SpecInitData3 until Reset.
    /// </summary>
    private void UpdateInitData()
    {
        byte[] img = new byte[m_spsData.Length + m_ppsData.Length];
        System.Buffer.BlockCopy(m_spsData, 0, img, 0, m_spsData.Length);
        System.Buffer.BlockCopy(m_ppsData, 0, img, m_spsData.Length, m_ppsData.Length);

        if (!ParameterSets.IsInitialized() && SpsPpsCache.ParseParameterSets(img) == 0)
        {
            SpecInitData3 = img;
            m_frameBuffer.SpecInitData = SpecInitData3;
            ParameterSets.ParseParameterSets(SpecInitData3);
        }
    }

    /// <summary>
    /// Needs a slice type from the first slice header and known init data; otherwise it logs and
    /// keeps the buffer as it is.
    /// </summary>
    protected void EmitFrame(FrameBuffer frameBuffer, Guid devId, ref long timestamp)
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

        Gardalor.Frames.Video.H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(frameBuffer.NalSliceType);

        int frameSize = 0;
        if (frameType == Gardalor.Frames.Video.H264_FrameTypes.I)
        {
            frameSize += frameBuffer.SpecInitData.Length;
        }
        foreach (ByteSearch.ByteSegment segment in frameBuffer.Segments)
        {
            frameSize += segment.Length;
        }

        byte[] frameData = new byte[frameSize];
        int frameOfset = 0;
        if (frameType == Gardalor.Frames.Video.H264_FrameTypes.I)
        {
            Buffer.BlockCopy(frameBuffer.SpecInitData, 0, frameData, frameOfset, frameBuffer.SpecInitData.Length);
            frameOfset += frameBuffer.SpecInitData.Length;
        }
        foreach (ByteSearch.ByteSegment segment in frameBuffer.Segments)
        {
            Buffer.BlockCopy(segment.Bytes, segment.Offset, frameData, frameOfset, segment.Length);
            frameOfset += segment.Length;
        }

        RawH264Frame frame = null;
        switch (frameType)
        {
            case Gardalor.Frames.Video.H264_FrameTypes.P:
                if (!WaitingForKeyFrame)
                {
                    frame = CountPFrame(new RawH264PFrame(MemoryManager3.CreateReferencedBytesFrom(frameData)));
                }
                break;
            case Gardalor.Frames.Video.H264_FrameTypes.I:
                frame = CorrectGetFrameI(new RawH264IFrame(MemoryManager3.CreateReferencedBytesFrom(frameData)));
                WaitingForKeyFrame = false;
                break;
            case Gardalor.Frames.Video.H264_FrameTypes.B:
                throw new System.Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new System.Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }

        // Clearing the slice type lets the next payload's slice header set the type of the next
        // frame. The caller clears the segments.
        frameBuffer.NalSliceType = -1;
        if (frame != null)
        {
            // FrameReady must have a subscriber before frames are finished, because Invoke on a
            // null delegate throws.
            FrameReady.Invoke(frame);
        }
    }

    /// <summary>
    /// RTP_Begin is where the payload starts and RTP_End is its length. The NAL header is expected
    /// at RTP_Begin+4, after a 4-byte prefix (aggregated units are given 0,0,0,1 as that prefix). A
    /// payload of fewer than 5 bytes, or one that does not fit in the array, is ignored.
    /// </summary>
    public void ParseNalUnit(byte[] packet, int RTP_Begin, int RTP_End, bool M_bit, Guid devId, ref long timestamp)
    {
        if ((packet == null) || (RTP_End < 5) || (packet.Length - RTP_Begin < RTP_End)) {return;}

        m_nal_header_Ofset = 0;
        m_firstDelimiterInThisPacket = false;
       
        int rtpPaksetNaluType = GetNalUnitType(packet, RTP_Begin + 4);
     
        if (rtpPaksetNaluType == 7 || rtpPaksetNaluType == 8)
        {
            bool flgNew = false;
            if (rtpPaksetNaluType == 7)
            {
                if (!ByteSearch.RangeEquals(m_spsData, 0, m_spsData == null ? 0 : m_spsData.Length, packet, RTP_Begin, RTP_End))
                {
                    m_spsData = new byte[RTP_End];
                    Array.Copy(packet, RTP_Begin, m_spsData, 0, RTP_End);
                    flgNew = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(m_ppsData, 0, m_ppsData == null ? 0 : m_ppsData.Length, packet, RTP_Begin, RTP_End))
                {
                    m_ppsData = new byte[RTP_End];
                    Array.Copy(packet, RTP_Begin, m_ppsData, 0, RTP_End);
                    flgNew = true;
                }
            }

            // Both branches call UpdateInitData and return.
            if (flgNew && m_spsData != null && m_ppsData != null && m_spsData.Length != 0 && m_ppsData.Length != 0)
            {
                if (SpecInitData3 == null)
                {
                    UpdateInitData();
                    return;
                }
                UpdateInitData();
            }
            return;
        }

        // No slice data is collected until a parameter-set pair has parsed, because slice headers
        // cannot be read without it.
        if(!ParameterSets.IsInitialized())
        {
            return;
        }


        int currentSliceTypeForDecode = 1;
        if ((rtpPaksetNaluType == 5)||(rtpPaksetNaluType == 1))
        {
           
            // Only the first slice of a frame has its header parsed to set NalSliceType. Later
            // slices of the same frame are appended without parsing.
            if (m_frameBuffer.NalSliceType == -1) { currentSliceTypeForDecode = ParameterSets.ParseSliceHeader(packet, RTP_Begin+4, ref m_frameBuffer.NalSliceType, ref m_currentDelimiterOfset); }
            else { currentSliceTypeForDecode = 0; }
          
            m_nal_header_Ofset = 0;
        }
        else
        {
            
            // SEI units (type 6) are left out of frames.
            if ((rtpPaksetNaluType == 6)) return;

            if (rtpPaksetNaluType == 0 || rtpPaksetNaluType == 2 || (rtpPaksetNaluType >= 9 && rtpPaksetNaluType <= 23) || rtpPaksetNaluType == 3 || rtpPaksetNaluType == 4) {
                Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + rtpPaksetNaluType);
                return;
            }


            // FU-A: bit 0x80 of the FU header marks the first fragment. The original NAL header is
            // rebuilt in place of the FU header byte: the top three bits come from the indicator
            // and the type from the FU header. The segment then starts at that rebuilt byte
            // (offset 5).
            if (rtpPaksetNaluType == 28)
            {
                if ((packet[RTP_Begin+5] & 0x80) == (0x80))
                {
                    
                    if (m_frameBuffer.NalSliceType == -1) { currentSliceTypeForDecode = ParameterSets.ParseSliceHeader(packet, RTP_Begin+5, ref m_frameBuffer.NalSliceType, ref m_currentDelimiterOfset); }
                    else { currentSliceTypeForDecode = 0; }
                    
                    m_nal_header_Ofset = 5;
                    packet[RTP_Begin+5] = (byte)((packet[RTP_Begin+4] & 0xE0) + (packet[RTP_Begin+5] & 0x1f));
                    m_firstDelimiterInThisPacket = true;
                }
                else
                {
                    // Middle and end fragments both skip the prefix, indicator and FU header
                    // (offset 6).
                    if ((packet[RTP_Begin+5] & 0x40) == (0x40))
                    {
                        
                        m_nal_header_Ofset = 6;
                    }
                    else
                    {
                                                    
                        m_nal_header_Ofset = 6;
                    }
                }

            }
            else if (rtpPaksetNaluType == 24)
            {
                int packetOfset = RTP_Begin + 5;
                while (packetOfset + 1 < RTP_Begin + RTP_End)
                {

                    UInt16 nal_sizeLength = (UInt16)((packet[packetOfset + 1]) | ((packet[packetOfset]) << 8));
                    packetOfset += 2;
                    if (nal_sizeLength > RTP_Begin + RTP_End - packetOfset)
                    {
                        break;
                    }

                    byte[] miniPacket = new byte[nal_sizeLength + 4];
                    miniPacket[3] = 1;
                    Buffer.BlockCopy(packet, packetOfset, miniPacket, 4, nal_sizeLength);
                    ParseNalUnit(miniPacket, 0, miniPacket.Length, M_bit, devId, ref timestamp);
                    packetOfset += nal_sizeLength;
                }
                return;
            }
            else if (rtpPaksetNaluType == 29)
            {
                // FU-B works like FU-A, but a 2-byte decoding order number follows the FU header.
                // That is why the offsets are one greater (6 on the first fragment, 7 after it).
                if ((packet[RTP_Begin + 5] & 0x80) == 0x80)
                {
                    if (m_frameBuffer.NalSliceType == -1)
                    {
                        currentSliceTypeForDecode = ParameterSets.ParseSliceHeader(packet, RTP_Begin + 5, ref m_frameBuffer.NalSliceType, ref m_currentDelimiterOfset);
                    }
                    else
                    {
                        currentSliceTypeForDecode = 0;
                    }

                    packet[RTP_Begin + 6] = (byte)((packet[RTP_Begin + 4] & 0xE0) + (packet[RTP_Begin + 5] & 0x1f));
                    m_firstDelimiterInThisPacket = true;
                    m_nal_header_Ofset = 6;
                }
                else
                {
                    if ((packet[RTP_Begin + 5] & 0x40) == 0x40)
                    {
                        m_nal_header_Ofset = 7;
                    }
                    else
                    {
                        m_nal_header_Ofset = 7;
                    }
                }
            }
            else if (rtpPaksetNaluType == 25)
            {
                // STAP-B starts its size/NAL pairs two bytes later than STAP-A, after a decoding
                // order number.
                int packetTail = RTP_Begin + 7;
                while (packetTail + 1 < RTP_Begin + RTP_End)
                {

                    UInt16 nal_sizeLength = (UInt16)((packet[packetTail + 1]) | ((packet[packetTail]) << 8));
                    packetTail += 2;
                    if (nal_sizeLength > RTP_Begin + RTP_End - packetTail)
                    {
                        break;
                    }

                    byte[] miniPacket = new byte[nal_sizeLength + 4];
                    miniPacket[3] = 1;
                    Buffer.BlockCopy(packet, packetTail, miniPacket, 4, nal_sizeLength);
                    ParseNalUnit(miniPacket, 0, miniPacket.Length, M_bit, devId, ref timestamp);
                    packetTail += nal_sizeLength;
                }
                return;
            }
        }

        // The start code is added only before the first fragment. Later fragments are appended
        // directly, so the fragments join into one NAL unit.
        if (m_firstDelimiterInThisPacket)
        { m_frameBuffer.Segments.Add(new ByteSearch.ByteSegment(new byte[] { 0, 0, 0, 1}, 0, 4)); }
        m_frameBuffer.Segments.Add(new ByteSearch.ByteSegment(packet, RTP_Begin + m_nal_header_Ofset, RTP_End - m_nal_header_Ofset));


        m_lastSPSorPPSuInt32Ofset = m_currentDelimiterOfset;
        
        // The RTP marker bit ends the access unit. The frame is emitted and the segment list is
        // emptied for the next one.
        if (M_bit)
        {
            EmitFrame(m_frameBuffer, devId, ref timestamp);
            m_frameBuffer.Segments.Clear();
        }

    }

    /// <summary>
    /// Emits a frame that was left open when no marker bit arrived, provided init data is known.
    /// </summary>
    public void Flush(Guid devId, ref long timestamp)
    {
        if (m_frameBuffer.Segments.Count < 1 || m_frameBuffer.SpecInitData == null) { return; }
        EmitFrame(m_frameBuffer, devId, ref timestamp);
        m_frameBuffer.Segments.Clear();
    }

    protected RawH264IFrame CorrectGetFrameI(RawH264IFrame SrcFrame)
    {
        GovCounter = 0;
        SrcFrame.SpecInitData = SpecInitData3;
        return SrcFrame;
    }

    protected RawH264PFrame CountPFrame(RawH264PFrame SrcFrame)
    {
        GovCounter++;
        if (GovCounter > CameraSettings.MaxGovSize) { throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры."); }

        return SrcFrame;
    }

    /// <summary>
    /// Collects the segments of one frame until it is emitted. NalSliceType is -1 while no slice
    /// header of the current frame has been parsed.
    /// </summary>
    public class FrameBuffer
    {
        public byte[] SpecInitData;
        public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();
        public int NalSliceType = -1;
        public FrameBuffer() { }
        public FrameBuffer(byte[] specInitData) {
            SpecInitData = specInitData;
        }
    }

    public delegate void NewFrameHandler(RawH264Frame _frame);
}
