/*
 * Turns H.264 NAL units, given one at a time with a 4-byte prefix before each header byte, into
 * complete I- and P-frames delivered through the FrameReady delegate. ProcessNalUnit keeps SPS and
 * PPS aside and combines them into SpecInitData, unpacks STAP-A/B aggregates by calling itself,
 * and collects slice and FU-A/B fragment bytes as segments in one reused FrameBuffer. When the
 * caller marks the frame end, or calls FlushPendingFrame, BuildFrame concatenates the segments,
 * puts SpecInitData in front of I-frames, and counts P-frames against the camera's GOV limit.
 * P-frames are dropped until the first I-frame, and Reset returns the assembler to that waiting
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor;
using Gardalor.Tools;

/// <summary>
/// делает из потока байт H264 --> кадры IFrame, PFrame
/// </summary>
public class H264FrameAssembler14
{
    protected IBytesMemoryManager MemoryManager;

    /// <summary>
    /// Holds the pieces of the frame being assembled: the parameter-set block in force, the
    /// segments to concatenate, and the slice type the parser last reported for a slice start. -1
    /// means no slice start has been seen yet, and BuildFrame then skips the buffer.
    /// </summary>
    public class FrameBuffer
    {
        /// <summary>
        /// Буфер со специфической информацией - SPS, PPS инфой
        /// </summary>
        public byte[] SpecInitData;
        /// <summary>
        /// массив NALUNIT в пределах одного пакета
        /// </summary>
        public List<ByteSearch.ByteSegment> NalUnits = new List<ByteSearch.ByteSegment>();
        /// <summary>
        /// Тип слайса - оставшейся части кадра
        /// </summary>
        public int NalSliceType = -1;

        public FrameBuffer() { }
        public FrameBuffer(byte[] fromBytes) { SpecInitData = fromBytes; }
    };
    /// <summary>
    /// A single buffer is reused for every frame: its unit list is cleared after each build, but
    /// its slice type and SpecInitData carry over until Reset replaces the whole object.
    /// </summary>
    private FrameBuffer _frameBuffer = new FrameBuffer();

    public delegate void FrameReadyHandler(RawH264Frame _frame);

    /// <summary>
    /// BuildFrame invokes this directly with no null check, so a handler must be attached before
    /// the first I- or P-frame completes.
    /// </summary>
    public FrameReadyHandler FrameReady;

    public H264FrameAssembler14()
    {
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
        RawFrames = new RawFrame[512];
    }

    public static List<byte[]> SplitNalUnits(byte[] b)
    {
        byte[] sep = new byte[] { 0, 0, 1 };

        List<byte[]> result = new List<byte[]>(4);

        if (b == null || sep == null || (b.Length < 1) || (sep.Length < 1))
            return result;
        else
        {
            int i = ByteSearch.IndexOf2(b, sep, 0, b.Length);
            int prevOccur;

            while (i >= 0)
            {
                if (i + sep.Length > b.Length)
                    break;

                #region

                prevOccur = ByteSearch.IndexOf2(b, sep,
                    i + sep.Length, b.Length - i - sep.Length);

                if (prevOccur > 0)
                {
                    // The IndexOf2 result is used as an absolute position, and the extra leading
                    // zero turns the 3-byte start code into 00 00 00 01. For b = 00 00 01 67 AA 00
                    // 00 01 68 BB this gives 00 00 00 01 67 AA, then 00 00 00 01 68 BB; bytes
                    // before the first start code are dropped.
                    byte[] seqNALUBytes = new byte[prevOccur - i + 1];
                    seqNALUBytes[0] = 0x00;
                    Buffer.BlockCopy(b, i, seqNALUBytes, 1, seqNALUBytes.Length - 1);

                    result.Add(seqNALUBytes);
                }
                else
                {
                    byte[] seqNALUBytes = new byte[b.Length - i + 1];
                    seqNALUBytes[0] = 0x00;
                    Buffer.BlockCopy(b, i, seqNALUBytes, 1, seqNALUBytes.Length - 1);

                    result.Add(seqNALUBytes);
                }

                #endregion
                // After the last unit prevOccur is negative, which ends the loop.
                i = prevOccur;

            }

            return result;
        }
    }

    /// <summary>
    /// Когда переконфигурировали - обнуление
    /// </summary>
    public void Reset()
    {
        // P-frames are dropped again until the next I-frame, and frames are skipped until a new
        // SPS/PPS pair is combined, because the fresh FrameBuffer has no SpecInitData. SpecParser
        // is not replaced.
        WaitingForIFrame = true;

        _sps = null;
        _pps = null;

        SpecInitData = null;
        _frameBuffer = new FrameBuffer();

        ActiveParser = new SliceHeaderParser();
    }
    /// <summary>
    /// Первый флаг самого raw-пакета = тип NALU
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    protected int GetNalUnitType(byte[] buffer, int offset)
    {
        // Low five bits of the header byte: 0x67 & 0x1F = 7 (SPS), 0x65 & 0x1F = 5 (IDR slice),
        // 0x7C & 0x1F = 28 (FU-A).
        return buffer[offset] & 0x1F;
    }

    protected byte[] SpecInitData;
    protected RawFrame[] RawFrames;
    /// <summary>
    /// Cleared only when an I-frame is built, and set again by Reset.
    /// </summary>
    protected bool WaitingForIFrame = true;


    /// <summary>
    /// Буфер для SPS
    /// </summary>
    private byte[] _sps;
    /// <summary>
    /// Буфер для PPS
    /// </summary>
    private byte[] _pps;

    /// <summary>
    /// Собирание структуры SPS, PPS вместе
    /// </summary>
    private void CombineSpsPps()
    {
        // оба значения не null-but
        byte[] specData
            = new byte[_sps.Length +
                _pps.Length];
        // Each stored copy includes the 4-byte prefix it arrived with, so the block is prefix+SPS
        // followed by prefix+PPS.
        Buffer.BlockCopy(_sps,
            0,
            specData, 0,
            _sps.Length);

        Buffer.BlockCopy(_pps,
            0,
            specData,
            _sps.Length,
            _pps.Length);

        // проверка - а обязательно ли перенастраивать декодер?!
        if (SpecParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(specData) == 0)
        {
            // Only a result of 0 makes the new block take effect; otherwise the previous
            // SpecInitData and parser configuration stay in force.
            SpecInitData = specData;
            // The frame in progress gets the new block too, so an I-frame completed with it
            // carries the new parameters.
            _frameBuffer.SpecInitData = SpecInitData;

            // ПЕРЕНАСТРОИТЬ декодер
            ActiveParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(SpecInitData);
        }
    }


    /// <summary>
    /// ActiveParser reads slice headers and is reconfigured with each accepted block, while
    /// SpecParser only performs the check in CombineSpsPps; Reset replaces only ActiveParser.
    /// </summary>
    protected SliceHeaderParser ActiveParser = new SliceHeaderParser();
    protected SliceHeaderParser SpecParser = new SliceHeaderParser();

    /// <summary>
    /// Counts P-frames since the last I-frame and is zeroed by PrepareIFrame.
    /// </summary>
    protected long GovFrameCount = 0;
    protected long StreamTimestamp = 0;
    protected long PreviousTimestamp = 0;

    protected long DetectedIFrameCount = 0;
    protected void BuildFrame(FrameBuffer buffer, Guid streamId, ref long timestamp)
    {
        // Both guards return without touching NalUnits; the callers clear the list.
        if (buffer.NalSliceType == -1)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }

        if (buffer.SpecInitData == null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }

        Basic.Parsing.ContentLevel.H264.H264_FrameTypes frameType =
            SliceHeaderParser.ToFrameType(buffer.NalSliceType);

        // Example: an I-frame with a 30-byte spec block and segments of 4 and 1200 bytes gives
        // totalSize 1234. A P-frame gets no spec block, so the same segments give 1204.
        int totalSize = 0;
        if (frameType == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.IFrame)
            totalSize += buffer.SpecInitData.Length;

        foreach (ByteSearch.ByteSegment segment in buffer.NalUnits)
        {
            // This is the same segment field passed as the copy count below, so the sum equals the
            // bytes copied.
            totalSize += segment._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
        }

        byte[] _bufferForN = null;

        _bufferForN = new byte[totalSize];

        int position = 0;

        if (frameType == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.IFrame)
        {
            Buffer.BlockCopy(buffer.SpecInitData,
                0,
                _bufferForN,
                position,
                buffer.SpecInitData.Length);

            position += buffer.SpecInitData.Length;
        }


        foreach (ByteSearch.ByteSegment segment in buffer.NalUnits)
        {
            Buffer.BlockCopy(segment._YZUBn4S0DM4OZ6wkyQml7DAkbDd,
                segment._e4cH66Dq9j5XKIJ3eUu5vDotU5g,
                _bufferForN,
                position,
                segment._3Bm9LWcckCNLB2SRyyIqGo8Twxc);

            position += segment._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
        }

        #region

        RawH264Frame readyFrame = null;

        switch (frameType)
        {
            case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.PFrame:
                // While waiting for an I-frame, readyFrame stays null and the P-frame is
                // discarded.
                if (!WaitingForIFrame)
                {
                    RawH264PFrame fr = new RawH264PFrame(
                        MemoryManager.CreateReferencedBytesFrom(_bufferForN));
                    readyFrame = CountGovFrame(fr);
                }
                break;

            case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.IFrame:
                RawH264IFrame frame = new RawH264IFrame(
                    MemoryManager.CreateReferencedBytesFrom(_bufferForN));
                readyFrame = PrepareIFrame(frame);

                // The flag is cleared after the I-frame is built, so every later P-frame is
                // accepted.
                WaitingForIFrame = false;
                break;

            case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.BFrame:
                // These exceptions leave BuildFrame; ProcessNalUnit still clears the unit list in
                // its finally block.
                throw new Exception("Неверный тип КАДРА : тип кадра = B");

            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }

        if (readyFrame != null)
        {
            // передаем  только I, P-кадр
            FrameReady(readyFrame);
        }
        #endregion

    }

    private int _lastSliceExtra = 0;
    private int _sliceType = 0;

    private int _payloadOffset = 0;
    private bool _isFragmentStart = false;
    private int _sliceExtra = 0;

    /// <summary>
    /// The header byte sits at offset + 4. Single slices and fragments are appended as segments,
    /// parameter sets are stored, and aggregates are split and fed back through this method.
    /// isFrameEnd triggers BuildFrame.
    /// </summary>
    public void ProcessNalUnit(byte[] buffer, int offset, int length, bool isFrameEnd, Guid streamId, ref long timestamp)
    {
        byte[] packet = buffer;

        if (packet == null)
            return;


        if (packet.Length - offset < length)
        {
            return;
        }

        // The 4-byte prefix and the header byte must both be present.
        if (length < 5)
            return;

        // These fields hold state for this call only; a recursive call from an aggregate
        // overwrites them, which is harmless because aggregate branches return right after their
        // loop.
        _payloadOffset = 0;
        _isFragmentStart = false;

        int nalType = GetNalUnitType(packet, offset + 4);

        // ===== ВСЕГДА И ПРИ САМОМ ПЕРВОМ ПОДКЛЮЧЕНИИ ==============================
        if (nalType == 7 || nalType == 8)
        {
            bool changed = false;

            if (nalType == 7)  //SPS
            {
                // The stored copy holds the whole range, prefix included, so any byte difference
                // counts as a change.
                if (!ByteSearch.RangeEquals(_sps, 0,
                    _sps == null ? 0 : _sps.Length,
                    packet, offset, length))
                {
                    // изменилось -->
                    _sps = new byte[length];
                    Array.Copy(packet, offset, _sps, 0, length);
                    changed = true;
                }
            }
            else  //PPS
            {
                if (!ByteSearch.RangeEquals(_pps, 0,
                    _pps == null ? 0 : _pps.Length,
                    packet, offset, length))
                {
                    // изменилось -->
                    _pps = new byte[length];
                    Array.Copy(packet, offset, _pps, 0, length);
                    changed = true;
                }
            }


            // раз какой-то из уже есть - то собираем из спеши в целое
            if (changed &&
                (_sps != null &&
                 _pps != null) &&
                (_sps.Length > 0 && _pps.Length > 0))
            {
                // Both branches call the same method, so any changed SPS or PPS is recombined once
                // both exist.
                if (SpecInitData == null)
                    CombineSpsPps();
                else
                    CombineSpsPps();
            }
            // Parameter sets never enter the frame buffer and reach frames only through
            // SpecInitData.
            return;
        }
        // ===== ВСЕГДА И ПРИ САМОМ ПЕРВОМ ПОДКЛЮЧЕНИИ ==============================>


        // ========== ОСОБЕННОСТИ ПРИ КАДРЕ IDLE-FRAME: =================================
        if (!ActiveParser._CcUAIluhYRS0RSlkR1mnyiXARhP() && nalType != 24 && nalType != 25)
            return;
        // SKIP, канал сменили и знаем, SPS, PPS пока не пришли
        // =============================================================================


        int parseResult = 1;

        // ===========  так просто, без затей - LIVE CASE =================================
        if (nalType == 5 || nalType == 1)
        {
            // A single slice is parsed at its own header. Payload offset 0 keeps the prefix, so
            // the unit goes into the frame exactly as received.
            parseResult = ActiveParser._c2delvl2oIYzaJ7zpij8m50rukJ(
                packet, offset + 4,
                ref _frameBuffer.NalSliceType,
                ref _sliceExtra);
            _payloadOffset = 0;
        }

        else if (nalType == 6)  // SEI
        {
            // SEI units are dropped.
            return;
        }

        // Conv of TYPES -->
        if ((nalType == 0 || nalType == 2 ||
             nalType == 3 || nalType == 4 ||
             (nalType >= 9 && nalType <= 23)))
        {
            Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + nalType);
            return;
        }


        if (nalType == 28) //= 11100
        {
            // FU-A needs the indicator at offset + 4 and the FU header at offset + 5.
            if (packet.Length - offset < 6)
                return;

            // START
            if ((packet[offset + 5] & 0x80) == 128)
            {
                parseResult =
                    ActiveParser._c2delvl2oIYzaJ7zpij8m50rukJ(
                        packet, offset + 5,
                        ref _frameBuffer.NalSliceType,
                        ref _sliceExtra);
                // The FU header is then overwritten in the caller's buffer with the rebuilt NAL
                // header, taking the F/NRI bits from the indicator and the type from the FU
                // header: indicator 0x7C and FU header 0x85 give 0x60 + 0x05 = 0x65. The payload
                // from offset + 5 then starts with a valid header. The parser call above still
                // sees the original FU header byte.
                _payloadOffset = 5;
                // предыдущий тип     текущий тип 
                packet[offset + 5] = (byte)
                    ((((byte)((packet[offset + 4] & 0xE0))) +
                      ((byte)((packet[offset + 5] & 0x1F)))));

                // A start code segment is added before this payload below.
                _isFragmentStart = true;
            }
            else if ((packet[offset + 5] & 0x40) == 0x40) // END
            {
                // Middle and end fragments skip the prefix, indicator and FU header. The end bit
                // does not finish the frame by itself; only isFrameEnd does.
                _payloadOffset = 6;
            }
            else
            {
                _payloadOffset = 6;
            }
        }
        else if (nalType == 24) //= // 11000
        {
            // ПРОЙТИ ПО ВСЕМ УПАковАННЫМ NALS В ПАКЕТЕ
            int position = offset + 5;

            // STAP-A: after the indicator, each unit is a 2-byte big-endian size followed by that
            // many bytes. For example, 00 03 41 9A 02 yields one 3-byte unit.
            while (position < offset + length)
            {
                if (position + 2 > offset + length)
                    break;

                // Распаковка по типу packet-based
                ushort unitSize =
                    (ushort)(packet[position + 1] | packet[position] << 8);
                position += 2;

                // A size reaching past the packet ends the loop, and the units already extracted
                // are kept.
                if (unitSize > offset + length - position)
                    break;

                byte[] bnew = new byte[unitSize + 4];
                // The 00 00 00 01 prefix puts the unit's header at offset + 4, as every call
                // expects.
                bnew[3] = 1;

                Buffer.BlockCopy(packet, position, bnew, 4,
                    unitSize);

                // Aggregates pass the ActiveParser check, so parameter sets inside them can be
                // stored. isFrameEnd is passed unchanged, so when it is set, each contained slice
                // reaches BuildFrame on its own.
                ProcessNalUnit(bnew, 0, bnew.Length, isFrameEnd, streamId, ref timestamp);
                position += unitSize;
            }
            return;
            // распарсили их и разослали дальше методами
        }
        else if (nalType == 29) //29 = 11101
        {
            // FU-B adds a 2-byte decoding order number at offset + 6 and offset + 7 after the
            // indicator and FU header.
            if (packet.Length - offset < 8)
                return;

            if ((packet[offset + 5] & 0x80) == 0x80)
            {
                parseResult =
                    ActiveParser._c2delvl2oIYzaJ7zpij8m50rukJ(
                        packet, offset + 7,
                        ref _frameBuffer.NalSliceType,
                        ref _sliceExtra);
                // The rebuilt header overwrites the second DON byte, so the payload from offset +
                // 7 begins with it; later fragments skip to offset + 8.
                packet[offset + 7] = (byte)
                    ((((byte)((packet[offset + 4] & 0xE0))) +
                      ((byte)((packet[offset + 5] & 0x1F)))));

                _isFragmentStart = true;
                _payloadOffset = 7;
            }

            else if ((packet[offset + 5] & 0x40) == 0x40)
            {
                _payloadOffset = 8;
            }
            else
            {
                _payloadOffset = 8;
            }
        }
        else if (nalType == 25) //(11001)
        {
            // STAP-B skips the indicator and the 2-byte DON before its first size field.
            int position = offset + 7;

            while (position < offset + length)
            {
                if (position + 2 > offset + length)
                    break;

                ushort unitSize =
                    (ushort)(packet[position + 1] | packet[position] << 8);
                position += 2;

                if (unitSize > offset + length - position)
                    break;

                byte[] bnew = new byte[unitSize + 4];
                bnew[3] = 1;
                Buffer.BlockCopy(packet, position, bnew, 4,
                    unitSize);

                ProcessNalUnit(bnew, 0, bnew.Length, isFrameEnd, streamId, ref timestamp);
                position += unitSize;
            }
            return;
        }

        // Types 26, 27, 30 and 31 match no branch above and fall through here with payload offset
        // 0, so they are appended whole.
        if (_isFragmentStart)
        {
            _frameBuffer.NalUnits.Add(
                new ByteSearch.ByteSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
        }

        // Fragments contribute only their payload; single slices contribute the whole range.
        _frameBuffer.NalUnits.Add(
            new ByteSearch.ByteSegment(buffer, offset + _payloadOffset,
                length - _payloadOffset));

        _lastSliceExtra = _sliceExtra;

        // The finally block empties the list even when BuildFrame throws. NalSliceType is not
        // reset, so it carries over until the next slice start overwrites it.
        if (isFrameEnd)
        {
            try
            {
                BuildFrame(_frameBuffer, streamId, ref timestamp);
            }
            finally
            {
                _frameBuffer.NalUnits.Clear();
            }
        }
    }
    /// <summary>
    /// Builds whatever has been collected without waiting for isFrameEnd. Unlike ProcessNalUnit, it
    /// clears the list only when BuildFrame returns normally.
    /// </summary>
    public void FlushPendingFrame(Guid streamId, ref long timestamp)
    {
        if (_frameBuffer.NalUnits.Count < 1)
            return;

        if (_frameBuffer.SpecInitData == null)
            return;

        BuildFrame(_frameBuffer, streamId, ref timestamp);
        _frameBuffer.NalUnits.Clear();
    }

    protected RawH264IFrame PrepareIFrame(RawH264IFrame fIframe)
    {
        // считали, что кадр есть
        GovFrameCount = 0;

        // Attaches the block in force at build time, which may be newer than the one copied into
        // the frame bytes if CombineSpsPps ran in between.
        fIframe.SpecInitData = SpecInitData;

        return fIframe;
    }
    protected RawH264PFrame CountGovFrame(RawH264PFrame fPframe)
    {
        // Every P-frame after an I-frame increments the count. With MaxGovSize 50, the 51st
        // P-frame throws, and the exception passes out through BuildFrame.
        if (++GovFrameCount > CameraSettings.MaxGovSize)
            throw new ApplicationException(
                "Слишком большой размер GOV (более " +
                CameraSettings.MaxGovSize +
                "), уменьшите размер GOV в настройке камеры.");

        return fPframe;
    }
}
