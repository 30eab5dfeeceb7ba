using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic;
using Basic.Parsing.ContentLevel.H264;
using NalHelpers = ByteSearch;

/// <summary>
/// Сборка кадров H.264 из NAL-блоков.
/// </summary>
public class H264Depacketizer2
{
    private int lastSliceFrameNum;
    private int sliceType;
    private byte[] sps;
    private byte[] pps;
    /// <summary>
    /// Bytes at the start of the current unit, counted from offset, that are left out of the
    /// appended segment: 0 for whole units, 5 or 6 for FU-A, 7 or 8 for FU-B.
    /// </summary>
    private int payloadOffset;
    /// <summary>
    /// Set on the first fragment of an FU-A or FU-B unit, so that a 00 00 00 01 segment is added in
    /// front of the rebuilt NAL header.
    /// </summary>
    private bool insertStartCode = false;
    /// <summary>
    /// Filled by ParseSliceHeader through a ref argument.
    /// </summary>
    private int sliceFrameNum;

    /// <summary>
    /// Сформировать список всех NAL_UNIT (в формате Annex B).
    /// </summary>
    /// <param name="data">Пакет данных, в котором содержатся NAL_UNIT (в формате Annex B).</param>
    /// <returns>Список всех NAL_UNIT в пакете данных.</returns>
    public static List<byte[]> SplitNalUnits(byte[] data)
    {
        // Searches for the 3-byte start code and adds one leading zero to each unit found, so
        // every returned unit begins with a 4-byte 00 00 00 01 prefix.
        byte[] startCode = { 0x00, 0x00, 0x01 };
        List<byte[]> nal = new List<byte[]>(4);

        // Null or empty input gives an empty list.
        if ((data == null) || (startCode == null) ||
            (data.Length < 1) || (startCode.Length < 1))
            return nal;

        int startFrame = NalHelpers.IndexOfSequence(data, startCode, 0, data.Length);

        while (startFrame >= 0)
        {
            if (startFrame + startCode.Length > data.Length)
                break;

            int nextFrame = NalHelpers.IndexOfSequence(data, startCode, startFrame + startCode.Length, data.Length - startFrame - startCode.Length);

            // Uses the search result as an index into data. For 00 00 01 65 AA 00 00 01 41 BB the
            // first code is at 0 and the next at 5, so the first unit is 00 plus bytes 0..4, which
            // is 6 bytes.
            if (nextFrame > 0)
            {
                byte[] f = new byte[(nextFrame - startFrame) + 1];
                f[0] = 0x00;
                Buffer.BlockCopy(data, startFrame, f, 1, f.Length - 1);
                nal.Add(f);
            }
            else
            {
                byte[] f = new byte[(data.Length - startFrame) + 1];
                f[0] = 0x00;
                Buffer.BlockCopy(data, startFrame, f, 1, f.Length - 1);
                nal.Add(f);
            }

            // The loop ends once the search finds no further start code.
            startFrame = nextFrame;
        }

        return nal;
    }

    protected Gardalor.IBytesMemoryManager MemoryManager;

    /// <summary>
    /// Called in EmitFrame without a null check, so it must be assigned before any frame completes.
    /// </summary>
    public FrameReadyHandler FrameReady;

    protected bool WaitingForIFrame = true;

    /// <summary>
    /// Данные инициализации декодера (SPS и PPS).
    /// </summary>
    protected byte[] SpecInitData;

    /// <summary>
    /// Буфер кадров
    /// </summary>
    private PendingFrame pendingFrame = new PendingFrame(); // частично собранный кадр

    protected SliceHeaderParser SliceParser = new SliceHeaderParser(); // основной NAL-анализатор

    protected SliceHeaderParser ParameterSetParser = new SliceHeaderParser(); // PPS/SPS анализатор

    protected RawFrame[] FrameSlots;

    protected long ReservedA;

    protected long ReservedB;

    protected long ReservedC;

    /// <summary>
    /// Количество кадров после последнего ключевого кадра
    /// </summary>
    protected long GovFrameCount;

    /// <summary>
    /// Конструктор.
    /// </summary>
    public H264Depacketizer2()
    {
        MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16777216L, 524288);

