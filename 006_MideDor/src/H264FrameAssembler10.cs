using System;
using System.Collections.Generic;

using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;

public class H264FrameAssembler10 {

    #region H264 kit
    protected Gardalor.IBytesMemoryManager MemoryManager;

    public delegate void FrameReadyHandler(Gardalor.Frames.Video.RawH264Frame _frame);
    public FrameReadyHandler FrameReady;

    protected byte[] SpecInitData = null;
    protected Gardalor.Frames.RawFrame[] FrameSlots;
    protected Int64 BaseTimestamp;
    protected Int64 CreatedFrameCount;
    protected Int64 AssembledFrameCount;
    protected Int64 GovFrameCount = 0;

    /// <summary>
    /// Collects the pieces of one frame. SliceType stays -1 until a slice header has been parsed,
    /// and EmitFrame refuses a unit in that state.
    /// </summary>
    public class AccessUnit2 {
        public byte[] SpecInitData;
        public List<ByteSearch.ByteSegment> NalUnits = new List<ByteSearch.ByteSegment>();
        public int SliceType = -1;
        public AccessUnit2() {
        }
        public AccessUnit2(byte[] b) {
            SpecInitData = b;
        }
    }

    /// <summary>
    /// Splits an Annex B buffer at each 00 00 01 start code and gives every unit a leading zero, so
    /// each one starts with 00 00 00 01. Example: [0,0,1,0x67,A,0,0,1,0x68,B] yields
    /// [0,0,0,1,0x67,A] and [0,0,0,1,0x68,B].
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] b) {
        byte[] startCode = new byte[] { 0, 0, 1 };
        List<byte[]> nalUnits = new List<byte[]>(4);

        if ((b == null) || (startCode == null) || (b.Length < 1) || (startCode.Length < 1))
        {
            return nalUnits;
        }

        int unitStart = ByteSearch.IndexOf2(b, startCode, 0, b.Length);
        int nextUnitStart;
        while (unitStart >= 0)
        {
            if ((unitStart + startCode.Length) > b.Length)
            {
                //Complete - get out
                break;
            }
            nextUnitStart = ByteSearch.IndexOf2(b, startCode, unitStart + startCode.Length, b.Length - unitStart - startCode.Length);
            // When a further start code is found, the unit ends just before it; otherwise the unit
            // runs to the end of the buffer.
            if (nextUnitStart > 0)
            {
                byte[] nalUnit = new byte[nextUnitStart - unitStart + 1];
                nalUnit[0] = 0;
                Buffer.BlockCopy(b, unitStart, nalUnit, 1, nalUnit.Length - 1);
                nalUnits.Add(nalUnit);
            }
            else
            {
                byte[] lastNalUnit = new byte[b.Length - unitStart + 1];
                lastNalUnit[0] = 0;
                Buffer.BlockCopy(b, unitStart, lastNalUnit, 1, lastNalUnit.Length - 1);
                nalUnits.Add(lastNalUnit);
            }
            unitStart = nextUnitStart;
            
        }
        return nalUnits;
    }

    protected bool AwaitingKeyFrame = true;
    protected SliceHeaderParser SliceParser = new SliceHeaderParser();
    protected SliceHeaderParser SpecInitParser = new SliceHeaderParser ();

    public H264FrameAssembler10() {
        MemoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16L*1024*1024, 512*1024);
        FrameSlots = new Gardalor.Frames.RawFrame[512];
    }

    public void Reset() {
        AwaitingKeyFrame = true;
        sequenceParameterSet = null;
        pictureParameterSet = null;
        SpecInitData = null;
        SliceParser = new SliceHeaderParser ();
        currentUnit.NalUnits.Clear();
    }
    
    /// <summary>
    /// The NAL type is the low five bits of the header byte, e.g. 0x65 gives 5 (IDR slice) and 0x67
    /// gives 7 (SPS).
    /// </summary>
    protected int GetNalUnitType(byte[] b, int c) {
        return b[c] & 0x1F;
    }

    int lastRefIdc = 0;
    int sliceType = 0;

    byte[] sequenceParameterSet = null;
    byte[] pictureParameterSet = null;

    /// <summary>
    /// Joins the stored SPS and PPS, each still carrying its four-byte prefix, and adopts the
    /// result only if SpecInitParser returns 0. Both parameter sets must be non-null, as the caller
    /// checks.
    /// </summary>
    private void TryFillSpecInitData() {
        byte[] parameterSets = new byte[sequenceParameterSet.Length + pictureParameterSet.Length];
        Buffer.BlockCopy(sequenceParameterSet, 0, parameterSets, 0, sequenceParameterSet.Length);
        Buffer.BlockCopy(pictureParameterSet, 0, parameterSets, sequenceParameterSet.Length, pictureParameterSet.Length);

        if (SpecInitParser.ParseSpecInitData(parameterSets) == 0)
        {
            this.SpecInitData = parameterSets;
            // The pending unit and SliceParser take the new parameter sets immediately, so later
            // slice headers are parsed against them.
            currentUnit.SpecInitData = SpecInitData;
            SliceParser.ParseSpecInitData(SpecInitData);
        }
    }

    int payloadStart = 0;
    bool insertStartCode = false;
    int nalRefIdc = 0;

    AccessUnit2 currentUnit = new AccessUnit2();

    protected void EmitFrame (AccessUnit2 _frameBuffer, System.Guid _cam_uid, ref Int64 _k) {
        if (_frameBuffer.SliceType == -1) {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }
        if (_frameBuffer.SpecInitData == null) {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }

        H264_FrameTypes fType = SliceHeaderParser.ToFrameType(_frameBuffer.SliceType);

        int datalen = 0;
        if (fType == H264_FrameTypes.I)
            datalen += _frameBuffer.SpecInitData.Length;

        foreach (ByteSearch.ByteSegment frameChunk in _frameBuffer.NalUnits)
            datalen += frameChunk.Length;

        byte[] data = null;

        data = new byte[datalen];
        int pos = 0;
        if (fType == H264_FrameTypes.I) {
            Buffer.BlockCopy(_frameBuffer.SpecInitData, 0, data, pos, _frameBuffer.SpecInitData.Length);
            pos += _frameBuffer.SpecInitData.Length;
        }

        foreach (ByteSearch.ByteSegment frameChunk in _frameBuffer.NalUnits) {
            Buffer.BlockCopy(frameChunk.Data, frameChunk.Offset, data, pos, frameChunk.Length);
            pos += frameChunk.Length;
        }


        RawH264Frame frame = null;
        switch (fType)
        {
            case H264_FrameTypes.P:
                if (!AwaitingKeyFrame)
                {
                    RawH264PFrame frameP = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(data));
                    frame = this.ProcessPFrame(frameP);
                }
                break;

            case H264_FrameTypes.I:
                RawH264IFrame frameI = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(data));
                frame = this.ProcessIFrame(frameI);
                AwaitingKeyFrame = false;
                break;

            // B slices and any other slice type end processing with an exception.
            case H264_FrameTypes.B:
                throw new System.Exception("Неверный тип КАДРА : тип кадра = B");

            default:
                throw new System.Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }
        if (frame != null) this.FrameReady(frame);
    }

    /// <summary>
    /// frameData[offs..offs+maxFrameSize) holds one NAL unit behind a four-byte prefix, with the
    /// NAL header at offs+4. is_to_send_frame tells the method that this unit completes the current
    /// frame.
    /// </summary>
    public void ProcessNalUnit(byte[] frameData, int offs, int maxFrameSize, bool is_to_send_frame, Guid _cam_uid, ref Int64 _k)
    {
        // At least five bytes are needed: the four-byte prefix plus the NAL header.
        if ((frameData == null) || maxFrameSize < 5 || frameData.Length - offs < maxFrameSize) return;
        payloadStart = 0;
        insertStartCode = false;
        int _frameType = GetNalUnitType(frameData, offs + 4);

        if (_frameType == 7 || _frameType == 8)
        {
            bool is_found = false;
            if (_frameType == 7)
            {
                // A parameter set is replaced only when its bytes differ from the stored copy, so
                // repeated identical SPS/PPS do not trigger a reparse.
                if (!ByteSearch.RangeEquals(sequenceParameterSet, 0, sequenceParameterSet == null ? 0 : sequenceParameterSet.Length, frameData, offs, maxFrameSize))
                {
                    sequenceParameterSet = new byte[maxFrameSize];
                    Array.Copy(frameData, offs, sequenceParameterSet, 0, maxFrameSize);
                    is_found = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(pictureParameterSet, 0, pictureParameterSet == null ? 0 : pictureParameterSet.Length, frameData, offs, maxFrameSize))
                {
                    pictureParameterSet = new byte[maxFrameSize];
                    Array.Copy(frameData, offs, pictureParameterSet, 0, maxFrameSize);
                    is_found = true;
                }
            }

            if (is_found && (sequenceParameterSet != null) && (pictureParameterSet != null)
                && (sequenceParameterSet.Length != 0) && (pictureParameterSet.Length != 0))
            {
                if (SpecInitData == null)
                {
                    TryFillSpecInitData();
                }
                else
                {
                    TryFillSpecInitData();
                }
            }
        }
        else
        {
            // Aggregation packets are let through even before SliceParser is ready, because they
            // can carry the parameter sets.
            if (!SliceParser.IsReady() && _frameType != 24 && _frameType != 25) return;

            int hdrOfs = 1;

            switch (_frameType) {
                case 5:
                case 1:
                    // For plain slices payloadStart stays 0, so the four prefix bytes at offs are
                    // kept and act as the unit's start code in the output.
                    hdrOfs = SliceParser.ParseSliceHeader(frameData, offs + 4, ref currentUnit.SliceType, ref nalRefIdc);
                    payloadStart = 0;
                    break;
                case 6:
                    return;
                case 0:
                case 2:
                case 3:
                case 4:
                case var nalType when 9 <= nalType && nalType <= 23:
                    Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + _frameType);
                    return;
                case 28:
                    if (frameData.Length - offs < 6) return;
                    // This is a fragment with the start bit set in the FU header at offs+5. The
                    // original NAL header (F and NRI bits from the indicator, type from the FU
                    // header) is written over that byte in the caller's buffer. A 00 00 00 01
                    // segment is added in front, so the fragment reads as a normal NAL unit.
                    if ((frameData[offs + 5] & 0x80) == 0x80) {
                        hdrOfs = SliceParser.ParseSliceHeader(frameData, offs + 5, ref currentUnit.SliceType, ref nalRefIdc);
                        payloadStart = 5;
                        frameData[offs + 5] = (byte)((frameData[offs + 4] & 0xE0) + (frameData[offs + 5] & 0x1F));
                        insertStartCode = true;
                    } else if ((frameData[offs + 5] & 0x40) == 0x40) {
                        payloadStart = 6;
                    } else {
                        payloadStart = 6;
                    }
                    break;
                // Each aggregated unit has a two-byte big-endian size followed by its data. It is
                // copied behind a fresh 00 00 00 01 prefix and processed recursively. Only the
                // unit that reaches the packet end inherits is_to_send_frame. Example: with
                // maxFrameSize 12 and a first size of 3, that unit ends at 10, so it is not sent.
                case 24: {
                        int ofs24 = offs + 5;
                        while (ofs24 < offs + maxFrameSize) {
                            if (ofs24 + 2 > offs + maxFrameSize) break;
                            ushort fld24length = (ushort) (frameData[ofs24 + 1] | (frameData[ofs24] << 8));
                            ofs24 += 2;
                            if (fld24length > offs + maxFrameSize - ofs24) break;
                            byte[] frameTmp = new byte[fld24length + 4];
                            frameTmp[3] = 1;
                            Buffer.BlockCopy(frameData, ofs24, frameTmp, 4, fld24length);
                            ProcessNalUnit(frameTmp, 0, frameTmp.Length, is_to_send_frame && ofs24 + fld24length >= offs + maxFrameSize, _cam_uid, ref _k);
                            ofs24 += fld24length;
                        }
                        return;
                    }
                // Like type 28, but two bytes follow the FU header, so the reconstructed header
                // goes to offs+7 and non-start fragments begin at offs+8.
                case 29:
                    if (frameData.Length - offs < 8) {
                        return;
                    }
                    if ((frameData[offs + 5] & 0x80) == 0x80) {
                        hdrOfs = SliceParser.ParseSliceHeader(frameData, offs + 7, ref currentUnit.SliceType, ref nalRefIdc);
                        frameData[offs + 7] = (byte)((frameData[offs + 4] & 0xE0) + (frameData[offs + 5] & 0x1F));
                        insertStartCode = true;
                        payloadStart = 7;
                    } else if ((frameData[offs + 5] & 0x40) == 0x40) {
                        payloadStart = 8;
                    } else {
                        payloadStart = 8;
                    }
                    break;
                case 25: {
                        // Same as type 24, except that the sizes start at offs+7 because two more
                        // bytes follow the packet header.
                        int ofs25 = offs + 7;
                        while (ofs25 < offs + maxFrameSize) {
                            if (ofs25 + 2 > offs + maxFrameSize) break;
                            ushort fld25Length = (ushort) (frameData[ofs25 + 1] | (frameData[ofs25] << 8));
                            ofs25 += 2;
                            if (fld25Length > offs + maxFrameSize - ofs25) break;
                            byte[] frame25TMP = new byte[fld25Length + 4];
                            frame25TMP[3] = 1;
                            Buffer.BlockCopy(frameData, ofs25, frame25TMP, 4, fld25Length);
                            ProcessNalUnit(frame25TMP, 0, frame25TMP.Length, is_to_send_frame && ofs25 + fld25Length >= offs + maxFrameSize, _cam_uid, ref _k);
                            ofs25 += fld25Length;
                        }
                        return;
                    }
                // Any other type is appended without its first nine bytes.
                default:
                    payloadStart = 9;
                    break;
            }

            if (insertStartCode) {
                currentUnit.NalUnits.Add(new ByteSearch.ByteSegment(new byte[] { 0,0,0,1 },0, 4));
            }

            currentUnit.NalUnits.Add(new ByteSearch.ByteSegment(frameData, offs + payloadStart, maxFrameSize - payloadStart));

            lastRefIdc = nalRefIdc;

            // The segment list is cleared only after EmitFrame, which has already copied every
            // segment into its own buffer.
            if (is_to_send_frame)
            {
                EmitFrame(currentUnit, _cam_uid, ref _k);
                currentUnit.NalUnits.Clear();
            }
        }
    }

    /// <summary>
    /// Emits a partly collected unit, e.g. at end of stream, but only if it has segments and
    /// parameter sets.
    /// </summary>
    public void Flush(Guid _cam_uid, ref Int64 _k)
    {
        if (currentUnit.NalUnits.Count < 1 ||
            currentUnit.SpecInitData == null)
        {
            return;
        }

        EmitFrame(currentUnit, _cam_uid, ref _k);
        currentUnit.NalUnits.Clear();
        return;
    }

    protected RawH264IFrame ProcessIFrame(RawH264IFrame _rawh264Frame) {
        GovFrameCount = 0;
        _rawh264Frame.SpecInitData = this.SpecInitData;
        return _rawh264Frame;

    }

    protected RawH264PFrame ProcessPFrame(RawH264PFrame _rawh264Frame) {
        if ((++this.GovFrameCount) > CameraSettings.MaxGovSize) {
            throw new System.ApplicationException("Слишком большой размер GOV (более "
                + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }
        return _rawh264Frame;
    }
    #endregion
}
