/*
 * Reassembles an H.264 stream, fed one NAL unit at a time, into whole frames and hands each one to
 * FrameReady. Each unit passed to ProcessNalUnit starts with a 4-byte prefix before its header
 * byte; RTP aggregation units (24, 25) are unpacked and re-fed, and fragmentation units (28, 29)
 * are stitched back together. Segments build up in _frameBuffer until a call has the marker flag
 * set, and then EmitFrame joins them into one buffer. SPS and PPS are cached and joined into
 * SpecInitData, which is put in front of every intra frame. P frames are dropped until the first
 * intra frame, and GopCount caps how many P frames may follow one intra frame.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.Frames;
using Basic;
using Basic.Parsing.ContentLevel.H264;

public class H264StreamParser2
{
    // Содержит в себе RawFrame после RawH264IFrame или RawH264PFrame. 
    // Все блоки кадра разделены определенным набором байтов (0x00, 0x00, 0x00, 0x01).
    // Каждый блок начинается с NAL Header (NAL Type).
    public delegate void FrameHandler(RawH264Frame _frame);

    protected IBytesMemoryManager MemoryManager;
    public FrameHandler FrameReady;
    /// <summary>
    /// Set by the constructor and by Reset, and cleared only when an intra frame is emitted; while
    /// it is true, completed P frames are thrown away.
    /// </summary>
    protected bool AwaitingIdrFrame = true;
    /// <summary>
    /// SPS bytes followed by PPS bytes, each with its own 4-byte prefix; this is set only after
    /// ParameterSetParser accepts the pair.
    /// </summary>
    protected byte[] SpecInitData;
    protected RawFrame[] FrameCache;
    protected SliceHeaderParser SliceParser = new SliceHeaderParser();
    protected SliceHeaderParser ParameterSetParser = new SliceHeaderParser();
    protected long FirstTimestamp;
    protected long LastTimestamp;
    protected long SequenceNumber;
    protected long GopCount;
    private int _lastSliceValue;
    private int _sliceType;
    /// <summary>
    /// Copies of the last SPS and PPS units, taken from the prefix onward; a new copy is made only
    /// when the incoming bytes differ from the stored ones.
    /// </summary>
    private byte[] _sps;
    private byte[] _pps;
    /// <summary>
    /// Number of bytes skipped at the start of the current unit when it is appended, so that the
    /// prefix and fragmentation headers are dropped for fragments that do not start a NAL unit.
    /// </summary>
    private int _headerOffset;
    /// <summary>
    /// Set for the first fragment of a type 28 or 29 unit, which has no prefix of its own; a
    /// separate 4-byte start-code segment is then added before it.
    /// </summary>
    private bool _prependStartCode;
    private int _sliceValue;
    /// <summary>
    /// Collects the segments of the frame being built; Reset replaces it, and ProcessNalUnit clears
    /// its segment list after each emit attempt.
    /// </summary>
    private FrameBuffer _frameBuffer = new FrameBuffer();

    public class FrameBuffer
    {
        public byte[] SpecInitData;
        public List<_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment> Segments = new List<_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment>();
        /// <summary>
        /// Stays -1 until SliceParser writes a value through its ref argument; EmitFrame refuses to
        /// build a frame while it is -1.
        /// </summary>
        public int SliceType = -1;

        public FrameBuffer()
        {
        }

        public FrameBuffer(byte[] b)
        {
            SpecInitData = b;
        }
    }

    public H264StreamParser2()
    {
        MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(1024 * 1024 * 16, 1024 * 512);
        FrameCache = new RawFrame[512];
    }

    /// <summary>
    /// Splits an Annex B buffer at every 00 00 01 and returns each piece with one extra leading
    /// zero, so every piece begins with 00 00 00 01. For example, 00 00 01 AA 00 00 01 BB gives 00
    /// 00 00 01 AA and 00 00 00 01 BB. Bytes before the first start code are dropped, and a null or
    /// empty input returns an empty list.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] b)
    {
        byte[] array = new byte[]
        {
            0,
            0,
            1
        };
        List<byte[]> list = new List<byte[]>(4);
        if (b != null && array != null && b.Length >= 1 && array.Length >= 1)
        {
            int num = _9jssuMOBdrg7FXZsd82LRSXpeeG.IndexOfSequence(b, array, 0, b.Length);
            while (num >= 0)
            {
                if (num+array.Length > b.Length)
                {
                    break;
                }
                // The search for the next start code begins after the current one, so a found
                // position is always past num, and the piece takes the bytes from num up to the
                // next code.
                int num2 = _9jssuMOBdrg7FXZsd82LRSXpeeG.IndexOfSequence(b, array, num + array.Length, b.Length - num - array.Length);
                if (num2 > 0)
                {
                    byte[] array2 = new byte[num2 - num + 1];
                    array2[0] = 0;
                    Buffer.BlockCopy(b, num, array2, 1, array2.Length - 1);
                    list.Add(array2);
                    num = num2;
                }
                else
                {
                    // No further start code was found, so the last piece runs to the end of the
                    // buffer, and num becomes negative, which ends the loop.
                    byte[] array3 = new byte[b.Length - num + 1];
                    array3[0] = 0;
                    Buffer.BlockCopy(b, num, array3, 1, array3.Length - 1);
                    list.Add(array3);
                    num = num2;
                }
            }
        }
        return list;
    }

    /// <summary>
    /// After a reset, parameter sets must arrive again before slices are kept, because SliceParser
    /// is replaced, and P frames are dropped until the next intra frame.
    /// </summary>
    public void Reset()
    {
        AwaitingIdrFrame = true;
        _sps = null;
        _pps = null;
        SpecInitData = null;
        SliceParser = new SliceHeaderParser();
        _frameBuffer = new FrameBuffer();
    }

    // Возвращает тип блока (NAL Unit Type)
    protected int ReadNalType(byte[] b, int c)
    {
        // The type is the low five bits of the header byte; for example, 0x65 & 31 = 5 and 0x67 &
        // 31 = 7.
        return (int)(b[c] & 31);
    }

    /// <summary>
    /// Joins the cached SPS and PPS in that order and uses the result only if ParameterSetParser
    /// returns 0; otherwise the previous SpecInitData, if any, stays in use. Both _sps and _pps
    /// must be non-null here, which the only caller checks.
    /// </summary>
    private void BuildSpecInitData()
    {
        byte[] array = new byte[this._sps.Length + this._pps.Length];
        Buffer.BlockCopy(this._sps, 0, array, 0, this._sps.Length);
        Buffer.BlockCopy(this._pps, 0, array, this._sps.Length, this._pps.Length);
        if (this.ParameterSetParser._s6AVB8b9y31aXiYWhyVbFEgZD5O(array) == 0)
        {
            this.SpecInitData = array;
            this._frameBuffer.SpecInitData = this.SpecInitData;
            this.SliceParser._s6AVB8b9y31aXiYWhyVbFEgZD5O(this.SpecInitData);
        }
    }

    /// <summary>
    /// Builds one frame from the collected segments, using each segment's fields as source array,
    /// offset and length. For an intra frame, SpecInitData goes first: with a 28-byte SpecInitData
    /// and segments of 4 and 1000 bytes, the buffer is 1032 bytes long. FrameReady must be assigned
    /// before any frame completes.
    /// </summary>
    protected void EmitFrame(FrameBuffer b, Guid c, ref long e)
    {
        if (b.SliceType == -1)
        {
            Logger._NQUBI8xFyUa1p6d49IY89eqNiAm("frameBuffer.NALsliceType == -1");
            return;
        }
        if (b.SpecInitData == null)
        {
            Logger._NQUBI8xFyUa1p6d49IY89eqNiAm("frameBuffer.SpecInitData == null");
            return;
        }
        H264_FrameTypes h264_FrameTypes = SliceHeaderParser.ToFrameType(b.SliceType);
        int num = 0;
        if (h264_FrameTypes == H264_FrameTypes.Intra)
        {
            num += b.SpecInitData.Length;
        }
        foreach (_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment current in b.Segments)
        {
            num += current._QRn1JITz6bS1GJGCaqMtyne6d5O;
        }
        byte[] array = null;
        array = new byte[num];
        int num2 = 0;
        if (h264_FrameTypes == H264_FrameTypes.Intra)
        {
            Buffer.BlockCopy(b.SpecInitData, 0, array, num2, b.SpecInitData.Length);
            num2 += b.SpecInitData.Length;
        }
        foreach (_9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment current2 in b.Segments)
        {
            Buffer.BlockCopy(current2._SbVYluzAhPf5Bi8vDxhgtOJ1LeZ, current2._8Cr5HwhgfiZZqbECiKeCX7bESs2, array, num2, current2._QRn1JITz6bS1GJGCaqMtyne6d5O);
            num2 += current2._QRn1JITz6bS1GJGCaqMtyne6d5O;
        }
        RawH264Frame rawH264Frame = null;
        switch (h264_FrameTypes)
        {
            case H264_FrameTypes.Predicted:
                // P frames that arrive before the first intra frame, or after Reset, are dropped
                // without an error.
                if (!this.AwaitingIdrFrame)
                {
                    RawH264PFrame pframe = new RawH264PFrame(this.MemoryManager.CreateReferencedBytesFrom(array));
                    rawH264Frame = this.CheckGopLength(pframe);
                }
                break;
            case H264_FrameTypes.Intra:
                {
                    RawH264IFrame iframe = new RawH264IFrame(this.MemoryManager.CreateReferencedBytesFrom(array));
                    // Intra frames reset GopCount, and they also end the wait for an IDR frame, so
                    // later P frames are kept.
                    rawH264Frame = this.AttachSpecInitData(iframe);
                    this.AwaitingIdrFrame = false;
                    break;
                }
            case H264_FrameTypes.Bidirectionally:
                // B frames are not supported, so the exception stops this frame; when EmitFrame is
                // called from ProcessNalUnit, the finally block there still clears the segments.
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }
        if (rawH264Frame != null)
        {
            this.FrameReady(rawH264Frame);
        }
    }

    /// <summary>
    /// Takes the unit at b[c..c+e), with a 4-byte prefix and then the header at c + 4. Parameter
    /// sets update the cache; slices and fragments are appended to the current frame. When m is
    /// true, the frame is emitted and the segment list is emptied. The method may write rebuilt
    /// header bytes back into b.
    /// </summary>
    public void ProcessNalUnit(byte[] b, int c, int e, bool m, Guid p, ref long s)
    {
        // Units shorter than 5 bytes cannot hold the prefix and header byte, and a range that runs
        // past the end of b is ignored.
        if (b == null || e < 5 || b.Length - c < e)
        {
            return;
        }
        this._headerOffset = 0;
        this._prependStartCode = false;
        int nalUnitType = this.ReadNalType(b, c + 4);
        // Parameter sets are never appended as segments; they reach frames only through
        // SpecInitData, which is rebuilt only when a set actually changes.
        if (nalUnitType == 7 || nalUnitType == 8)
        {
            bool flag = false;
            if (nalUnitType == 7)
            {
                if (!_9jssuMOBdrg7FXZsd82LRSXpeeG.RegionEquals(this._sps, 0, (this._sps == null) ? 0 : this._sps.Length, b, c, e))
                {
                    this._sps = new byte[e];
                    Array.Copy(b, c, this._sps, 0, e);
                    flag = true;
                }
            }
            else
            {
                if (!_9jssuMOBdrg7FXZsd82LRSXpeeG.RegionEquals(this._pps, 0, (this._pps == null) ? 0 : this._pps.Length, b, c, e))
                {
                    this._pps = new byte[e];
                    Array.Copy(b, c, this._pps, 0, e);
                    flag = true;
                }
            }
            if (flag && this._sps != null && this._pps != null && this._sps.Length != 0 && this._pps.Length != 0)
            {
                if (this.SpecInitData == null)
                {
                    this.BuildSpecInitData();
                }
                else
                {
                    this.BuildSpecInitData();
                }
            }
            return;
        }
        // Every unit other than a parameter set is dropped while this call on SliceParser returns
        // false.
        if (!this.SliceParser._K3V3jG3lbAEuktv3vLvk3jSkHOf())
        {
            return;
        }
        int num = 1;
        if (nalUnitType == 5 || nalUnitType == 1)
        {
            num = this.SliceParser._gSneVlBoYVJ4NjUMasb4HLnV2KH(b, c + 4, ref this._frameBuffer.SliceType, ref this._sliceValue);
            this._headerOffset = 0;
        }
        else
        {
            // SEI units (type 6) are dropped silently, unlike the reserved and other types listed
            // below, which are logged.
            if (nalUnitType == 6)
            {
                return;
            }
            switch (nalUnitType)
            {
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
                Logger._NQUBI8xFyUa1p6d49IY89eqNiAm("H.264 Предупреждение: пришел NalUnit с типом = " + nalUnitType);
                return;
            default:
                // For type 28, b[c + 5] is the fragment header: 0x80 marks the first fragment and
                // 0x40 the last. The first fragment's header is rebuilt from the top three bits of
                // b[c + 4] and the low five bits of b[c + 5], and appended from c + 5 after a
                // start code. Later fragments skip 6 bytes, so only their payload is appended.
                if (nalUnitType == 28)
                {
                    if (b.Length - c < 6)
                    {
                        return;
                    }
                    if ((b[c + 5] & 128) == 128)
                    {
                        num = this.SliceParser._gSneVlBoYVJ4NjUMasb4HLnV2KH(b, c + 5, ref this._frameBuffer.SliceType, ref this._sliceValue);
                        this._headerOffset = 5;
                        b[c + 5] = (byte)((b[c + 4] & 224) + (b[c + 5] & 31));
                        this._prependStartCode = true;
                    }
                    else if ((b[c + 5] & 64) == 64)
                    {
                        this._headerOffset = 6;
                    }
                    else
                    {
                        this._headerOffset = 6;
                    }
                }
                else
                {
                    if (nalUnitType == 24)
                    {
                        // Aggregated units begin after the header byte, and each one has a 2-byte
                        // big-endian size. For example, with c = 0, e = 12 and size bytes 00 05 at
                        // 5 and 6, bytes 7 to 11 become one unit and the loop ends at i = 12. A
                        // size larger than the bytes left stops the loop.
                        int i = c + 5;
                        while (i + 1 < c+e)
                        {
                            ushort num2 = (ushort)(((int)b[i + 1]) | (((int)b[i]) << 8));
                            i += 2;
                            if (num2 > c + e - i)
                            {
                                break;
                            }
                            // Each unit is given a 00 00 00 01 prefix so that it has the layout
                            // this method expects. It is then fed back in with the same m flag.
                            byte[] array = new byte[num2 + 4];
                            array[3] = 1;
                            Buffer.BlockCopy(b, i, array, 4, (int)num2);
                            this.ProcessNalUnit(array, 0, array.Length, m, p, ref s);
                            i += (int)num2;
                        }
                        return;
                    }
                    if (nalUnitType == 29)
                    {
                        if (b.Length - c < 8)
                        {
                            return;
                        }
                        // FU-B carries a 2-byte decoding order number after the FU header, so the
                        // rebuilt NAL header is written two bytes later, at c + 7, over the second
                        // DON byte.
                        if ((b[c + 5] & 128) == 128)
                        {
                            b[c + 7] = (byte)((b[c + 4] & 224) + (b[c + 5] & 31));
                            num = this.SliceParser._gSneVlBoYVJ4NjUMasb4HLnV2KH(b, c + 7, ref this._frameBuffer.SliceType, ref this._sliceValue);
                            this._prependStartCode = true;
                            this._headerOffset = 7;
                        }
                        else if ((b[c + 5] & 64) == 64)
                        {
                            this._headerOffset = 7;
                        }
                        else
                        {
                            this._headerOffset = 7;
                        }
                    }
                    else
                    {
                        if (nalUnitType == 25)
                        {
                            // Type 25 has a 2-byte decoding order number after the header byte, so
                            // the size fields start at c + 7 and not at c + 5.
                            int i = c + 7;
                            while (i + 1 < c+e)
                            {
                                ushort num2 = (ushort)(((int)b[i + 1]) | (((int)b[i]) << 8));
                                i += 2;
                                if (num2 > c + e - i)
                                {
                                    break;
                                }
                                byte[] array2 = new byte[num2 + 4];
                                array2[3] = 1;
                                Buffer.BlockCopy(b, i, array2, 4, (int)num2);
                                this.ProcessNalUnit(array2, 0, array2.Length, m, p, ref s);
                                i += (int)num2;
                            }
                            return;
                        }
                        // Any type not handled above, such as 26, 27, 30 or 31, is appended whole,
                        // with header offset 0.
                        num = 9;
                    }
                }
                break;
            }
        }
        if (this._prependStartCode)
        {
            this._frameBuffer.Segments.Add(new _9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment(new byte[]
            {
                0,
                0,
                0,
                1
            }, 0, 4));
        }
        // The appended range always stays inside the e bytes of the unit: the offset is at most 7,
        // and e is at least 5 for whole units and at least 6 or 8 for fragments.
        this._frameBuffer.Segments.Add(new _9jssuMOBdrg7FXZsd82LRSXpeeG.NalSegment(b, c + this._headerOffset, e - this._headerOffset));
        this._lastSliceValue = this._sliceValue;
        if (m)
        {
            try
            {
                this.EmitFrame(this._frameBuffer, p, ref s);
            }
            finally
            {
                // The segments are cleared even when EmitFrame throws, so a rejected frame's data
                // does not run into the next frame. SliceType is not reset here.
                this._frameBuffer.Segments.Clear();
            }
        }
    }

    /// <summary>
    /// Emits any frame left unfinished because its last unit had no marker, but only once
    /// SpecInitData is known.
    /// </summary>
    public void Flush(Guid b, ref long c)
    {
        if (this._frameBuffer.Segments.Count < 1 || this._frameBuffer.SpecInitData == null)
        {
            return;
        }
        this.EmitFrame(this._frameBuffer, b, ref c);
        this._frameBuffer.Segments.Clear();
    }

    /// <summary>
    /// Each intra frame starts a new group, so the P-frame count goes back to zero.
    /// </summary>
    protected RawH264IFrame AttachSpecInitData(RawH264IFrame b)
    {
        this.GopCount = 0L;
        b.SpecInitData = this.SpecInitData;
        return b;
    }

    /// <summary>
    /// Counts the P frames since the last intra frame and throws once the count passes
    /// MaxGovLength. For example, with a limit of 60, the 61st P frame throws. GopCount is not
    /// reset by the throw, so every further P frame also fails until the next intra frame arrives.
    /// </summary>
    protected RawH264PFrame CheckGopLength(RawH264PFrame b)
    {
        this.GopCount = this.GopCount + 1L;
        if (this.GopCount > (long)((ulong)_aFxs2n9PVQtIA1YCpDXepurE8Gm.MaxGovLength))
        {
            throw new ApplicationException("Слишком большой размер GOV (более " + _aFxs2n9PVQtIA1YCpDXepurE8Gm.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");
        }
        return b;
    }
}
