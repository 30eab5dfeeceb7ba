using System;
using System.Collections.Generic;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor;
using Basic.Parsing.ContentLevel.H264;

public class H264FrameAssembler4
{
    #region H.264 video sequence layers

    /// <summary>
    /// Collects the pieces of one frame: the parameter sets to prepend, the slice type taken from
    /// the first slice header, and the byte ranges in arrival order.
    /// </summary>
    public class FrameBuffer
    {
        public byte[] SpecInitData = null;
        /// <summary>
        /// The value -1 means no slice header has been parsed yet, and EmitFrame drops the frame.
        /// ParseNalUnit never resets it after an emit, so it keeps the last slice type seen.
        /// </summary>
        public int NalSliceType = -1;
        public List<ArrayTools.NalSegment> Segments = new List<ArrayTools.NalSegment>();

        public FrameBuffer() { }
        public FrameBuffer(byte[] _SpecInitData) { SpecInitData = _SpecInitData; }
    }

    #endregion

    /// <summary>
    /// Splits on 00 00 01 and gives each unit a leading zero, so every result starts 00 00 00 01.
    /// Example: 00 00 01 AA BB 00 00 01 CC gives 00 00 00 01 AA BB, then 00 00 00 01 CC.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] buffer)
    {

        byte[] findBytes = new byte[] { 0x00, 0x00, 0x01 };

        List<byte[]> outBytes = new List<byte[]>(4);

        if ((buffer == null) || (findBytes == null) || (buffer.Length < 1) || (findBytes.Length < 1))
        {
            return outBytes;
        }

        int pos = ArrayTools.IndexOfSequence(buffer, findBytes, 0, buffer.Length);
        while (pos >= 0)
        {
            if ((pos + findBytes.Length) > buffer.Length) break;
            var pos2 = ArrayTools.IndexOfSequence(buffer, findBytes, pos + findBytes.Length, (buffer.Length - pos - findBytes.Length));
            // No later start code was found, so the unit runs to the end of the buffer, and
            // setting pos to pos2 ends the loop.
            if (pos2 > 0)
            {
                var nalbr = new byte[pos2 - pos + 1];
                nalbr[0] = 0;
                Buffer.BlockCopy(buffer, pos, nalbr, 1, nalbr.Length - 1);
                outBytes.Add(nalbr);
            }
            else
            {
                var nalbr = new byte[buffer.Length - pos + 1];
                nalbr[0] = 0;
                Buffer.BlockCopy(buffer, pos, nalbr, 1, nalbr.Length - 1);
                outBytes.Add(nalbr);
            }
            pos = pos2;
        }

        return outBytes;
    }
    protected bool AwaitingKeyFrame = true;

    protected SliceHeaderParser SliceParser = new SliceHeaderParser();

    /// <summary>
    /// Checks only the candidate SPS+PPS pair, so a pair that fails the check never reaches
    /// SliceParser.
    /// </summary>
    protected SliceHeaderParser ParameterSetParser = new SliceHeaderParser();
    #region H.264 hardware variables

    protected IBytesMemoryManager MemoryManager;
    #endregion
    #region event delegates prototypes

    public delegate void FrameReceivedHandler(RawH264Frame _frame);
    #endregion
    #region event triggers
    /// <summary>
    /// Called directly with Invoke, so a handler must be attached before any frame completes.
    /// </summary>
    public FrameReceivedHandler FrameReceived;
    #endregion

    protected byte[] SpecInitData;

    protected RawFrame[] FramePool;
    protected long TotalFrames;
    protected long PreviousTimestamp;
    protected long BaseTimestamp;
    protected long GopFrameCount;

    private int _lastSliceHeaderLength;
    private int _nalSliceType;
    private int _preBytes;
    private bool _needStartCode;
    private int _sliceHeaderLength;


    public H264FrameAssembler4()
    {
        MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(1024 * 1024 * 16, 512 * 1024);
        FramePool = new RawFrame[512];
    }


    /// <summary>
    /// Returns to the state before any parameter sets arrived. ParameterSetParser, GopFrameCount
    /// and the timestamps are left unchanged.
    /// </summary>
    public void Reset()
    {
        AwaitingKeyFrame = true;

        tempSeq = null;
        tempPPS = null;
        SpecInitData = null;
        dataFrameBuff = new FrameBuffer();

        SliceParser = new SliceHeaderParser();
    }


