/*
 * Reassembles H.264 frames from RTP payloads, each given to ProcessNalUnit with a four-byte start
 * code in front of the NAL header. SPS and PPS units are cached, and once both are present and
 * SpecInitParser accepts them, they are joined into SpecInitData, which is put in front of every
 * I-frame. Single slices, FU-A/FU-B fragments and STAP-A/STAP-B aggregates become byte segments in
 * one shared FrameBuffer, and each aggregate is split and fed back through ProcessNalUnit one
 * sub-unit at a time. When the caller marks the last packet or calls FlushPendingFrame, EmitFrame
 * joins the segments, wraps them as an I- or P-frame and passes them to FrameCallback. P-frames
 * are dropped until the first I-frame after construction or Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Класс для преобразования RTP+H.264 потока в сырые кадры.
/// </summary>
/// 
public class H264FrameAssembler12
{
    protected Gardalor.IBytesMemoryManager MemoryManager;
    public delegate void FrameReadyHandler(Gardalor.Frames.Video.RawH264Frame _frame);

    /// <summary>
    /// Вызывается при готовности очередного кадра
    /// </summary>
    /// 
    public FrameReadyHandler FrameCallback;

    /// <summary>
    /// SPS bytes followed by PPS bytes, start codes included; set only by UpdateSpecInitData, and
    /// only after SpecInitParser returns 0 for it.
    /// </summary>
    protected byte[] SpecInitData;

    protected Gardalor.Frames.RawFrame[] FrameSlots;

    protected long FirstTimestamp;
    protected long PreviousTimestamp;
    protected long TimestampOffset;

    /// <summary>
    /// P-frames since the last I-frame; CountPFrame checks it against CameraSettings.MaxGovSize.
    /// </summary>
    protected long GovFrameCount = 0;

    private int lastTimestamp = 0;
    private byte[] sps, pps;
    /// <summary>
    /// Offset from pos where the copied payload of the current packet starts: 0 for a whole unit, 5
    /// or 7 for the first FU-A or FU-B fragment, 6 or 8 for later fragments.
    /// </summary>
    private int _pos0 = 0;
    /// <summary>
    /// True when the current packet is the first fragment, so a separate 00 00 00 01 segment must
    /// come before its rebuilt NAL header.
    /// </summary>
    private bool _sps_pps_isFreeze = false;
    private int frameTimestamp = 0;

    /// <summary>
    /// Splits an Annex B byte stream at each 00 00 01 and returns each unit with one extra leading
    /// zero. For 00 00 01 65 AA 00 00 01 41 BB the matches are at 0 and 5, so the result is 00 00
    /// 00 01 65 AA and 00 00 00 01 41 BB. Bytes before the first match are dropped, and the last
    /// unit runs to the end of the array.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] b)
    {
        byte[] pattern = new byte[] { 0, 0, 1 };
        List<byte[]> lst1 = new List<byte[]>(4);
        if (b == null || pattern == null || b.Length < 1 || pattern.Length < 1)
            return lst1;
        int i_ = ByteSearch.IndexOf2(b, pattern, 0, b.Length);
        while (i_ >= 0)
        {
            if (i_ + pattern.Length > b.Length)
                break;
            int next_i_ = ByteSearch.IndexOf2(b, pattern, i_ + pattern.Length, b.Length - i_ - pattern.Length);
            // A next match ends the current unit there; with no next match, the unit takes the
            // rest of the array.
            if (next_i_ > 0)
            {
                byte[] lst_k = new byte[next_i_ - i_ + 1];
                lst_k[0] = 0;
                Buffer.BlockCopy(b, i_, lst_k, 1, lst_k.Length - 1);
                lst1.Add(lst_k);
            }
            else
            {
                byte[] lst_k = new byte[b.Length - i_ + 1];
                lst_k[0] = 0;
                Buffer.BlockCopy(b, i_, lst_k, 1, lst_k.Length - 1);
                lst1.Add(lst_k);
            }
            i_ = next_i_;
        }
        return lst1;
    }

    /// <summary>
    /// Cleared by the first emitted I-frame; while it is set, EmitFrame drops P-frames.
    /// </summary>
    protected bool WaitingForKeyFrame = true;

    protected SliceHeaderParser SliceParser = new SliceHeaderParser();
    protected SliceHeaderParser SpecInitParser = new SliceHeaderParser();

    /// <summary>
    /// Collects the segments of the frame being built across ProcessNalUnit calls until EmitFrame
    /// copies them out.
    /// </summary>
    private FrameBuffer _frameBuffer = new FrameBuffer();

    public H264FrameAssembler12()
    {
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(1024 * 1024 * 16, 1024 * 512);
        FrameSlots = new Gardalor.Frames.RawFrame[512];
    }

    /// <summary>
    /// Drops the cached SPS/PPS and any partial frame, so nothing is emitted until new parameter
    /// sets and an I-frame arrive; SpecInitParser is kept as it is.
    /// </summary>
    public void Reset()
    {
        WaitingForKeyFrame = true;
        sps = null;
        pps = null;
        SpecInitData = null;
        SliceParser = new SliceHeaderParser();
        _frameBuffer = new FrameBuffer();
    }

    /// <summary>
    /// Запрашивает тип NalUnit
    /// </summary>
    /// <param name="b">данные</param>
    /// <param name="pos">позиция начала NalUnit в данных</param>
    /// 
    protected int GetNalType(byte[] b, int pos)
    {
        // The low five bits of the NAL header are the unit type; 0x65 & 0x1F gives 5, 0x67 gives
        // 7.
        return (b[pos] & 0x1f);
    }

    private void UpdateSpecInitData()
    {
        byte[] specInfoArray = new byte[sps.Length + pps.Length];
        System.Buffer.BlockCopy(sps, 0, specInfoArray, 0, sps.Length);
        System.Buffer.BlockCopy(pps, 0, specInfoArray, sps.Length, pps.Length);
        // The joined SPS+PPS only replaces SpecInitData when this call returns 0; otherwise the
        // previous SpecInitData, and the frame buffer's copy, stay in use.
        if (SpecInitParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(specInfoArray) == 0)
        {
            SpecInitData = specInfoArray;
            _frameBuffer.SpecInitData = SpecInitData;
            SliceParser._jqLbMzMdLGZxtR1FaoWXW9wayraA(SpecInitData);
        }
    }

    /// <summary>
    /// Drops the frame when no slice type has been parsed or no SpecInitData is known.
    /// </summary>
    protected void EmitFrame(FrameBuffer _frameBuffer, Guid id, ref long e)
    {
        if (_frameBuffer.SliceType == -1)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }
        if (_frameBuffer.SpecInitData == null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }
        Basic.Parsing.ContentLevel.H264.H264_FrameTypes _frameType = SliceHeaderParser.ToFrameType(_frameBuffer.SliceType);
        int size = 0;
        // The size is the sum of every segment length, plus SpecInitData for an I-frame: with 30
        // bytes of SpecInitData and segments of 1000 and 500 bytes, the I-frame array is 1530
        // bytes.
        if (_frameType == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.I_Frame)
            size += _frameBuffer.SpecInitData.Length;
        foreach (var hbuf in _frameBuffer.Segments)
            size += hbuf._3Bm9LWcckCNLB2SRyyIqGo8Twxc;


        byte[] newFrameBuff = null;
        newFrameBuff = new byte[size];
        int j_ = 0;
        if (_frameType == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.I_Frame)
        {
            System.Buffer.BlockCopy(_frameBuffer.SpecInitData, 0, newFrameBuff, j_, _frameBuffer.SpecInitData.Length);
            j_ += _frameBuffer.SpecInitData.Length;
        }
        foreach (var hbuf in _frameBuffer.Segments)
        {
            // The segments are copied in arrival order, so the emitted frame is the start codes
            // and NAL units back to back.
            System.Buffer.BlockCopy(hbuf._YZUBn4S0DM4OZ6wkyQml7DAkbDd, hbuf._e4cH66Dq9j5XKIJ3eUu5vDotU5g, newFrameBuff, j_, hbuf._3Bm9LWcckCNLB2SRyyIqGo8Twxc);
            j_ += hbuf._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
        }

        Gardalor.Frames.Video.RawH264Frame h264 = null;
        switch (_frameType)
        {
            case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.P_Frame:
                {
                    {//p-фрейм
                        if (!WaitingForKeyFrame)
                        {
                            Gardalor.Frames.Video.RawH264PFrame rawH264PFrame = new Gardalor.Frames.Video.RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(newFrameBuff));
                            h264 = CountPFrame(rawH264PFrame);
                        }
                    }
                    break;
                }
            case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.I_Frame:
                {
                    {//i-фрейм
                        Gardalor.Frames.Video.RawH264IFrame rawH264IFrame = new Gardalor.Frames.Video.RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(newFrameBuff));
                        h264 = _RawH264IFrameAlteration(rawH264IFrame);

                        // Set only after an I-frame is built, so that P-frames are accepted from
                        // here on.
                        WaitingForKeyFrame = false;
                    }
                    break;
                }
            case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.B_Frame:
                {
                    // B slices and unknown slice types end processing with an exception instead of
                    // being dropped.
                    throw new Exception("Неверный тип КАДРА : тип кадра = B");
                }
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }


        if (h264 != null)
            FrameCallback(h264);
    }

    // 28 -> FU-A
    // 24 -> STAP-A

    /// <summary>
    /// Обработка H.264-пакетов RTP: получает данные, упаковывает в кадр и передает наружу
    /// </summary>
    /// <param name="h264Frame">Данные, из которых необходимо сформировать кадр</param>
    /// <param name="id">идентификатор фрейма</param>
    /// <param name="e">счетчик</param>
    public void ProcessNalUnit(byte[] h264Frame, int pos, int size, bool addEndBounds, Guid id, ref long e)
    {
        // Needs at least a four-byte start code and a NAL header byte, all inside the array.
        if (h264Frame == null ||
            size < 5 ||
            h264Frame.Length - pos < size)
            return;

        _pos0 = 0;
        _sps_pps_isFreeze = false;

        int nalUnitType = GetNalType(h264Frame, pos + 4);

        #region preparingHeader
        // Parameter sets never reach the frame buffer; they only change SpecInitData, which goes
        // into the next I-frame.
        if (nalUnitType == 7 || // SPS
            nalUnitType == 8)   // PPS
        {
            bool updated = false;
            if (nalUnitType == 7)
            {
                // A parameter set is copied only when its bytes differ from the cached one, so
                // repeated identical SPS/PPS do not rebuild SpecInitData.
                if (!ByteSearch.RangeEquals(sps, 0, sps == null ? 0 : sps.Length, h264Frame, pos, size))
                {
                    sps = new byte[size];
                    Array.Copy(h264Frame, pos, sps, 0, size);
                    updated = true;
                }
            }
            else if (!ByteSearch.RangeEquals(pps, 0, pps == null ? 0 : pps.Length, h264Frame, pos, size))
            {
                pps = new byte[size];
                Array.Copy(h264Frame, pos, pps, 0, size);
                updated = true;
            }
            if (updated && sps != null && pps != null && sps.Length != 0 && pps.Length != 0)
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
        #endregion

        // Aggregates are always unpacked, but any other unit is ignored until this SliceParser
        // check returns true.
        if (nalUnitType != 24 && nalUnitType != 25 && !SliceParser._CcUAIluhYRS0RSlkR1mnyiXARhP())
            return;

        switch (nalUnitType)
        {
            case 5:
            case 1:
                {
                    // A whole slice: its header gives the slice type for the frame, and the packet
                    // is stored from its start code.
                    SliceParser._c2delvl2oIYzaJ7zpij8m50rukJ(h264Frame, pos + 4, ref _frameBuffer.SliceType, ref frameTimestamp);
                    _pos0 = 0;
                }
                break;

            // SEI units are dropped without being logged.
            case 6:
                return;

            case 0:
            case 2:
            case 3:
            case 4:
            case 9:
            case 10:
            case 11:
            case 12:
            case 13:
            case 14:
            case 15:
            case 16:
            case 17:
            case 18:
            case 19:
            case 20:
            case 21:
            case 22:
            case 23:
                Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + nalUnitType);
                return;

            case 28://ФРАГМЕНТ
                {
                    // Needs the FU indicator and the FU header.
                    if (h264Frame.Length - pos < 6)
                        return;
                    // Start bit 0x80 marks the first fragment of a NAL unit.
                    if ((h264Frame[pos + 5] & 0x80) == 0x80)
                    {
                        SliceParser._c2delvl2oIYzaJ7zpij8m50rukJ(h264Frame, pos + 5, ref _frameBuffer.SliceType, ref frameTimestamp);

                        _pos0 = 5;

                        // Rebuilds the NAL header over the FU header: F and NRI bits come from the
                        // indicator, type from the FU header. Indicator 0x7C with header 0x85
                        // gives 0x60 + 0x05 = 0x65.
                        h264Frame[pos + 5] = (byte)((h264Frame[pos + 4] & 0xE0) + (h264Frame[pos + 5] & 0x1f));

                        _sps_pps_isFreeze = true;
                    }
                    else if ((h264Frame[pos + 5] & 0x40) == 0x40)
                    {
                        // Middle and end fragments both skip start code, indicator and FU header;
                        // the frame end comes from addEndBounds, not the end bit.
                        _pos0 = 6;
                    }
                    else
                    {
                        _pos0 = 6;
                    }
                }
                break;

            case 24://РЕЖИМ ОБЪЕДИНЕНИЯ

                // Skips the start code and the aggregation header byte; each sub-unit follows as a
                // 16-bit big-endian size and its bytes.
                int p_ = pos + 5;
                while (p_ + 2 <= pos + size)
                {
                    // High byte first: 0x01 0x2C gives 300.
                    ushort subPacketSize = (ushort)((h264Frame[p_ + 1] & (UInt32)0xFFUL) | ((h264Frame[p_ + 0] & (UInt32)0xFFUL) << 8));
                    p_ += 2;
                    // A size that runs past the end of the packet stops the loop; earlier
                    // sub-units have already been handled.
                    if (subPacketSize > pos + size - p_)
                        break;

                    byte[] subPacket = new byte[subPacketSize + 4];
                    subPacket[3] = 1;

                    System.Buffer.BlockCopy(h264Frame, p_, subPacket, 4, subPacketSize);
                    // Each sub-unit gets its own 00 00 00 01 prefix and goes through the full path
                    // again, with the same addEndBounds.
                    ProcessNalUnit(subPacket, 0, subPacket.Length, addEndBounds, id, ref e);
                    p_ += subPacketSize;
                }
                return;

            case 29://ФРАГМЕНТ
                if (h264Frame.Length - pos < 8)
                    return;
                if ((h264Frame[pos + 5] & 0x80) == 0x80)
                {
                    // FU-B carries a 2-byte decoding order number after the FU header, so the
                    // rebuilt NAL header is written into its last byte and the payload starts at
                    // offset 7.
                    h264Frame[pos + 7] = (byte)((h264Frame[pos + 4] & 0xE0) + (h264Frame[pos + 5] & 0x1f));

                    SliceParser._c2delvl2oIYzaJ7zpij8m50rukJ(h264Frame, pos + 7, ref _frameBuffer.SliceType, ref frameTimestamp);

                    _sps_pps_isFreeze = true;

                    _pos0 = 7;
                }
                else if ((h264Frame[pos + 5] & 0x40) == 0x40)
                {
                    _pos0 = 8;
                }
                else
                {
                    _pos0 = 8;
                }
                break;

            case 25://РЕЖИМ ОБЪЕДИНЕНИЯ

                // As with STAP-A, but the aggregation header is followed by a 2-byte decoding
                // order number, so sizes start at pos + 7.
                int p_B = pos + 7;
                while (p_B + 2 <= pos + size)
                {
                    ushort subPacketSize = (ushort)((h264Frame[p_B + 1] & 0xFFUL) | ((h264Frame[p_B + 0] & 0xFFUL) << 8));
                    p_B += 2;
                    if (subPacketSize > pos + size - p_B)
                        break;

                    byte[] subPacket = new byte[subPacketSize + 4];
                    subPacket[3] = 1;

                    Buffer.BlockCopy(h264Frame, p_B, subPacket, 4, subPacketSize);

                    ProcessNalUnit(subPacket, 0, subPacket.Length, addEndBounds, id, ref e);
                    p_B += subPacketSize;
                }
                return;

        }

        if (_sps_pps_isFreeze)
        {
            _frameBuffer.Segments.Add(new ByteSearch.ByteSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
        }

        // Stores the payload from _pos0 to the end of the packet, so a fragmented unit is rebuilt
        // from its successive fragments.
        _frameBuffer.Segments.Add(new ByteSearch.ByteSegment(h264Frame, pos + _pos0, size - _pos0));

        lastTimestamp = frameTimestamp;

        // The caller marks the last packet of a frame; the frame is emitted and its segments
        // cleared for the next frame.
        if (addEndBounds)
        {
            EmitFrame(_frameBuffer, id, ref e);
            _frameBuffer.Segments.Clear();
        }
    }

    /// <summary>
    /// Emits a frame still being built when its last packet never came with addEndBounds set; does
    /// nothing without segments or SpecInitData.
    /// </summary>
    public void FlushPendingFrame(Guid id, ref long timestamp)
    {
        if (_frameBuffer.Segments.Count < 1 || _frameBuffer.SpecInitData == null)
            return;

        EmitFrame(_frameBuffer, id, ref timestamp);
        _frameBuffer.Segments.Clear();
    }

    protected Gardalor.Frames.Video.RawH264IFrame _RawH264IFrameAlteration(Gardalor.Frames.Video.RawH264IFrame rawH264IFrame)
    {
        // An I-frame starts a new group, so the P-frame count starts again from zero.
        GovFrameCount = 0;

        rawH264IFrame.SpecInitData = SpecInitData;

        return rawH264IFrame;
    }

    protected Gardalor.Frames.Video.RawH264PFrame CountPFrame(Gardalor.Frames.Video.RawH264PFrame rawH264PFrame)
    {
        // For MaxGovSize 50, the 51st P-frame after an I-frame throws instead of being returned.
        if (++GovFrameCount > CameraSettings.MaxGovSize)
            throw new System.ApplicationException($"Слишком большой размер GOV (более {CameraSettings.MaxGovSize}), уменьшите размер GOV в настройке камеры.");
        return rawH264PFrame;
    }

    /// <summary>
    /// State of one frame being built: its segments, the SpecInitData copy EmitFrame checks, and
    /// the parsed slice type.
    /// </summary>
    public class FrameBuffer
    {
        public byte[] SpecInitData;

        public List<ByteSearch.ByteSegment> Segments = new List<ByteSearch.ByteSegment>();

        /// <summary>
        /// -1 means no slice header has been parsed yet; EmitFrame refuses to emit in that case.
        /// </summary>
        public int SliceType = -1;

        public FrameBuffer()
        {
        }
        public FrameBuffer(byte[] specInitData)
        {
            this.SpecInitData = specInitData;
        }

    }
}
