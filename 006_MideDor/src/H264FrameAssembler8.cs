using System;
using System.Collections.Generic;
using Basic.Parsing.ContentLevel.H264;

using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class H264FrameAssembler8 {
    /// <summary>
    /// Wraps each emitted frame's byte array in EmitFrame.
    /// </summary>
    protected IBytesMemoryManager BytesMemoryManager = null;

    /// <summary>
    /// Called once for each frame EmitFrame produces; it must be assigned before the first frame is
    /// emitted, because invoking a null delegate throws.
    /// </summary>
    public FrameReadyHandler FrameReady;

    public H264FrameAssembler8() {
        BytesMemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16 * 1024 * 1024, 512 * 1024);
        FramePool = new RawFrame[512];
    }

    public void Reset() {
        WaitingForIFrame = true;

        Sps = null;
        Pps = null;

        SpecInitData = null;
        Slices = new SliceHeaderParser();

        SpecInitDataSender.Segments.Clear();
    }

    /// <summary>
    /// SPS followed by PPS, each with the start code it arrived with; null until WriteSpecInitDate
    /// accepts a pair.
    /// </summary>
    protected byte[] SpecInitData = null;
    protected RawFrame[] FramePool;
    protected long BaseTimestamp = 0;
    protected long numberP = 0;
    protected long numberB = 0;
    protected long GovFrameCount = 0;

    /// <summary>
    /// Cuts a byte stream at each 00 00 01 start code and returns each unit, start code included,
    /// with one extra leading zero so every entry begins 00 00 00 01. Bytes before the first start
    /// code are dropped, and null or empty input gives an empty list. Example: 00 00 01 65 AA 00 00
    /// 01 41 BB yields 00 00 00 01 65 AA and 00 00 00 01 41 BB.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] byteArray) {
        byte[] pattern = new byte[] { 0, 0, 1 };
        List<byte[]> res = new List<byte[]>(4);

        if (byteArray == null || pattern == null || byteArray.Length < 1 || pattern.Length < 1) {
            return res;
        }

        var index = ByteSearch.IndexOf2(byteArray, pattern, 0, byteArray.Length);

        {
            while (index >= 0) {
                if (index + pattern.Length > byteArray.Length) {
                    break;
                }

                // Searches only past the current start code, so a result above zero is taken as
                // the absolute position where the current unit ends.
                var newIndex = ByteSearch.IndexOf2(byteArray, pattern, index + pattern.Length, byteArray.Length - index - pattern.Length);

                if (newIndex > 0) {
                    var interestResult = new byte[newIndex - index + 1];
                    interestResult[0] = 0;
                    Buffer.BlockCopy(byteArray, index, interestResult, 1, interestResult.Length - 1);

                    res.Add(interestResult);
                } else {
                    // Last unit: it runs to the end of the array.
                    var interestResult = new byte[byteArray.Length - index + 1];
                    interestResult[0] = 0;
                    Buffer.BlockCopy(byteArray, index, interestResult, 1, interestResult.Length - 1);

                    res.Add(interestResult);
                }

                // A negative result ends the loop once the last unit has been added.
                index = newIndex;
            }
        }

        return res;
    }

    protected bool WaitingForIFrame = true;
    protected SliceHeaderParser Slices = new SliceHeaderParser();

    /// <summary>
    /// Separate parser that receives each candidate SPS+PPS pair; the pair is adopted only when its
    /// call returns 0.
    /// </summary>
    protected SliceHeaderParser NdalriTiator = new SliceHeaderParser();

    /// <summary>
    /// Frame under construction: PushNalData appends segments and records the slice type, EmitFrame
    /// reads it, and its segment list is cleared after each emit attempt.
    /// </summary>
    private FrameBuffer SpecInitDataSender = new FrameBuffer();
    private byte[] Pps;
    private byte[] Sps;
    private int ProssesNalUnitBytesProcessedCount = 0;
    private int NalSliceType;
    /// <summary>
    /// Leading bytes of the current unit left out of its segment: 0 for a plain slice, 5 or 6 for
    /// FU-A, 7 or 8 for FU-B.
    /// </summary>
    private int HightLenght = 0;
    /// <summary>
    /// Set for the first fragment of an FU-A or FU-B unit so a 4-byte start code segment is queued
    /// before its rebuilt header.
    /// </summary>
    private bool ListIterationSkiped = false;

    private int itemProssesNalUnitBytesProcessedCount;

    /// <summary>
    /// Low five bits of the NAL header byte, e.g. 0x65 &amp; 31 = 5 (IDR) and 0x67 &amp; 31 = 7
    /// (SPS).
    /// </summary>
    protected int GetNalType(byte[] dataRef, int dataPos) {

        return (dataRef[dataPos] & 31);
    }

    /// <summary>
    /// Needs both Sps and Pps non-null. If NdalriTiator rejects the joined pair, SpecInitData and
    /// Slices are left unchanged.
    /// </summary>
    private void WriteSpecInitDate() {
        byte[] newSpecInitData = new byte[Sps.Length + Pps.Length];

        System.Buffer.BlockCopy(Sps, 0, newSpecInitData, 0, Sps.Length);
        System.Buffer.BlockCopy(Pps, 0, newSpecInitData, Sps.Length, Pps.Length);

        if (NdalriTiator._jqLbMzMdLGZxtR1FaoWXW9wayraA(newSpecInitData) == 0) {
            SpecInitData = newSpecInitData;
            SpecInitDataSender.SpecInitData = SpecInitData;

            Slices._jqLbMzMdLGZxtR1FaoWXW9wayraA(SpecInitData);
        }
    }

    /// <summary>
    /// Returns after only logging when no slice type was recorded (-1) or no parameter sets have
    /// been accepted yet.
    /// </summary>
    protected void EmitFrame(FrameBuffer frameBuffer, Guid streamGuid, ref long currentTime) {
        if (frameBuffer.NalSliceType == -1) {
            Logger.Log("frameBuffer.NALsliceType == -1");

            return;
        }

        if (frameBuffer.SpecInitData == null) {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }

        var ftIndex = SliceHeaderParser.ToFrameType(frameBuffer.NalSliceType);
        int totalLength = 0;

        if (ftIndex == H264_FrameTypes.I) {
            totalLength += frameBuffer.SpecInitData.Length;
        }

        foreach (var nalBytes in frameBuffer.Segments) {
            totalLength += nalBytes._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
        }

        byte[] dataArray = null;

        dataArray = new byte[totalLength];

        {
            int concatArrayPos = 0;

            if (ftIndex == H264_FrameTypes.I) {
                System.Buffer.BlockCopy(
                    frameBuffer.SpecInitData,
                    0,
                    dataArray,
                    concatArrayPos,
                    frameBuffer.SpecInitData.Length);

                concatArrayPos += frameBuffer.SpecInitData.Length;
            }

            foreach (var nalBytes in frameBuffer.Segments) {
                System.Buffer.BlockCopy(
                    nalBytes._YZUBn4S0DM4OZ6wkyQml7DAkbDd,
                    nalBytes._e4cH66Dq9j5XKIJ3eUu5vDotU5g,
                    dataArray,
                    concatArrayPos,
                    nalBytes._3Bm9LWcckCNLB2SRyyIqGo8Twxc);

                concatArrayPos += nalBytes._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
            }

            RawH264Frame rawFrame = null;

            switch (ftIndex) {
            case H264_FrameTypes.P:
                if (!WaitingForIFrame) {
                    RawH264PFrame pframe = new RawH264PFrame(
                        BytesMemoryManager.CreateReferencedBytesFrom(dataArray));

                    rawFrame = CountGovFrame(pframe);
                }

                break;

            case H264_FrameTypes.I:
                RawH264IFrame iframe = new RawH264IFrame(
                    BytesMemoryManager.CreateReferencedBytesFrom(dataArray));

                rawFrame = IFrameReceivedAction(iframe);

                WaitingForIFrame = false;

                break;

            // B frames and unknown types throw; the callers still clear the queued segments in
            // their finally blocks.
            case H264_FrameTypes.B:
                throw new Exception("Неверный тип КАДРА : тип кадра = B");

            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
            }

            if (rawFrame != null) {
                FrameReady(rawFrame);
            }
        }
    }

    /// <summary>
    /// Takes one NAL unit or RTP payload at dataRef[dataPos..dataPos+dataLen), whose first 4 bytes
    /// are a start code and whose fifth byte is the NAL header. Input shorter than 5 bytes or
    /// running past the array is ignored. separatorReplaecedByInfo marks the last unit of a frame
    /// and triggers the emit.
    /// </summary>
    public void PushNalData(byte[] dataRef, int dataPos, int dataLen, bool separatorReplaecedByInfo, Guid streamGuid, ref long currentTime) {
        if (dataRef == null || dataLen < 5
            || ((dataRef.Length - dataPos) < dataLen)) {
            return;
        }

        // Set again on each call because the recursive calls for aggregated units share these
        // fields.
        HightLenght = 0;
        ListIterationSkiped = false;

        byte lastNalType = (byte)GetNalType(dataRef, dataPos + 4);

        // sps - Sequence Parameter Set
        // содержит общую информацию о кодировании видеопоследовательности
        // параметры такие как профиль, уровень, чересстрочное кодирование
        // максимальный номер кадра и т.д.
        if (lastNalType == 7 /*SPS*/
            || lastNalType == 8 /*PPS*/) {
            bool newSpsOrPps = false;

            if (lastNalType == 7) {
                // An unchanged repeat of a parameter set is ignored, so WriteSpecInitDate runs
                // only on a real change.
                if (!ByteSearch.RangeEquals(Sps, 0, Sps == null ? 0 : Sps.Length, dataRef, dataPos, dataLen)) {
                    Sps = new byte[dataLen];
                    Array.Copy(dataRef, dataPos, Sps, 0, dataLen);

                    newSpsOrPps = true;
                }
            } else {
                if (!ByteSearch.RangeEquals(Pps, 0, Pps == null ? 0 : Pps.Length, dataRef, dataPos, dataLen)) {
                    Pps = new byte[dataLen];
                    Array.Copy(dataRef, dataPos, Pps, 0, dataLen);

                    newSpsOrPps = true;
                }
            }

            // Parameter-set units never become segments; every path returns here, with
            // SpecInitData rebuilt when both sets are present and non-empty.
            if (newSpsOrPps) {
                if (Sps != null
                    && Pps != null
                    && Sps.Length != 0
                    && Pps.Length != 0) {
                    if (SpecInitData == null /* for first frames */) {
                        WriteSpecInitDate();

                        return;
                    } else {
                        WriteSpecInitDate();
                    }
                }
            }

            return;
        }

        // Until this returns true, every unit other than SPS and PPS is dropped.
        if (!Slices._CcUAIluhYRS0RSlkR1mnyiXARhP()) {
            return;
        }

        if (lastNalType == 5 /*IDR*/
            || lastNalType == 1 /*not IDR*/) {
            // Single-unit slice: the slice type is written into SpecInitDataSender.NalSliceType
            // and the whole unit, start code included, becomes one segment.
            Slices._c2delvl2oIYzaJ7zpij8m50rukJ(
                dataRef,
                dataPos + 4,
                ref SpecInitDataSender.NalSliceType,
                ref itemProssesNalUnitBytesProcessedCount);

            HightLenght = 0;
        } else {
            if (lastNalType == 6 /*SEI*/) {
                return;
            }

            // These types are logged and dropped; types with no case here (26, 27, 30, 31) fall
            // through and are appended whole like a slice.
            switch (lastNalType) {
            case 0:
            case 2: // Data partition A
            case 3: // Data partition B
            case 4: // Data partition C
            case 9: // AUD
            case 10: // End of sequence
            case 11: // End of stream
            case 12: // Filler data
            case 13: // SPS extention
            case 14: // Prefix NAL unit
            case 15: // Subset SPS
            case 16: // Depth parameter set
            case 17:
            case 18:
            case 19: // Coded slice of an auxiliary coded picture without partitioning
            case 20: // Coded slice extention
            case 21: // Coded slice extention for a depth view component or a 3D-AVC texture view component
            case 22:
            case 23:
                Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + lastNalType);

                return;
            }

            if (lastNalType == 28) {
                // Fragmentation Unit
                if ((dataRef.Length - dataPos) < 6) {
                    return;
                }

                // Bit 128 of the FU header marks the first fragment.
                if ((dataRef[dataPos + 5] & 128) == 128) {
                    Slices._c2delvl2oIYzaJ7zpij8m50rukJ(
                        dataRef,
                        dataPos + 5,
                        ref SpecInitDataSender.NalSliceType,
                        ref itemProssesNalUnitBytesProcessedCount);

                    HightLenght = 5;

                    // Rebuilds the NAL header in place in the caller's buffer from the F and NRI
                    // bits (mask 224) of the FU indicator and the type bits of the FU header; e.g.
                    // indicator 0x7C and header 0x85 give 0x60 + 0x05 = 0x65.
                    dataRef[dataPos + 5] = (byte)((dataRef[dataPos + 4] & 224)
                                    + (dataRef[dataPos + 5] & 31));

                    ListIterationSkiped = true;
                } else if ((dataRef[dataPos + 5] & 64) == 64) {
                    HightLenght = 6;
                } else {
                    HightLenght = 6;
                }
            } else if (lastNalType == 24) {
                // STAP-A entries start after the start code and the one-byte STAP header.
                int nRTP_Offset = dataPos + 5;

                while ((nRTP_Offset < (dataPos + dataLen))) {
                    if (nRTP_Offset + 2 > dataPos + dataLen) {
                        break;
                    }

                    // Each entry starts with a big-endian 16-bit size, e.g. bytes 0x01 0x2C give
                    // 300.
                    ushort NAL_unit_size
                        = (ushort)((dataRef[nRTP_Offset + 1])
                        | ((dataRef[nRTP_Offset]) << 8));

                    nRTP_Offset += 2;

                    // A size that runs past the payload ends the split; earlier entries stay
                    // queued.
                    if (NAL_unit_size > ((dataPos + dataLen) - nRTP_Offset)) {
                        break;
                    }

                    // Gives the entry a 00 00 00 01 prefix so the recursive call sees the usual
                    // layout.
                    byte[] nRTP_parser = new byte[NAL_unit_size + 4];

                    nRTP_parser[3] = 1;

                    Buffer.BlockCopy(
                        dataRef,
                        nRTP_Offset,
                        nRTP_parser,
                        4,
                        NAL_unit_size);

                    // Entries are pushed without the frame-end flag; the flush below emits once
                    // the whole aggregate is queued.
                    PushNalData(
                        nRTP_parser,
                        0,
                        nRTP_parser.Length,
                        false,
                        streamGuid,
                        ref currentTime);

                    nRTP_Offset += NAL_unit_size;
                }

                if (separatorReplaecedByInfo) {
                    FlushFrame(streamGuid, ref currentTime);
                }

                return;
            } else if (lastNalType == 29) {
                // FU-B: the layout matches FU-A plus a 2-byte DON after the FU header, so the
                // rebuilt NAL header goes to dataPos+7 and the skip lengths are two larger than
                // for FU-A.
                if ((dataRef.Length - dataPos) < 8) {
                    return;
                }

                if ((dataRef[dataPos + 5] & 128) == 128) {
                    dataRef[dataPos + 7] = (byte)((dataRef[dataPos + 4] & 224)
                                    + (dataRef[dataPos + 5] & 31));

                    Slices._c2delvl2oIYzaJ7zpij8m50rukJ(
                        dataRef,
                        dataPos + 7,
                        ref SpecInitDataSender.NalSliceType,
                        ref itemProssesNalUnitBytesProcessedCount);

                    ListIterationSkiped = true;
                    HightLenght = 7;
                } else if ((dataRef[dataPos + 5] & 64) == 64) {
                    HightLenght = 8;
                } else {
                    HightLenght = 8;
                }
            } else if (lastNalType == 25) {
                // STAP-B entries start after the start code, the STAP header and the 2-byte DON.
                int nRTPD_Offset = dataPos + 7;

                while ((nRTPD_Offset < (dataPos + dataLen))) {
                    if (nRTPD_Offset + 2 > dataPos + dataLen) {
                        break;
                    }

                    ushort NAL_unit_size
                        = (ushort)((dataRef[nRTPD_Offset + 1])
                        | ((dataRef[nRTPD_Offset]) << 8));

                    nRTPD_Offset += 2;

                    if (NAL_unit_size > ((dataPos + dataLen) - nRTPD_Offset)) {
                        break;
                    }

                    byte[] nRTPD_parser = new byte[NAL_unit_size + 4];

                    nRTPD_parser[3] = 1;

                    Buffer.BlockCopy(
                        dataRef,
                        nRTPD_Offset,
                        nRTPD_parser,
                        4,
                        NAL_unit_size);

                    // Only an entry leaving fewer than 2 bytes after it carries the frame-end
                    // flag: with 10 bytes after the size field, an 8-byte entry leaves room for
                    // another size and is not last, while a 9- or 10-byte entry is.
                    PushNalData(
                        nRTPD_parser,
                        0,
                        nRTPD_parser.Length,
                        separatorReplaecedByInfo && nRTPD_Offset + NAL_unit_size + 2 > dataPos + dataLen,
                        streamGuid,
                        ref currentTime);

                    nRTPD_Offset += NAL_unit_size;
                }

                return;
            }
        }

        // The start code for a first fragment needs its own segment, because the rebuilt header
        // directly follows the FU indicator in dataRef.
        if (ListIterationSkiped) {
            SpecInitDataSender.Segments
                .Add(new ByteSearch.ByteSegment(new byte[] { 0, 0, 0, 1 }, 0, 4)); // 4 byte NAL startcode
        }
        // Queues the unit minus its first HightLenght bytes, as a segment over dataRef starting at
        // dataPos + HightLenght.
        SpecInitDataSender.Segments
            .Add(new ByteSearch.ByteSegment(
                            dataRef,
                            dataPos + HightLenght,
                            dataLen - HightLenght));

        ProssesNalUnitBytesProcessedCount = itemProssesNalUnitBytesProcessedCount;

        // The finally block empties the queue even when EmitFrame throws, so a rejected frame does
        // not merge into the next.
        if (separatorReplaecedByInfo) {
            try {
                EmitFrame(SpecInitDataSender, streamGuid, ref currentTime);
            } finally {
                SpecInitDataSender.Segments.Clear();
            }
        }
    }

    /// <summary>
    /// Emits whatever is queued; does nothing when the queue is empty or SpecInitDataSender has no
    /// parameter sets.
    /// </summary>
    public void FlushFrame(Guid streamGuid, ref long currentTime) {
        if (SpecInitDataSender.Segments.Count < 1 ||
            SpecInitDataSender.SpecInitData == null) {
            return;
        }

        try {
            EmitFrame(SpecInitDataSender, streamGuid, ref currentTime);
        } finally {
            SpecInitDataSender.Segments.Clear();
        }
    }

    protected RawH264IFrame IFrameReceivedAction(RawH264IFrame _frame) {
        GovFrameCount = 0;

        _frame.SpecInitData = SpecInitData;

        return _frame;
    }

    protected RawH264PFrame CountGovFrame(RawH264PFrame _frame) {
        if (++GovFrameCount > (long)CameraSettings.MaxGovSize) {
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }

        return _frame;
    }

    /// <summary>
    /// Accumulator for one frame: segments in arrival order, the parameter sets to prefix and the
    /// slice type, where -1 means none recorded.
    /// </summary>
    public class FrameBuffer {
        public byte[] SpecInitData;
        public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();
        public int NalSliceType = -1;

        public FrameBuffer() {

        }

        public FrameBuffer(byte[] SpecInitData) {
            this.SpecInitData = SpecInitData;
        }
    }

    public delegate void FrameReadyHandler(RawH264Frame _frame);
}