    /// <summary>
    /// Takes the low five bits of the NAL header byte. For example, 0x67 gives 7 (SPS), 0x65 gives
    /// 5 (IDR slice) and 0x7C gives 28 (FU-A).
    /// </summary>
    protected int GetNalUnitType(byte[] data, int dataOffset)
    {
        return data[dataOffset] & 0x1F;
    }


    /// <summary>
    /// The latest SPS and PPS as received, each including its 4-byte prefix.
    /// </summary>
    byte[] tempSeq = null;
    byte[] tempPPS = null;
    /// <summary>
    /// Both cached sets must be non-null, which the caller checks. SpecInitData is only replaced
    /// when validation returns 0, so a bad pair leaves the previous one in use.
    /// </summary>
    private void TryMakeValidSPS()
    {

        var tempSPS = new byte[tempSeq.Length + tempPPS.Length];
        Buffer.BlockCopy(tempSeq, 0, tempSPS, 0, tempSeq.Length);
        Buffer.BlockCopy(tempPPS, 0, tempSPS, tempSeq.Length, tempPPS.Length);

        if (ParameterSetParser.ValidateSPS(tempSPS) == 0)
        {
            SpecInitData = tempSPS;
            dataFrameBuff.SpecInitData = SpecInitData;
            // After this call SliceParser reports IsSpsReceived, which lets slices through in
            // ParseNalUnit.
            SliceParser.ValidateSPS(SpecInitData);
        }

    }


    protected void EmitFrame(FrameBuffer bufer, Guid _frameTag, ref long _time)
    {


        // A frame with no parsed slice type or no parameter sets is discarded. The caller still
        // clears its segments afterwards.
        if (bufer.NalSliceType == -1) { Logger.Debug("frameBuffer.NALsliceType == -1"); return; }

        if (bufer.SpecInitData == null) { Logger.Debug("frameBuffer.SpecInitData == null"); return; }


        var frameType = SliceHeaderParser.ToFrameType(bufer.NalSliceType);


        int buflen = 0;
        // The total length is computed first so that a single exact-size array holds the parameter
        // sets, if any, and then every segment.
        if (frameType == H264_FrameTypes.I)
        {
            buflen += bufer.SpecInitData.Length;
        }

        foreach (var dp in bufer.Segments)
            buflen += dp.NalLength;


        byte[] fullframe = null;
        fullframe = new byte[buflen];
        int offset = 0;


        if (frameType == H264_FrameTypes.I)
        {
            Buffer.BlockCopy(bufer.SpecInitData, 0,
            fullframe, offset, bufer.SpecInitData.Length);
            offset += bufer.SpecInitData.Length;
        }


        foreach (var dp in bufer.Segments)
        {
            Buffer.BlockCopy(dp.DataBuffer, dp.NalDataOffset,
                fullframe, offset, dp.NalLength);
            offset += dp.NalLength;
        }


        RawH264Frame h264Frame = null;
        switch (frameType)
        {
            case H264_FrameTypes.P:
                    if (!AwaitingKeyFrame)
                    {
                        RawH264PFrame h264PFrame = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(fullframe));
                        h264Frame = PreparePFrame(h264PFrame);
                    }
                break;

            case H264_FrameTypes.I:
                RawH264IFrame h264IFrame = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(fullframe));
                h264Frame = PrepareIFrame(h264IFrame);
                AwaitingKeyFrame = false;

