/*
 * Turns incoming H.264 NAL units into complete frames for the FrameReady callback. ParseNalUnit
 * expects each unit to start with a four-byte start code followed by the NAL header. SPS (type 7)
 * and PPS (type 8) units are stored and joined into SpecInitData2. Slice units (types 1 and 5,
 * also when they arrive as RTP FU-A/FU-B fragments) are queued in slicedecoder. STAP-A/STAP-B
 * aggregates are split and fed back through ParseNalUnit one unit at a time. When a call is marked
 * completeFrame, or FlushFrame is called, EmitFrame joins the queued segments, prepends the
 * parameter sets to I-frames, and passes the frame on.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Basic.Parsing.ContentLevel.H264;
using Gardalor;

using Gardalor.Frames;
using Gardalor.Frames.Video;

/// <summary>
/// Выделяет NAL-юниты из фреймов, анализирует их и создает H.264-кадры для дальнейшей обработки
/// </summary>
public class RawH264FrameReconstructer : H264StreamParser3
{
    protected IBytesMemoryManager MemoryManager2;

    public delegate void FrameReadyHandler(RawH264Frame _frame);

    public FrameReadyHandler FrameReady;

    protected byte[] SpecInitData2;
    protected RawFrame[] FramePool;
    protected long FrameTime;
    protected long FrameIndex;
    protected long StartTime;
    protected long GovFrameCount2;

    private int NALMax_mb_address;
    private int NALsliceType;
    private byte[] priSpecBuf;
    private byte[] secSpecBuf;
    private int NalUnitStartOffset;
    private bool sps0startcodePresent;
    private int NALMax_mb_address_init;

    protected bool AwaitingKeyFrame2 = true;
    protected SliceHeaderParser StreamParser = new SliceHeaderParser();
    protected SliceHeaderParser ParameterSetValidator = new SliceHeaderParser();
    private FrameBuffer slicedecoder = new FrameBuffer();

    public RawH264FrameReconstructer()
    {
        // One memory manager is created per instance, and EmitFrame uses it to wrap every frame's
        // bytes.
        MemoryManager2 = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16L * 1024 * 1024, 512 * 1024);
        FramePool = new RawFrame[512];
    }

    public void Reset()
    {
        // Clearing the stored parameter sets and setting AwaitingKeyFrame2 means P-frames are
        // dropped again until new SPS/PPS arrive and an I-frame is emitted. slicedecoder and its
        // queued segments are left as they are.
        AwaitingKeyFrame2 = true;
        priSpecBuf = null;
        secSpecBuf = null;
        SpecInitData2 = null;
        StreamParser = new SliceHeaderParser();
    }

    #region Utils

    /// <summary>
    /// Отдает массив из массивов байт
    /// Входной массив: [информация][00][00][01][ЫЫЫЫЫЫЫЫЫЫЫ(N)][00][00][01][ЫЫЫЫЫЫЫЫЫЫЫ(M)]
    /// На выходе: [0][00][00][01][ЫЫЫЫЫЫЫЫЫЫЫ(N)], [0][00][00][01][ЫЫЫЫЫЫЫЫЫЫЫ(M)]
    /// </summary>
    /// <param name="a">входной массив</param>
    /// <returns>массив из массивов байт</returns>
    public static List<byte[]> SplitNalUnits(byte[] a)
    {
        // The search uses a three-byte start code, so a four-byte code 00 00 00 01 is found at its
        // last three bytes. The extra leading zero written into each output array turns every unit
        // back into a four-byte start code.
        byte[] tech = { 0, 0, 1 };

        List<byte[]> list = new List<byte[]>(4);

        if (a == null || tech == null || a.Length < 1 || tech.Length < 1)
            return list;

        // Example: a = [9,0,0,1,A,B,0,0,1,C] gives index0 = 1 and then index1 = 6, so the first
        // piece is [0,0,0,1,A,B]. Starting from 6, no further code is found, so the tail
        // [0,0,0,1,C] is taken and the loop ends. Bytes before the first start code are discarded.
        int index0 = Utils.IndexOfSequence(a, tech, 0, a.Length);
        while (index0 >= 0)
        {
            if (index0 + tech.Length > a.Length)
                break;
            int index1 = Utils.IndexOfSequence(a, tech, index0 + tech.Length, a.Length - index0 - tech.Length);

            // When no further start code is found, the else branch copies everything up to the end
            // of the input as the last unit.
            if (index1 > 0)
            {
                byte[] b = new byte[index1 - index0 + 1];
                b[0] = 0;
                System.Buffer.BlockCopy(a, index0, b, 1, b.Length - 1);

                list.Add(b);
            }
            else
            {
                byte[] b = new byte[a.Length - index0 + 1];
                b[0] = 0;
                System.Buffer.BlockCopy(a, index0, b, 1, b.Length - 1);

                list.Add(b);
            }

            // A negative index1 ends the loop after the tail unit has been added.
            index0 = index1;
        }

        return list;
    }

    protected int GetNalUnitType(byte[] nalUnitBuf, int offs)
    {
        // The low five bits of the NAL header byte hold the nal_unit_type. Callers pass offset + 4
        // to skip the four-byte start code.
        return (0x1f & nalUnitBuf[offs]);
    }

    /// <summary>
    /// Проверяет приход primary и secondary буферов.
    /// При условии выполнения создает спец данные
    /// </summary>
    private void Specorrect_Specbufs_to_spec_init_data()
    {
        // The SPS comes first and the PPS second, which is the order a decoder needs before the
        // first slice.
        byte[] specBuf = new byte[priSpecBuf.Length + secSpecBuf.Length];
        Buffer.BlockCopy(priSpecBuf, 0, specBuf, 0, priSpecBuf.Length);
        Buffer.BlockCopy(secSpecBuf, 0, specBuf, priSpecBuf.Length, secSpecBuf.Length);

        // The pair is accepted only when the separate validator parser returns 0 for it. Otherwise
        // the previous SpecInitData2 and StreamParser stay in use.
        if (ParameterSetValidator.GetNextNalUnits(specBuf) == 0)
        {
            SpecInitData2 = specBuf;
            slicedecoder.SpecInitData = SpecInitData2;
            // StreamParser is replaced with a fresh parser fed only the accepted parameter sets.
            // Until StreamParser.ReadYetSps holds, ParseNalUnit drops every slice unit.
            StreamParser = new SliceHeaderParser();
            StreamParser.GetNextNalUnits(SpecInitData2);
        }
    }

    protected void EmitFrame(FrameBuffer _sliceDecoder, Guid frameId, ref long time)
    {
        int frameLength = 0;

        // NALsliceType is still -1 when no first slice has been parsed by
        // GetNextNalUnitsParameters. The segments are then kept, not cleared here.
        if (_sliceDecoder.NALsliceType == -1)
        {
            Logger.Warn("frameBuffer.NALsliceType == -1");
            return;
        }

        if (_sliceDecoder.SpecInitData == null)
        {
            Logger.Warn("frameBuffer.SpecInitData == null");
            return;
        }
        H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(_sliceDecoder.NALsliceType);

        // Only I-frames carry the SPS/PPS bytes in front of them, so a decoder can start at any
        // key frame.
        if (frameType == H264_FrameTypes.I_FRAME)
            frameLength += _sliceDecoder.SpecInitData.Length;

        foreach (Utils.NalSegment nalUnitInfo in _sliceDecoder.Segments)
            frameLength += nalUnitInfo.NalUnitLength;

        // The buffer size is worked out in two passes over the same data. Example: 20 bytes of
        // parameter sets plus slices of 500 and 300 bytes give an I-frame of 820 bytes.
        byte[] frameContent=null;
        frameContent = new byte[frameLength];
        {
            int nReaded = 0;
            if (frameType == H264_FrameTypes.I_FRAME)
            {
                Buffer.BlockCopy(_sliceDecoder.SpecInitData, 0, frameContent, nReaded, _sliceDecoder.SpecInitData.Length);
                nReaded += _sliceDecoder.SpecInitData.Length;
            }
            foreach (Utils.NalSegment nalUnitInfo in _sliceDecoder.Segments)
            {
                Buffer.BlockCopy(nalUnitInfo._NalUnitbytes, nalUnitInfo._NalUnitStartIndex, frameContent, nReaded, nalUnitInfo.NalUnitLength);
                nReaded += nalUnitInfo.NalUnitLength;
            }

            // Укомплектовали фрейм, передаем в хендлер
            RawH264Frame return_frame = null;

            switch (frameType)
            {
                case H264_FrameTypes.P_FRAME:
                    // P-frames that come before the first I-frame (or after Reset) are dropped
                    // without a callback, because they cannot be decoded without a reference.
                    if (!AwaitingKeyFrame2)
                    {
                        RawH264PFrame frame = new RawH264PFrame(MemoryManager2.CreateReferencedBytesFrom(frameContent));
                        return_frame= InsertPFrame(frame);
                    }
                    break;
                case H264_FrameTypes.I_FRAME:
                    RawH264IFrame iFrame = new RawH264IFrame(MemoryManager2.CreateReferencedBytesFrom(frameContent));

                    // The shared SpecInitData2 is attached to the I-frame, and the P-frame counter
                    // used by InsertPFrame is restarted.
                    return_frame = AttachSpecInitData(iFrame);

                    AwaitingKeyFrame2 = false;
                    break;
                case H264_FrameTypes.B_FRAME:
                    // The segments are cleared before throwing so the next frame does not inherit
                    // the rejected slices. The exception still reaches the ParseNalUnit or
                    // FlushFrame caller.
                    _sliceDecoder.Segments.Clear();
                    throw new Exception("Неверный тип КАДРА : тип кадра = B");
                default:
                    _sliceDecoder.Segments.Clear();
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
            }

            // return_frame is null only for a dropped P-frame.
            if (return_frame != null)
                FrameReady(return_frame);

        }
    }
    /// <summary>
    /// Главный метод Парсинга.
    /// <para>Передаем туда буфер, смещение, длину</para>
    /// </summary>
    /// <param name="buf"></param>
    /// <param name="offset"></param>
    /// <param name="length"></param>
    public void ParseNalUnit(byte[] buf, int offset, int length, bool completeFrame, Guid frameId, ref long time)
    {
        // The length must cover the four-byte start code plus the NAL header. The range
        // offset..offset+length must also lie inside buf.
        if (buf == null) return;
        if (length < 5 || (buf.Length - offset) < length) return;

        NalUnitStartOffset = 0;
        sps0startcodePresent = false;

        // Определим тип нал-юнита
        int NAL_unit_type = GetNalUnitType(buf, offset + 4);

        int newlength = 1;

        // Parameter sets are never queued as slice segments. They are compared with the stored
        // copy, and a new pair is built only when one of them actually changed.
        if ((NAL_unit_type == 7 || NAL_unit_type == 8))
        {
            bool newNal = false;
            if (NAL_unit_type == 7)
            {
                if (!Utils.RegionEquals(priSpecBuf, 0, priSpecBuf != null ? priSpecBuf.Length : 0, buf, offset, length))
                {
                    priSpecBuf = new byte[length];
                    Array.Copy(buf, offset, priSpecBuf, 0, length);
                    newNal = true;
                }

            }
            else
            {
                if (!Utils.RegionEquals(secSpecBuf, 0, secSpecBuf != null ? secSpecBuf.Length : 0, buf, offset, length))
                {
                    secSpecBuf = new byte[length];
                    Array.Copy(buf, offset, secSpecBuf, 0, length);
                    newNal = true;
                }
            }
            // Rebuilding waits until both SPS and PPS have been seen at least once. Both branches
            // do the same rebuild.
            if (newNal && priSpecBuf != null && secSpecBuf != null && priSpecBuf.Length != 0 && secSpecBuf.Length != 0)
            {
                if (SpecInitData2 == null)
                {
                    Specorrect_Specbufs_to_spec_init_data();
                }
                else
                {
                    Specorrect_Specbufs_to_spec_init_data();
                }
            }
            return;
        }
        else
        {

            if (!StreamParser.ReadYetSps())
                return;

            newlength = 1;

            if (NAL_unit_type == 5 || NAL_unit_type == 1)
            {
                // Whole slice units (non-IDR 1, IDR 5) are queued from the start code on. The
                // parser records the slice type in slicedecoder.NALsliceType, which EmitFrame
                // later uses.
                newlength = StreamParser.GetNextNalUnitsParameters(buf, offset + 4, ref slicedecoder.NALsliceType, ref NALMax_mb_address_init);
                NalUnitStartOffset = 0;
            }
            else if (NAL_unit_type == 6)
            {
                // SEI units (type 6) are ignored and never reach the output frame.
                return;
            }
            else if (NAL_unit_type == 0 || (NAL_unit_type >= 2 && NAL_unit_type <= 4) || (NAL_unit_type >= 9 && NAL_unit_type <= 23))
            {
                Logger.Warn("H.264 Предупреждение: пришел NalUnit с типом = " + NAL_unit_type);
                return;
            }
            else if (NAL_unit_type == 28)
            {
                // FU-A: bit 0x80 of the FU header marks the first fragment. The original NAL
                // header is rebuilt in place from the F/NRI bits of the indicator and the type
                // bits of the FU header. A separate 00 00 00 01 segment is then queued in front of
                // it.
                if ((buf[offset + 5] & 128) == 128)
                {
                    newlength = StreamParser.GetNextNalUnitsParameters(buf, offset + 5, ref slicedecoder.NALsliceType, ref NALMax_mb_address_init);
                    NalUnitStartOffset = 5;
                    buf[offset + 5] = (byte)((buf[offset + 4] & 0xE0) + (buf[offset + 5] & 0x1F));

                    sps0startcodePresent = true;
                }
                else if ((buf[offset + 5] & 64) == 64)
                {
                    // Middle and end fragments (end bit 0x40 or neither bit) skip the indicator
                    // and FU header, so only payload bytes are appended after the first fragment.
                    NalUnitStartOffset = 6;
                }
                else
                {
                    NalUnitStartOffset = 6;
                }
            }
            else if (NAL_unit_type == 24)
            {
                // STAP-A payload starts after the aggregation header. Each unit has a 16-bit
                // big-endian size in front of it. Example: bytes 00 05 followed by five bytes give
                // one five-byte unit.
                int minOffset = offset + 5;
                while (minOffset + 2 <= offset + length)
                {
                    UInt16 size = (UInt16)(buf[minOffset + 1] | (buf[minOffset] << 8));
                    minOffset += 2;
                    // A size that runs past the end of the packet stops the unpacking. Units
                    // already unpacked stay queued.
                    if (size > offset + length - minOffset)
                        break;

                    // Each unit is given its own four-byte start code so the recursive
                    // ParseNalUnit call sees the same layout as a top-level call, with
                    // completeFrame passed through.
                    byte[] newBuf = new byte[size + 4];
                    newBuf[3] = 1;

                    Buffer.BlockCopy(buf, minOffset, newBuf, 4, size);
                    ParseNalUnit(newBuf, 0, newBuf.Length, completeFrame, frameId, ref time);

                    minOffset += size;
                }
                return;
            }
            else if (NAL_unit_type == 29)
            {
                if ((buf[offset + 5] & 128) == 128)
                {
                    // FU-B carries a two-byte decoding order number after the FU header, so the
                    // rebuilt NAL header is written at offset + 7 and the segment starts there.
                    buf[offset + 7] = (byte)((buf[offset + 4] & 0xE0) + (buf[offset + 5] & 0x1F));
                    newlength = StreamParser.GetNextNalUnitsParameters(buf, offset + 7, ref slicedecoder.NALsliceType, ref NALMax_mb_address_init);
                    sps0startcodePresent = true;

                    NalUnitStartOffset = 7;
                }
                else if ((buf[offset + 5] & 64) == 64)
                {
                    NalUnitStartOffset = 7;
                }
                else
                {
                    NalUnitStartOffset = 7;
                }
            }
            else if (NAL_unit_type == 25)
            {
                // STAP-B is unpacked like STAP-A, but its first unit size starts after the header
                // and the two-byte decoding order number.
                int minOffset = offset + 7;
                while (minOffset + 2 <= offset + length)
                {
                    UInt16 size = (UInt16)(buf[minOffset + 1] | (buf[minOffset] << 8));
                    minOffset += 2;
                    if (size > offset + length - minOffset)
                        break;

                    byte[] newBuf = new byte[size + 4];
                    newBuf[3] = 1;

                    Buffer.BlockCopy(buf, minOffset, newBuf, 4, size);
                    ParseNalUnit(newBuf, 0, newBuf.Length, completeFrame, frameId, ref time);

                    minOffset += size;
                }
                return;
            }

            // Only the first fragment of an FU-A/FU-B gets a start code. Later fragments continue
            // the same NAL unit in the output.
            if (sps0startcodePresent)
                slicedecoder.Segments.Add(new Utils.NalSegment(new byte[] { 0, 0, 0, 1 }, 0, 4)); //Добавляем стартовые данные 0 0 0 1

            // The segment refers to the caller's buffer, and EmitFrame reads it through
            // _NalUnitbytes when the frame is put together.
            slicedecoder.Segments.Add(new Utils.NalSegment(buf, offset + NalUnitStartOffset, length - NalUnitStartOffset));

            NALMax_mb_address = NALMax_mb_address_init;

            // Without completeFrame, segments keep piling up across calls until a later complete
            // call or FlushFrame emits them as one frame.
            if (completeFrame)
            {
                //Все NAL-юниты в буфере есть, реконструируем фрейм.
                EmitFrame(slicedecoder, frameId, ref time);

                slicedecoder.Segments.Clear();
            }

        }
    }

    /// <summary>
    /// Lets a caller emit the queued slices when the frame boundary is known only from outside, for
    /// example a timestamp change. Nothing happens if no parameter sets have been accepted yet.
    /// </summary>
    public void FlushFrame(Guid frameId, ref long time)
    {
        // Дернули, если готов хотя-бы один нал юнит и есть спсданные
        if (slicedecoder.Segments.Count >= 1 && slicedecoder.SpecInitData != null)
        {
            EmitFrame(slicedecoder, frameId, ref time);
            slicedecoder.Segments.Clear();
        }
    }

    #endregion

    #region IFrame and PFrame Handler

    protected RawH264IFrame AttachSpecInitData(RawH264IFrame iFrame)
    {
        // GovFrameCount2 counts P-frames since the last I-frame, so each I-frame starts a new
        // group.
        GovFrameCount2 = 0;
        iFrame.SpecInitData = SpecInitData2;
        return iFrame;
    }

    protected RawH264PFrame InsertPFrame(RawH264PFrame pFrame)
    {
        // With MaxGovLength = 30, the 31st P-frame after an I-frame throws before it is handed
        // out.
        GovFrameCount2++;
        if (GovFrameCount2 > H264_EncQualityParams.MaxGovLength)
            throw new ApplicationException("Слишком большой размер GOV (более " + H264_EncQualityParams.MaxGovLength +
                "), уменьшите размер GOV в настройке камеры.");
        return pFrame;
    }

    #endregion

    /// <summary>
    /// Holds the state of the frame being built: the accepted parameter sets, the queued NAL
    /// segments, and the slice type of the parsed slice.
    /// </summary>
    public class FrameBuffer
    {
        public byte[] SpecInitData;
        public List<Utils.NalSegment> Segments = new List<Utils.NalSegment>();

        /// <summary>
        /// -1 means no slice header has been parsed yet, and EmitFrame refuses to build a frame in
        /// that state.
        /// </summary>
        public int NALsliceType = -1;

        public FrameBuffer()
        { }

        public FrameBuffer(byte[] _specInitData)
        {
            SpecInitData = _specInitData;
        }
    }
}
