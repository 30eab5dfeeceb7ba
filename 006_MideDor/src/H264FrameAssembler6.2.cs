/*
 * Reassembles H.264 access units from NAL units that each arrive behind a four-byte start code,
 * including the fragmentation (types 28 and 29) and aggregation (types 24 and 25) packet forms,
 * and hands finished frames to the FrameReady delegate. ProcessNalUnit caches SPS and PPS, and
 * once both are present UpdateSpecInitData shares the combined parameter block with the slice
 * parser and the pending FrameBuffer. Slice data is appended to that buffer as segments. When the
 * caller marks the end of an access unit, or calls FlushFrame, EmitFrame joins the segments and
 * puts the parameter block in front of key frames. P-frames are dropped until the first key frame,
 * and MarkPFrame caps how many may follow one key frame.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;

public class H264FrameAssembler6 {
    protected IBytesMemoryManager memoryManager;
    /// <summary>
    /// Receives every emitted frame; EmitFrame invokes it directly, so it must be assigned before
    /// any frame is completed.
    /// </summary>
    public H264FrameAssembler6.FrameReadyHandler FrameReady;
	/// <summary>
	/// Concatenated SPS then PPS, each still carrying its four-byte start code, so it can be copied
	/// unchanged in front of key-frame data.
	/// </summary>
	protected byte[]                SpecInitData;
    protected RawFrame[] RecycledFrames;
    protected long FirstTimestamp;
    protected long FrameDuration;
    protected long BaseTimestamp;
    /// <summary>
    /// P-frames counted since the last key frame; reset in MarkKeyFrame and checked in MarkPFrame.
    /// </summary>
    protected long GopFrameCount;
    private                         int currentSliceType = 0;
    private 						int nalSliceType = 0;
    private                         byte[] sps = null;
    private                         byte[] pps = null;
    /// <summary>
    /// Number of leading bytes of the current input skipped when it is appended as a segment; reset
    /// on each call because recursive aggregation calls overwrite it.
    /// </summary>
    private                         int headerOffset = 0;
    /// <summary>
    /// Set when the appended bytes start at a rebuilt NAL header with no start code of their own,
    /// so a four-byte code is added in front.
    /// </summary>
    private                         bool insertStartCode = false;
    private                         int parsedSliceType = 0;

    /// <summary>
    /// Splits an Annex B stream at each 00 00 01 code and returns one array per NAL unit, each
    /// given an extra leading zero so it starts with the four-byte form 00 00 00 01.
    /// </summary>
    public static List<byte[]> SplitByStartCodes(byte[] data)
    {
        byte[] startCode = new byte[] { 0x00, 0x00, 0x01 };
        List<byte[]> result = new List<byte[]>(4);
        if (data == null || data.Length < 1)
            return result;

        int start = ByteUtils.IndexOfSequence(data, startCode, 0, data.Length);
        while (start >= 0)
        {
            if (start + startCode.Length > data.Length)
                break;
            int next = ByteUtils.IndexOfSequence(data, startCode, start + startCode.Length, data.Length - start - startCode.Length);
            // With no further start code the segment runs to the end of the data; e.g. codes at 0
            // and 10 give a first segment of 11 bytes: a zero followed by data[0..9].
            int end = next > 0 ? next : data.Length;
            byte[] segment = new byte[end - start + 1];
            segment[0] = 0;
            Buffer.BlockCopy(data, start, segment, 1, segment.Length - 1);
            result.Add(segment);
            start = next;
        }
        return result;
    }

    protected bool AwaitingKeyFrame = true; //пришел ли первый I-кадр (до первого I-кадра P-кадры и B-кадры игнорируются).
    protected SliceHeaderParser SliceParser = new SliceHeaderParser();
    protected SliceHeaderParser SpsPpsParser = new SliceHeaderParser();
    private FrameBuffer frameBuffer = new FrameBuffer();

    public H264FrameAssembler6() {
        memoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16777216/*16 mb*/, 524288/*0.5mb*/);
        RecycledFrames = new RawFrame[512];
    }

    /// <summary>
    /// Forces a fresh SPS/PPS and key frame: with sps and pps null the next parameter sets count as
    /// changed, and the new SliceParser makes ProcessNalUnit drop slices until it is initialized
    /// again.
    /// </summary>
    public void Reset()
    {
        AwaitingKeyFrame = true;
        sps = null;
        pps = null;
        SpecInitData = null;
        SliceParser = new SliceHeaderParser();
        frameBuffer = new FrameBuffer();
    }

    protected int GetNalType(byte[] data, int offset)
    {
        // The low five bits of a NAL header byte give nal_unit_type.
        return (data[offset] & 0x1F);
    }

    private void UpdateSpecInitData()
    {
        byte[] buffer = new byte[sps.Length + pps.Length];
        Buffer.BlockCopy(sps, 0, buffer, 0, sps.Length);
        Buffer.BlockCopy(pps, 0, buffer, sps.Length, pps.Length);
        // The block is kept only when SpsPpsParser returns 0; otherwise the previous SpecInitData
        // stays in use.
        if (SpsPpsParser.ParseSpsPps(buffer) == 0)
        {
            SpecInitData = buffer;
			//Добавляем сразу в буфер блока, такой же как и SpecInitData потому что в дальнейшем SpecInitData становится переустановить и присваивать не удобно
			frameBuffer.SpecInitData = SpecInitData;
            SliceParser.ParseSpsPps(SpecInitData);
        }
    }

    /// <summary>
    /// Builds one frame from the buffered segments. Key frames get SpecInitData in front; the
    /// resulting frame type decides whether it is emitted, skipped (P-frame before any key frame)
    /// or rejected with an exception (B-frame or unknown type).
    /// </summary>
    protected void EmitFrame(FrameBuffer frame, Guid sourceId, ref long timestamp) {
        // NalSliceType stays -1 until a slice header has been parsed; it is not reset when
        // segments are cleared, so later frames reuse the last parsed type until a new header
        // arrives.
        if (frame.NalSliceType == -1) {
            Logger.Warn("frameBuffer.NALsliceType == -1");
            return;
        }
        if (frame.SpecInitData == null) {
            Logger.Warn("frameBuffer.SpecInitData == null");
            return;
        }
        H264_FrameTypes ___NALType = SliceHeaderParser.ToFrameType(frame.NalSliceType);
        int length = 0;
        if (___NALType == H264_FrameTypes.KeyFrame)
            length += frame.SpecInitData.Length;
        foreach (ByteUtils.NalSegment temp in frame.Segments)
            length += temp.Length;
        byte[] buffer = new byte[length];

        int pos = 0;
        if (___NALType == H264_FrameTypes.KeyFrame) {
            Buffer.BlockCopy(frame.SpecInitData, 0, buffer, pos, frame.SpecInitData.Length);
            pos += frame.SpecInitData.Length;
        }
        foreach (ByteUtils.NalSegment temp in frame.Segments) {
            Buffer.BlockCopy(temp.Data, temp.Offset, buffer, pos, temp.Length);
            pos += temp.Length;
        }

        RawH264Frame _frame = null;
        switch (___NALType)
        {
            case H264_FrameTypes.PFrame:
                if (!AwaitingKeyFrame)
                {
                    RawH264PFrame pFrame = new RawH264PFrame(memoryManager.CreateReferencedBytesFrom(buffer));
                    _frame = MarkPFrame(pFrame);
                }
                break;
            case H264_FrameTypes.KeyFrame:
                RawH264IFrame iFrame = new RawH264IFrame(memoryManager.CreateReferencedBytesFrom(buffer));
                _frame = MarkKeyFrame(iFrame);
                AwaitingKeyFrame = false;
                break;
            case H264_FrameTypes.BFrame:
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }
        if (_frame != null)
            FrameReady(_frame);
    }

    /// <summary>
    /// Expects the NAL header at offset + 4, after a four-byte start code; length includes that
    /// code. When accessUnitReceived is true, everything buffered so far is emitted as one frame
    /// and the buffer is cleared.
    /// </summary>
    public void ProcessNalUnit(byte[] data, int offset, int length, bool accessUnitReceived, Guid sourceId, ref long timestamp)
    {
        // At least five bytes are needed so the header byte at offset + 4 exists.
        if (data == null || length < 5 || data.Length - offset < length) {
            return;
        }

        headerOffset = 0;
        insertStartCode = false;
        int nal_unit_type = GetNalType(data, offset + 4);
        if (nal_unit_type == 7 || nal_unit_type == 8)
        {
            bool isChanged = false;
            if (nal_unit_type == 7) //SPS
            {
                // The whole input, start code included, is compared and stored, so SpecInitData
                // keeps those start codes; resending identical parameter sets does not rebuild the
                // block.
                if (!ByteUtils.RegionEquals(sps, 0, sps == null ? 0 : sps.Length, data, offset, length))
                {
                    sps = new byte[length];
                    Array.Copy(data, offset, sps, 0, length);
                    isChanged = true;
                }
            }
            else //PPS
            {
                if (!ByteUtils.RegionEquals(pps, 0, pps == null ? 0 : pps.Length, data, offset, length))
                {
                    pps = new byte[length];
                    Array.Copy(data, offset, pps, 0, length);
                    isChanged = true;
                }
            }
            
            if (isChanged)
            {
                if (sps != null && pps != null && sps.Length != 0 && pps.Length != 0)
                {
                    if (SpecInitData == null)
                        UpdateSpecInitData();
                    else
                    {
                        UpdateSpecInitData();
                    }
                }
            }
            return;
        }
        else
        {
            // Without parsed parameter sets slice headers cannot be read, so every other NAL unit
            // is discarded.
            if (!SliceParser.IsInitialized())
                return;
        }

        //помещаем slice_header информацию только для pFrame и iFrame кадров
        int rbsp_start = 1;
        if (nal_unit_type == 5 || nal_unit_type == 1)
        {
            // Single slice (type 1 or 5): headerOffset 0 keeps the unit's own start code in the
            // segment.
            rbsp_start = SliceParser.ParseSliceHeader(data, offset + 4, out frameBuffer.NalSliceType, out parsedSliceType);
            headerOffset = 0;
        }
        else if (nal_unit_type == 6) //SEI
        {
            return;
        }
        else if (nal_unit_type >= 0 && nal_unit_type <= 5 || nal_unit_type >= 9 && nal_unit_type <= 23)
        {
            Logger.Warn("H.264 Предупреждение: пришел NalUnit с типом = " + nal_unit_type);
            return;
        }
        else if (nal_unit_type == 28)//https://developer.mozilla.org/en-US/docs/Web/Api/WebRTC_API/Using_H264_in_WebRTC
        {
            if (data.Length - offset < 6)
                return;
            if ((data[offset + 5] & 0x80) == 0x80)//d7 == 0x80
            {
                rbsp_start = SliceParser.ParseSliceHeader(data, offset + 5, out frameBuffer.NalSliceType, out parsedSliceType);//берем только 5 битный коэф
                headerOffset = 5;

                // Rebuilds the original NAL header in place in the caller's array: F and NRI bits
                // (0xE0) from the indicator plus the type bits from the fragment header, so the
                // segment starting at offset + 5 reads as a normal NAL unit after the inserted
                // start code.
                data[offset + 5] = (byte)((data[offset + 4] & 0xE0) + (data[offset + 5] & 0x1F));
                insertStartCode = true;
            }
            else if ((data[offset + 5] & 0x40) == 0x40)//d6 == 0x40
            {
                // Middle and last fragments skip start code, indicator and fragment header (6
                // bytes) so their payload continues the unit begun by the first fragment.
                headerOffset = 6;
            }
            else
            {
                headerOffset = 6; //достигается тогда, когда в предыдущий раз пришел первый фрагмент NalUnit-а
            }
        }
        else if (nal_unit_type == 24) //STAP-A 
        {
            // Each aggregated unit is a 16-bit big-endian size followed by that many bytes, e.g.
            // 0x01 0x2C gives 300.
            int pos = offset + 5; //offset at STAP-A header
            while (pos + 2 <= offset + length)
            {
                ushort nalUnitSize = (ushort)(data[pos + 1] | (data[pos] << 8));
                pos += 2;
                if (pos + nalUnitSize > offset + length) //превышение размера передаваемых данных
                    break;
                // Each unit is copied behind a 00 00 00 01 prefix (only unit[3] is set; the rest
                // are zero) so the recursive call sees the usual layout.
                byte[] unit = new byte[nalUnitSize + 4];
                unit[3] = 1;
                Buffer.BlockCopy(data, pos, unit, 4, nalUnitSize);

                ProcessNalUnit(unit, 0, unit.Length, false, sourceId, ref timestamp);

                pos += nalUnitSize;
            }
            // Inner units are passed with accessUnitReceived false, so the whole packet is emitted
            // at most once, here.
            if (accessUnitReceived && frameBuffer.Segments.Count > 0)
            {
                EmitFrame(frameBuffer, sourceId, ref timestamp);
                frameBuffer.Segments.Clear();
            }
            return;
        }
        else if (nal_unit_type == 29)//FU-B - нефрагментированный, с decode order number
        {
            if (data.Length - offset < 8)
                return;
            if ((data[offset + 5] & 0x80) == 0x80)//d7 == 0x80 //start of fu-a
            {
                // Here the rebuilt header is written at offset + 7 before the slice header is
                // parsed from that position, and the segment starts there.
                data[offset + 7] = (byte)((data[offset + 4] & 0xE0) + (data[offset + 5] & 0x1F));
                rbsp_start = SliceParser.ParseSliceHeader(data, offset + 7, out frameBuffer.NalSliceType, out parsedSliceType);//берем только 5 битный коэф
                insertStartCode = true;

                headerOffset = 7;
            }
            else if ((data[offset + 5] & 0x40) == 0x40)//d6 == 0x40 //end of fu-a
            {
                headerOffset = 7;
            }
            else
            {
                headerOffset = 7;
            }

        }
        else if (nal_unit_type == 25)//STAP-B с decode order number
        {
            // Skips start code, aggregation header and a two-byte field before the first size.
            int pos = offset + 7;
            while (pos + 2 <= offset + length)
            {
                ushort nalUnitSize = (ushort)(data[pos + 1] | (data[pos] << 8));
                pos += 2;
                if (pos + nalUnitSize > offset + length) //превышение размера передаваемых данных
                    break;
                byte[] unit = new byte[nalUnitSize + 4];
                unit[3] = 1;
                Buffer.BlockCopy(data, pos, unit, 4, nalUnitSize);

                // Only the last unit carries the end-of-access-unit flag: it is last when fewer
                // than two bytes remain after it for another size field.
                ProcessNalUnit(unit, 0, unit.Length, accessUnitReceived && pos + nalUnitSize + 2 > offset + length, sourceId, ref timestamp);

                pos += nalUnitSize;
            }
            return;
        }
        else
        {
            if (nal_unit_type != 12 && nal_unit_type != 15)
                rbsp_start = 9;
        }
        
        if (insertStartCode)
        {
            frameBuffer.Segments.Add(new ByteUtils.NalSegment(new byte[4] { 0x00, 0x00, 0x00, 0x01 }, 0, 4));
        }
		
        // Appends the input from headerOffset on; for fragments this is how consecutive calls join
        // into one NAL unit.
        frameBuffer.Segments.Add(new ByteUtils.NalSegment(data, offset + headerOffset, length - headerOffset));

        currentSliceType = parsedSliceType;
        if (accessUnitReceived) {
            EmitFrame(frameBuffer, sourceId, ref timestamp);
            frameBuffer.Segments.Clear();
        }
    }

    /// <summary>
    /// Emits whatever is buffered without waiting for an end-of-access-unit flag; does nothing if
    /// the buffer is empty or has no parameter block yet.
    /// </summary>
    public void FlushFrame(Guid sourceId, ref long timestamp) {
        if (frameBuffer.Segments.Count < 1 || frameBuffer.SpecInitData == null) //Очищаем
            return;
        EmitFrame(frameBuffer, sourceId, ref timestamp);
        frameBuffer.Segments.Clear();
    }

    protected RawH264IFrame MarkKeyFrame(RawH264IFrame frame) {
        // A key frame starts a new group, so the P-frame count restarts at zero.
        GopFrameCount = 0;
		frame.SpecInitData = SpecInitData;
        return frame;
    }

    protected RawH264PFrame MarkPFrame(RawH264PFrame frame) {
        // Counts P-frames after the last key frame; e.g. with a limit of 300, the 301st P-frame in
        // one group throws.
        if (++GopFrameCount > StreamLimits.MaxGovLength)
            throw new ApplicationException("Слишком большой размер GOV (более " + StreamLimits.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");
        return frame;
    }

    //классы для сохранения данных коннекта и класс для обран вызова функции
    public class FrameBuffer
    {
        /// <summary>
        /// Set by UpdateSpecInitData; EmitFrame refuses to build frames while it is null.
        /// </summary>
        public byte[] SpecInitData;
        /// <summary>
        /// Pieces of the pending access unit in arrival order, joined byte for byte by EmitFrame.
        /// </summary>
        public List<ByteUtils.NalSegment> Segments = new List<ByteUtils.NalSegment>();
		public int NalSliceType = -1;

        public FrameBuffer() { }

		public FrameBuffer(byte[] specInitData) {
            SpecInitData = specInitData;
        }
    }

    /// <summary>
    /// Signature of the FrameReady callback; receives either a RawH264IFrame or a RawH264PFrame.
    /// </summary>
    public delegate void FrameReadyHandler(RawH264Frame _frame);
}