                break;
            case H264_FrameTypes.B:
                // B slices and unknown slice types raise an exception to the caller of
                // ParseNalUnit or Flush.
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }


        if (h264Frame != null)
        {
            FrameReceived.Invoke(h264Frame);
        }
    }
    FrameBuffer dataFrameBuff = new FrameBuffer();

    /// <summary>
    /// Expects four prefix bytes before the NAL header at offset+4. Slices and fragments are added
    /// to dataFrameBuff, and lastRTPpacket marks the end of the frame.
    /// </summary>
    public void ParseNalUnit(byte[] b, int offset, int length, bool lastRTPpacket, Guid tag, ref long _time)
    {
        // Inputs shorter than the prefix plus one header byte, or extending past the array, are
        // ignored.
        if ((b == null) || (length < 5) || ((b.Length - offset) < length))
        {
            return;
        }
        _preBytes = 0;
        _needStartCode = false;
        int nalType = GetNalUnitType(b, offset + 4);
        switch (nalType)
        {
            case 7: // SPS
            case 8: // PPS
                    {
                        bool init = false;
                        if (nalType == 7)
                        {
                            if (!ArrayTools.RegionEquals(this.tempSeq, 0, this.tempSeq == null ? 0 : this.tempSeq.Length, b, offset, length))
                            {
                                this.tempSeq = new byte[length];
                                System.Array.Copy(b, offset, this.tempSeq, 0, length);
                                init = true;

                            }
                        }
                        else
                        {
                            if (!ArrayTools.RegionEquals(this.tempPPS, 0, this.tempPPS == null ? 0 : this.tempPPS.Length, b, offset, length))
                            {
                                this.tempPPS = new byte[length];
                                System.Array.Copy(b, offset, this.tempPPS, 0, length);
                                init = true;

                            }
                        }
                        // A rebuild needs both sets present and non-empty, and at least one of
                        // them new in this call.
                        if (init && this.tempSeq != null && this.tempPPS != null && this.tempSeq.Length != 0 && this.tempPPS.Length != 0)
                        {
                            if (SpecInitData == null)
                            {
                                TryMakeValidSPS();
                            }
                            else
                            {
                                TryMakeValidSPS();
                            }

                        }
                    }
                return;
        }


        // Until an SPS has been accepted, slices and fragments are dropped. STAP packets pass
        // because they may carry the SPS and PPS themselves.
        if (!SliceParser.IsSpsReceived() && nalType != 24 && nalType != 25) return;



        // A whole slice is stored with its prefix, because _preBytes is 0, and its header sets the
        // slice type of the frame.
        if (nalType == 5 || nalType == 1)
        {
            int nalOff = SliceParser.ParseNalSliceType(b, offset + 4, ref dataFrameBuff.NalSliceType, ref _sliceHeaderLength);
            _preBytes = 0;
        }
        else
        {

            if (nalType == 6)
            {
                // SEI
                return;
            }
            switch (nalType)
            {
                // Other non-slice unit types are logged and not added to the frame.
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
                    {
                        Logger.Debug("H.264 Предупреждение: пришел NalUnit с типом = " + nalType);
                        return;
                    }


                // FU-A: offset+4 holds the FU indicator and offset+5 the FU header, and bit 0x80
                // of the header marks the first fragment.
                case 28:
                    {
                        if (b.Length - offset < 6)
                        {
                            return;
                        }
                        if ((b[offset + 5] & 0x80) == 0x80)
                        {
                            var nalOff = SliceParser.ParseNalSliceType(b, offset + 5, ref dataFrameBuff.NalSliceType, ref _sliceHeaderLength);

                            _preBytes = 5;

                            // Rebuilds the original NAL header in place of the FU header, writing
                            // into the caller's array. For example, indicator 0x7C and header 0x85
                            // give (0x60 | 0x05) = 0x65, an IDR slice.
                            b[offset + 5] = (byte)((b[offset + 4] & 0xE0) | (b[offset + 5] & 0x1f));
                            _needStartCode = true;
                        }
                        else if ((b[offset + 5] & 0x40) == 0x40)
                        {
                            // Middle and end fragments skip the prefix, indicator and FU header,
                            // which is 6 bytes, so only payload is appended.
                            _preBytes = 6; // end packet
                        }
                        else
                        {
                            // intermediate fragments
                            _preBytes = 6;
                        }
                        break;
                    }
                // STAP-A: after the header at offset+4 comes a series of 16-bit big-endian sizes,
                // each followed by that many bytes of NAL unit.
                case 24: // STAP A
                    {
                        var offset1 = offset + 5;
                        while (offset1 + 2 <= offset + length)
                        {
                            // For example, size bytes 0x01 0x2C give 300.
                            UInt16 sz = (UInt16)(b[offset1 + 1] | (b[offset1] << 8));
                            offset1 += 2;

                            // A size that runs past the end of the packet stops the walk, and
                            // nothing more is taken from it.
                            if (sz > (offset + length) - offset1)
                            {
                                break;

                            }
                            // The first three bytes are zero by default, so setting byte 3 forms
                            // 00 00 00 01. This gives the unit the prefix layout that ParseNalUnit
                            // expects.
                            var tempbuf = new byte[sz + 4];
                            tempbuf[3] = 1;
                            Buffer.BlockCopy(b, (int)offset1, tempbuf, 4, (int)sz);
                            // Each inner unit is parsed as if it arrived alone, with the same
                            // lastRTPpacket flag.
                            this.ParseNalUnit(tempbuf, 0, tempbuf.Length, lastRTPpacket, tag, ref _time);
                            offset1 += sz;
                        }

                        return;
                    }
                // FU-B is laid out like FU-A but has a 2-byte decoding order number after the FU
                // header. The payload therefore starts at offset+7 for the first fragment and
                // offset+8 for the rest.
                case 29: // Fragmentation Units B
                    {


                        if (b.Length - offset < 8)
                        {
                            return;
                        }
                        if ((b[offset + 5] & 0x80) == 0x80)
                        {
                            var nalOff = SliceParser.ParseNalSliceType(b, offset + 7, ref dataFrameBuff.NalSliceType, ref _sliceHeaderLength);

                            // The rebuilt header overwrites the last order-number byte, so the
                            // segment starting at offset+7 begins with a valid NAL header.
                            b[offset + 7] = (byte)((b[offset + 4] & 0xE0) | (b[offset + 5] & 0x1f));
                            _needStartCode = true;
                            _preBytes = 7;
                        }
                        else if ((b[offset + 5] & 0x40) == 0x40)
                        {
                            _preBytes = 8; // end packet
                        }
                        else
                        {
                            // intermediate fragments
                            _preBytes = 8;
                        }
                        break;
                    }
                case 25: // STAP B
                    {

                        // STAP-B has a 2-byte decoding order number after its header, so the size
                        // fields start two bytes later than in STAP-A.
                        var offset1 = offset + 7;
                        while (offset1 + 2 <= offset + length)
                        {
                            UInt16 sz = (UInt16)(b[offset1 + 1] | (b[offset1] << 8));
                            offset1 += 2;

                            if (sz > (offset + length) - offset1)
                            {
                                break;

                            }
                            var tempbuf = new byte[sz + 4];
                            tempbuf[3] = 1;
                            Buffer.BlockCopy(b, (int)offset1, tempbuf, 4, (int)sz);
                            this.ParseNalUnit(tempbuf, 0, tempbuf.Length, lastRTPpacket, tag, ref _time);
                            offset1 += sz;
                        }

                        return;
                    }
                // Remaining types are appended whole, prefix included.
                default:
                    {
                        break;
                    }
            }
        }

        // A first fragment's segment starts at the rebuilt header, so a separate 00 00 00 01
        // segment goes in front to keep the start-code framing.
        if (_needStartCode)
        {
            dataFrameBuff.Segments.Add(new ArrayTools.NalSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
        }
        // The segment refers to the caller's array b, starting past the skipped header bytes.
        dataFrameBuff.Segments.Add(new ArrayTools.NalSegment(b, offset + _preBytes, (length - _preBytes)));

        _lastSliceHeaderLength = _sliceHeaderLength;

        // Only the packet marked last ends a frame. Until then, segments from later packets keep
        // adding to the same buffer.
        if (lastRTPpacket)
        {
            this.EmitFrame(dataFrameBuff, tag, ref _time);
            dataFrameBuff.Segments.Clear();
        }


    }


    /// <summary>
    /// Emits whatever has been gathered when no packet carried the last-packet mark, provided
    /// parameter sets exist.
    /// </summary>
    public void Flush(Guid signal, ref long _time)
    {
        if (dataFrameBuff.Segments.Count < 1 || dataFrameBuff.SpecInitData == null)
            return;

        EmitFrame(dataFrameBuff, signal, ref _time);

        dataFrameBuff.Segments.Clear();

    }



    /// <summary>
    /// Starts a new GOP count and attaches the current parameter sets to the key frame.
    /// </summary>
    protected RawH264IFrame PrepareIFrame(RawH264IFrame frameH264I)
    {
        GopFrameCount = 0;

        frameH264I.SpecInitData = SpecInitData;
        return frameH264I;
    }


    protected RawH264PFrame PreparePFrame(RawH264PFrame frameH264P)
    {
        GopFrameCount++;

        if (GopFrameCount > ChannelParameters.MaxGovLength)
        {
            throw new ApplicationException(string.Concat("Слишком большой размер GOV (более ", ChannelParameters.MaxGovLength.ToString(), "), уменьшите размер GOV в настройке камеры."));
        }

        return frameH264P;
    }


}