        FrameSlots = new RawFrame[512];
    }

    /// <summary>
    /// Сбросить буфер данных.
    /// </summary>
    public void Reset()
    {
        WaitingForIFrame = true;
        sps = null;
        pps = null;
        SpecInitData = null;

        SliceParser = new SliceHeaderParser();
        pendingFrame.Slices.Clear();
	}

    /// <summary>
    /// Получить тип NAL-блока.
    /// </summary>
    /// <param name="data">Данные.</param>
    /// <param name="offset">Смещение заголовка NAL-блока.</param>
    /// <returns>Тип NAL-блока.</returns>
    protected int GetNalUnitType(byte[] data, int offset)
    {
        unchecked
        {
            // The low 5 bits of the NAL header are nal_unit_type. For example 0x65 gives 5 (IDR
            // slice), 0x41 gives 1 and 0x67 gives 7 (SPS).
            return data[offset] & (int)0x1f;
        }
    }

    private void BuildSpecInitData()
    {
        // sps and pps were copied with their 4-byte start-code prefixes, so joining them gives an
        // Annex B stream.
        byte[] initData = new byte[sps.Length + pps.Length];
        Buffer.BlockCopy(sps, 0, initData, 0, sps.Length);
        Buffer.BlockCopy(pps, 0, initData, sps.Length, pps.Length);

        // The new data is taken only when parsing returns 0. Otherwise SpecInitData keeps its
        // previous value. The frame being assembled also gets the new data.
        if (ParameterSetParser.ParseParameterSets(initData) == 0)
        {
            SpecInitData = initData;
            pendingFrame.SpecInitData = SpecInitData;

            SliceParser.ParseParameterSets(SpecInitData);
        }
    }

    #region Parsing NAL

    protected void EmitFrame(PendingFrame frame, Guid streamId, ref long position)
    {
        // SliceType starts at -1 and stays there until a slice header has been parsed into
        // pendingFrame.
        if (frame.SliceType == -1)
        {
            Logger.Warning("frameBuffer.NALsliceType == -1");
            return;
        }

        if (frame.SpecInitData == null)
        {
            Logger.Warning( "frameBuffer.SpecInitData == null");
            return;
        }

        var frameType = SliceHeaderParser.ToFrameType( frame.SliceType );

        int sz = 0;

        if ( frameType == H264_FrameTypes.I ) sz += frame.SpecInitData.Length;

        foreach (var segment in frame.Slices) sz += segment.Length;

        byte[] data = new byte[sz];

        int pos = 0;

        if ( frameType == H264_FrameTypes.I )
        {
            Buffer.BlockCopy( frame.SpecInitData, 0, data, pos, frame.SpecInitData.Length );
            pos += frame.SpecInitData.Length;
        }

        foreach ( var segment in frame.Slices )
        {
            // добавляем слайсы к буферу кадра

            Buffer.BlockCopy( segment.Data, segment.Offset, data, pos, segment.Length );

            pos += segment.Length;
        }

        RawH264Frame out_frame = null;

        switch ( frameType )
        {
            case H264_FrameTypes.P:
                if ( !WaitingForIFrame )
                {
                    RawH264PFrame pFrame = new RawH264PFrame( MemoryManager.CreateReferencedBytesFrom( data ) );

                    out_frame = CheckGovLength( pFrame );
                }
                break;

            case H264_FrameTypes.I:
                RawH264IFrame iFrame = new RawH264IFrame( MemoryManager.CreateReferencedBytesFrom( data ) );

                out_frame = ApplySpecInitData( iFrame );

                WaitingForIFrame = false;
                break;
            case H264_FrameTypes.B:
                // B slices raise an exception. When this is called from ProcessNalUnit, its
                // finally block still clears the slices.
                throw new Exception("Неверный тип КАДРА : тип кадра = B");

            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
            
        }

        if ( out_frame != null )
        {
            FrameReady(out_frame);
        }
    }

    /// <summary>
    /// Обработка данных.
    /// </summary>
    /// <param name="data">Массив данных.</param>
    /// <param name="offset">Смещение.</param>
    /// <param name="length">Длина.</param>
    /// <param name="isEndOfFrame">true, если кадр конечный.</param>
    public void ProcessNalUnit(byte[] data, int offset, int length, bool isEndOfFrame, Guid streamId, ref long position)
    {
        // At least the 4-byte prefix plus a one-byte header are needed. Shorter or out-of-range
        // input is ignored.
        if (data == null || length < 5 || (data.Length - offset) < length)
            return;

        payloadOffset = 0;
        insertStartCode = false;
        // The NAL header sits right after the 4-byte start-code prefix.
        int nalType = GetNalUnitType(data, offset + 4);

        if (nalType == 7 ||  // SPS
            nalType == 8)    // PPS
        {
            // получен конфигурационный пакет
            bool changed = false;

            if (nalType == 7)
            {
                // A parameter set equal to the cached one is ignored. Only a different one
                // replaces the cached copy and marks a rebuild.
                if (!NalHelpers.RegionEquals(sps, 0, sps == null ? 0 : sps.Length, data, offset, length))
                {
                    sps = new byte[length];
                    System.Array.Copy(data, offset, sps, 0, length);
                    changed = true;
                }
            }
            else if (!NalHelpers.RegionEquals(pps, 0, pps == null ? 0 : pps.Length, data, offset, length))
            {
                pps = new byte[length];
                System.Array.Copy(data, offset, pps, 0, length);
                changed = true;
            }

            // SpecInitData is rebuilt only once both SPS and PPS are present and not empty.
            if (changed && (sps != null) &&
                (pps != null) &&
                (sps.Length > 0) &&
                (pps.Length > 0))
            {
                if (SpecInitData == null)
                {
                    BuildSpecInitData();
                }
                else
                {
                    BuildSpecInitData();
                }
            }

            return;
        }

        // Until parameter sets have been parsed, only STAP-A and STAP-B get through, because they
        // may carry the SPS and PPS. All other units are dropped.
        if (!SliceParser.IsReady() && nalType != 24 && nalType != 25)
        {
            // NAL-анализатор не готов к работе
            return;
        }

        // A single-NAL slice (5 = IDR, 1 = non-IDR) is appended whole, prefix included.
        if ( nalType == 5 || nalType == 1 )
        {
            SliceParser.ParseSliceHeader(data, offset + 4, ref pendingFrame.SliceType, ref sliceFrameNum);
            payloadOffset = 0;
        }
        else
        {
            switch (nalType)
            {
                case 6:     // SEI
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
                    Logger.Warning("H.264 Предупреждение: пришел NalUnit с типом = " + nalType);
                    return;     // нормальнхе ситуация - это не данные
                // FU-A: offset+4 holds the FU indicator and offset+5 the FU header. 0x80 marks the
                // first fragment and 0x40 the last.
                case 28:
                    // для H.264 FU-A
                    if ((data.Length - offset) < 6)
                        return; // MTU длина пакетов фраймбуфера слишком короткая 

                    if ((data[offset + 5] & 0x80) == 0x80)
                    {
                        SliceParser.ParseSliceHeader(data, offset + 5, ref pendingFrame.SliceType, ref sliceFrameNum);

                        payloadOffset = 5;
                        // Rebuilds the NAL header over the FU header byte: F/NRI bits from the
                        // indicator and the type from the FU header. For example, indicator 0x7C
                        // with header 0x85 gives 0x60 | 0x05 = 0x65. This changes the caller's
                        // buffer.
                        data[offset + 5] = (byte)((data[offset + 4] & 0xe0) | (data[offset + 5] & 0x1f));
                        insertStartCode = true;
                    }
                    else if ((data[offset + 5] & 0x40) == 0x40)
                    {
                        // Later fragments skip the prefix, FU indicator and FU header, which is 6
                        // bytes.
                        payloadOffset = 6;
                    }
                    else
                    {
                        payloadOffset = 6;
                    }

                    break;
                // STAP-A: after the prefix and the 1-byte STAP header, each unit is preceded by a
                // 16-bit big-endian size. For example, 00 1A means 26 bytes.
                case 24:
                    // для H.264 STAP-A
                    int pos = offset + 5;
                    int end = offset + length;
                    while (pos < end)
                    {
                        if (end - pos < 2) break;
                        ushort size = (ushort)((data[pos + 1] | ((data[pos]) << 8)));
                        pos += 2;
                        if (size > (end - pos)) break;
                        byte[] unit = new byte[size + 4];
                        unit[3] = 1;
                        Buffer.BlockCopy(data, pos, unit, 4, size);
                        // Each unit is copied behind a new 00 00 00 01 prefix and processed
                        // recursively like a standalone unit. Only the unit that reaches the end
                        // of the packet passes isEndOfFrame on.
                        ProcessNalUnit(unit, 0, unit.Length, isEndOfFrame && pos + size >= end, streamId, ref position);
                        pos += size;
                    }
                    return;
                // FU-B is laid out like FU-A but has a 2-byte DON at offset+6 and offset+7.
                case 29:
                    // для H.264 FU-B
                    if ((data.Length - offset) < 8)
                        return; // MTU длина пакетов фраймбуфера слишком короткая 

                    if ((data[offset + 5] & 0x80) == 0x80)
                    {
                        // The rebuilt NAL header overwrites the second DON byte, so the payload
                        // starts at offset+7. Later fragments skip 8 bytes.
                        data[offset + 7] = (byte)((data[offset + 4] & 0xe0) | (data[offset + 5] & 0x1f));

                        SliceParser.ParseSliceHeader(data, offset + 7, ref pendingFrame.SliceType, ref sliceFrameNum);

                        insertStartCode = true;

                        payloadOffset = 7;
                    }
                    else if ((data[offset + 5] & 0x40) == 0x40)
                    {
                        payloadOffset = 8;
                    }
                    else
                    {
                        payloadOffset = 8;
                    }

                    break;

                // STAP-B has a 2-byte DON after the STAP header, so the size fields start at
                // offset+7.
                case 25:
                    // для H.264 STAP-В

                    // пропускаем DON
                    int stapPos = offset + 7;
                    int stapEnd = offset + length;
                    while (stapPos < stapEnd)
                    {
                        if (stapEnd - stapPos < 2) break;
                        ushort stapSize = (ushort)((data[stapPos + 1] | ((data[stapPos]) << 8)));
                        stapPos += 2;
                        if (stapSize > (stapEnd - stapPos)) break;
                        byte[] stapUnit = new byte[stapSize + 4];
                        stapUnit[3] = 1;
                        Buffer.BlockCopy(data, stapPos, stapUnit, 4, stapSize);
                        ProcessNalUnit(stapUnit, 0, stapUnit.Length, isEndOfFrame && stapPos + stapSize >= stapEnd, streamId, ref position);
                        stapPos += stapSize;
                    }
                    return;
            }
        }

        if (insertStartCode)
        {
            pendingFrame.Slices.Add(new NalHelpers.NalSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
        }

        pendingFrame.Slices.Add(
            new NalHelpers.NalSegment(
                data,
                offset + payloadOffset,
                length - payloadOffset));

        lastSliceFrameNum = sliceFrameNum;

        // The finally block clears the slices even when EmitFrame returns early or throws, so the
        // next frame starts empty.
        if (isEndOfFrame)
        {
            try
            {
                EmitFrame(pendingFrame, streamId, ref position);
            }
            finally
            {
                pendingFrame.Slices.Clear();
            }
        }
    }

    /// <summary>
    /// Сделать что-либо в конце блока данных.
    /// </summary>
    public void FlushFrame( Guid streamId, ref long position )
    {
        // Emits whatever is pending. Unlike ProcessNalUnit it has no finally block, so if
        // EmitFrame throws, the slices stay pending.
        if (
            pendingFrame.Slices.Count < 1 ||
            pendingFrame.SpecInitData == null
            )
        {
            // кадры и NAL-ы еще не получали
            return;
        }

        EmitFrame( pendingFrame, streamId, ref position );
        pendingFrame.Slices.Clear();
    }

    #endregion

    #region интерфейсные функции

    protected RawH264IFrame ApplySpecInitData( RawH264IFrame frame )
    {
        GovFrameCount = 0;
        
        frame.SpecInitData = SpecInitData;

        return frame;
    }

    protected RawH264PFrame CheckGovLength( RawH264PFrame frame )
    {
        if ( ++GovFrameCount > CameraSettings.MaxGovSize )
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");

        return frame;
    }

    #endregion

    #region PendingFrame

    /// <summary>
    /// SliceType is overwritten by every parsed slice header, so the last header in a frame decides
    /// the frame type. It is not reset after emission.
    /// </summary>
    public class PendingFrame
    {
        public byte[] SpecInitData;
        public List<NalHelpers.NalSegment> Slices = new List<NalHelpers.NalSegment>();
        public int SliceType = -1;

        public PendingFrame() { }

        public PendingFrame( byte[] specInitData )
        {
            SpecInitData = specInitData;
        }
    }

    #endregion

    #region NAL_UNIT

    public delegate void FrameReadyHandler( RawH264Frame _frame );

    #endregion

}
