using System;
using System.Collections.Generic;
using Basic.Parsing.ContentLevel.H264;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class H264FrameParser3
{
    protected IBytesMemoryManager MemoryManager;

    public delegate void FrameReceivedHandler(RawH264Frame _frame);

    public FrameReceivedHandler FrameReceived;

    protected byte[] _SpecInitData;

    protected RawFrame[] PendingFrames;

    protected long StartTimestamp;
    protected long FramesSizeBytes;
    protected long LastFullFrameStartTime;
    protected long GovFrameCount;

    private int LastFrameNum;
    private int NalSliceType;

    private byte[] _SSP;
    private byte[] _PPS;

    private int FrameDataOffset;
    private bool FrameSaveLastByte;
    private int CurrentFrameNum;

    /// <summary>
    /// Cuts b at each 00 00 01 start code and adds one leading zero to each piece, so every piece
    /// starts with 00 00 00 01; for example 00 00 01 AA 00 00 01 BB gives 00 00 00 01 AA and 00 00
    /// 00 01 BB. Bytes before the first start code are dropped, null or empty input gives an empty
    /// list, and the first zero of a four-byte start code stays at the end of the previous piece.
    /// </summary>
    public static List<byte[]> Split(byte[] b)
    {
        byte[] sep = new byte[3] { 0, 0, 1 };

        List<byte[]> res = new List<byte[]>(4);
        if (b == null || sep == null || b.Length < 1 || sep.Length < 1)
            return res;
        int pos = ByteSearch.IndexOf2(b, sep, 0, b.Length);
        while (pos >= 0)
        {
            if (pos + sep.Length > b.Length) break;
            int nextpos = ByteSearch.IndexOf2(b, sep, pos + sep.Length, b.Length - (pos + sep.Length));
            if (nextpos > 0)
            {
                byte[] b1 = new byte[(nextpos - pos) + 1];
                b1[0] = 0;
                Buffer.BlockCopy(b, pos, b1, 1, b1.Length - 1);
                res.Add(b1);
            }
            else
            {
                // With no later start code, the piece runs to the end of b.
                byte[] b1 = new byte[(b.Length - pos) + 1];
                b1[0] = 0;
                Buffer.BlockCopy(b, pos, b1, 1, b1.Length - 1);
                res.Add(b1);
            }
            pos = nextpos;
        }

        return res;
    }

    protected bool AwaitingKeyFrame = true;

    protected SliceHeaderParser SliceParser = new SliceHeaderParser();

    /// <summary>
    /// Used only to check a joined SPS+PPS block before it is adopted; SliceParser receives the
    /// block only after this check returns zero.
    /// </summary>
    protected SliceHeaderParser SPSPPSCache = new SliceHeaderParser();

    /// <summary>
    /// Frame under assembly; ParseNALFrameData appends segments to it, and it is cleared after each
    /// send.
    /// </summary>
    private FrameBuffer frames = new FrameBuffer();

    public H264FrameParser3()
    {
        // This manager wraps the bytes of each assembled frame in the frame objects handed to
        // FrameReceived.
        MemoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16 * 1024 * 1024, 512 * 1024);
        PendingFrames = new RawFrame[512];
    }

    public void ClearSpecInitData()
    {
        AwaitingKeyFrame = true;

        _SSP = null;
        _PPS = null;
        _SpecInitData = null;
        SliceParser = new SliceHeaderParser();
    }

    protected int ParseNALChannel(byte[] arr, int _Offset)
    {
        // nal_unit_type is the low five bits of the NAL header byte: 0x65 & 31 = 5 (IDR slice) and
        // 0x67 & 31 = 7 (SPS).
        return arr[_Offset] & 31;
    }

    /// <summary>
    /// Joins the cached SPS and PPS, SPS first; each still carries the four-byte start code it was
    /// stored with. The block is adopted only when SPSPPSCache.CheckArr returns zero: it becomes
    /// _SpecInitData, is stored in the frame buffer so CollectAndSendFrame can run, and is given to
    /// SliceParser.
    /// </summary>
    private void UpdateSpecData()
    {
        byte[] _Arr = new byte[_SSP.Length + _PPS.Length];
        Buffer.BlockCopy(_SSP, 0, _Arr, 0, _SSP.Length);
        Buffer.BlockCopy(_PPS, 0, _Arr, _SSP.Length, _PPS.Length);

        if (SPSPPSCache.CheckArr(_Arr) == 0)
        {
            _SpecInitData = _Arr;

            frames.SpecInitData = _SpecInitData;
            SliceParser.CheckArr(_SpecInitData);
        }
    }

    protected void CollectAndSendFrame(H264FrameParser3.FrameBuffer _frames, Guid cameraId, ref long _BufferedStrmEndTimeL)
    {
        if (_frames.NALsliceType == -1)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }
        if (_frames.SpecInitData == null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }

        var frameType = SliceHeaderParser.ToFrameType(_frames.NALsliceType);
        int frameDataSize = 0;

        if (frameType == H264_FrameTypes.I)
            frameDataSize += _frames.SpecInitData.Length;

        foreach (var s in _frames.NalUnits)
            frameDataSize += s.DataLen;

        byte[] frameData = null;
        frameData = new byte[frameDataSize];
        int pos = 0;

        if (frameType == H264_FrameTypes.I)
        {
            Buffer.BlockCopy(_frames.SpecInitData, 0, frameData, pos, _frames.SpecInitData.Length);
            pos += _frames.SpecInitData.Length;
        }

        foreach (var _frame in _frames.NalUnits)
        {
            Buffer.BlockCopy(_frame.DataArr, _frame.DataStart, frameData, pos, _frame.DataLen);
            pos += _frame.DataLen;
        }

        RawH264Frame rawFrame = null;

        switch (frameType)
        {
            case H264_FrameTypes.P:
                if (AwaitingKeyFrame) break;
                var pframe = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(frameData));
                rawFrame = ProcessGovP_frame(pframe);

                break;
            case H264_FrameTypes.I:
                var iframe = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(frameData));
                rawFrame = ProcessGovI_frame(iframe);

                AwaitingKeyFrame = false;
                break;
            // An exception here leaves ParseNALFrameData before frames.NalUnits is cleared.
            case H264_FrameTypes.B:
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }
        if (rawFrame != null)
        {
            FrameReceived.Invoke(rawFrame);
        }
    }

    /// <summary>
    /// Expects a four-byte start code at start_offset and the NAL header at start_offset + 4.
    /// end_offset is used as the unit's byte count from start_offset, not as an absolute index, and
    /// must be at least 5 and fit within buff.
    /// </summary>
    public void ParseNALFrameData(byte[] buff, int start_offset, int end_offset, bool isEndOfFrame, Guid cameraId, ref long _BufferedStrmEndTimeL)
    {
        if (buff == null) return;
        if (end_offset < 5 || buff.Length - start_offset < end_offset) return;

        // By default a unit is appended whole from its start code, and no extra start code is
        // inserted.
        FrameDataOffset = 0;
        FrameSaveLastByte = false;

        int _NALType = ParseNALChannel(buff, start_offset + 4);

        // Если пачка данных содержит кадры : SPS, PPS
        if (_NALType == 7 || _NALType == 8)
        {
            // добавляем спецификационные данные
            Boolean rewriteSpecData = false;
            // A parameter set is replaced only when its bytes differ from the cached copy, so an
            // identical SPS or PPS repeated before key frames does not rebuild the block.
            if (_NALType == 7)
            {
                if (!ByteSearch.RangeEquals(_SSP, 0, (_SSP == null ? 0 : _SSP.Length), buff, start_offset, end_offset))
                {
                    _SSP = new byte[end_offset];
                    Array.Copy(buff, start_offset, _SSP, 0, end_offset);
                    rewriteSpecData = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(_PPS, 0, (_PPS == null ? 0 : _PPS.Length), buff, start_offset, end_offset))
                {
                    _PPS = new byte[end_offset];
                    Array.Copy(buff, start_offset, _PPS, 0, end_offset);
                    rewriteSpecData = true;
                }
            }


            if (rewriteSpecData && _SSP != null && _PPS != null && _SSP.Length != 0 && _PPS.Length != 0)
            {
                if (_SpecInitData == null)
                    this.UpdateSpecData();
                else
                    this.UpdateSpecData();
            }
            return;
        }
        // если пакет не содержит спецификационных кадров и не создан контекст об SPS и PPS кадрах, то прерываем чтение до прихода спецификационных данных
        else if (!SliceParser.HasCreatedSPSPPS()) return;

        switch (_NALType)
        {
            case 5:
            case 1:
                // Single slices (1 non-IDR, 5 IDR) set the buffered frame's slice type and
                // CurrentFrameNum from the slice header, and are appended from their start code.
                SliceParser.SliceHeaderParse(buff, start_offset + 4, ref frames.NALsliceType, ref CurrentFrameNum);
                FrameDataOffset = 0;

                break;
            // SEI - пропускаем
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
                // Other single-unit types, including access unit delimiters and end-of-sequence
                // markers, are logged and dropped.
                Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + _NALType);
                return;
            // Разбитый кадр
            case 28:
                // Может прийти два типа фрагмента TYPE_FU_A и TYPE_FU_B
                if (end_offset < 6) return;
                // Начало фрагментированного кадра
                if ((buff[start_offset + 5] & 0x80) == 0x80)
                {
                    SliceParser.SliceHeaderParse(buff, start_offset + 5, ref frames.NALsliceType, ref CurrentFrameNum);
                    FrameDataOffset = 5;
                    // Folds the FU indicator and FU header into a NAL header at +5, taking F and
                    // NRI from the indicator and the type from the FU header; indicator 0x7C with
                    // header 0x85 gives 0x60 + 0x05 = 0x65. This writes into the caller's buffer.
                    buff[start_offset + 5] = (byte)((buff[start_offset + 4] & 0xe0) + (buff[start_offset + 5] & 0x1f));
                    FrameSaveLastByte = true;
                }
                // Конец    фрагментированного кадра
                else if ((buff[start_offset + 5] & 0x40) == 0x40)
                {
                    // Middle and end fragments skip the indicator and FU header and get no start
                    // code, so their payload continues the start fragment's bytes.
                    FrameDataOffset = 6;
                }
                // В середине фрагментированного кадра
                else
                {
                    FrameDataOffset = 6;
                }
                break;
            // Агрегированный пакет (STAP-A)
            case 24:
                {
                    // Each aggregated unit is a 16-bit big-endian size followed by that many
                    // bytes. It is copied into a new buffer with a 00 00 00 01 prefix and parsed
                    // recursively, and a size that runs past the end stops the loop.
                    int offset = start_offset + 5;
                    while (offset + 2 <= start_offset + end_offset)
                    {
                        ushort len = (ushort)(buff[offset + 1] | (buff[offset + 0] << 8));
                        offset += 2;
                        if (offset + len > start_offset + end_offset) break;

                        var NALaggregationUnitData = new byte[len + 4];
                        NALaggregationUnitData[3] = 1;
                        Buffer.BlockCopy(buff, offset, NALaggregationUnitData, 4, len);

                        // Only the unit after which no further size field fits inherits
                        // isEndOfFrame; with start 0 and end_offset 10, a 3-byte unit at 7–9 gives
                        // 7 + 3 + 2 = 12 > 10, so it is the last.
                        ParseNALFrameData(NALaggregationUnitData, 0, NALaggregationUnitData.Length, isEndOfFrame && offset + len + 2 > start_offset + end_offset, cameraId, ref _BufferedStrmEndTimeL);

                        offset += len;
                    }

                    return;
                }
            // Фрагмент FU-B
            case 29:
                // FU-B needs the indicator, the FU header and two DON bytes, so the unit must have
                // at least 8 bytes.
                if (end_offset < 8) return;
                if ((buff[start_offset + 5] & 0x80) == 0x80)
                {
                    SliceParser.SliceHeaderParse(buff, start_offset + 7, ref frames.NALsliceType, ref CurrentFrameNum);
                    // In FU-B the two bytes after the FU header are the DON, so the rebuilt header
                    // is written at +7 over the second DON byte and the data starts there. This
                    // overwrites a byte of the caller's buffer.
                    buff[start_offset + 7] = (byte)((buff[start_offset + 4] & 0xe0) + (buff[start_offset + 5] & 0x1f));
                    FrameSaveLastByte = true;
                    FrameDataOffset = 7;
                }
                else if ((buff[start_offset + 5] & 0x40) == 0x40)
                {
                    // Non-start FU-B fragments also skip seven bytes.
                    FrameDataOffset = 7;
                }
                else
                {
                    FrameDataOffset = 7;
                }
                break;
            // Агрегированный пакет (STAP-B)
            case 25:
                {

                    // In STAP-B the bytes at +5 and +6 are the DON, so sizes start at +7; the rest
                    // works as in STAP-A.
                    int offset = start_offset + 7;
                    while (offset + 2 <= start_offset + end_offset)
                    {

                        ushort len = (ushort)(buff[offset + 1] | (buff[offset + 0] << 8));
                        offset += 2;
                        if (offset + len > start_offset + end_offset) break;

                        var NALaggregationUnitData = new byte[len + 4];
                        NALaggregationUnitData[3] = 1;
                        Buffer.BlockCopy(buff, offset, NALaggregationUnitData, 4, len);

                        ParseNALFrameData(NALaggregationUnitData, 0, NALaggregationUnitData.Length, isEndOfFrame && offset + len + 2 > start_offset + end_offset, cameraId, ref _BufferedStrmEndTimeL);

                        offset += len;
                    }

                    return;
                }

            default:
                {
                    // Types 26, 27, 30 and 31 end up here and are appended whole with an offset of
                    // 0.
                    break;
                }
        }

        if (FrameSaveLastByte)
        {
            // This start code separates a fragmented unit from the previous segments, and the
            // rebuilt NAL header follows it directly.
            frames.NalUnits.Add(new ByteSearch.ByteSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
        }
        // The length is end_offset minus the skipped bytes; an FU-A middle fragment with
        // end_offset 1406 adds 1400 bytes.
        frames.NalUnits.Add(new ByteSearch.ByteSegment(buff, start_offset + FrameDataOffset, end_offset - FrameDataOffset));
        LastFrameNum = CurrentFrameNum;
        if (isEndOfFrame)
        {
            CollectAndSendFrame(frames, cameraId, ref _BufferedStrmEndTimeL);
            // NALsliceType is not reset here and keeps its value until the next slice header sets
            // it.
            frames.NalUnits.Clear();
        }
    }

    /// <summary>
    /// Sends any remaining segments when no unit carried the end-of-frame flag. Does nothing if the
    /// buffer is empty or no parameter block is known yet.
    /// </summary>
    public void EndOfPacket(Guid cameraId, ref long _BufferedStrmEndTimeL)
    {
        if (frames.NalUnits.Count < 1 || frames.SpecInitData == null)
            return;
        this.CollectAndSendFrame(frames, cameraId, ref _BufferedStrmEndTimeL);
        frames.NalUnits.Clear();
    }

    protected RawH264IFrame ProcessGovI_frame(RawH264IFrame frame)
    {
        GovFrameCount = 0;
        frame.SpecInitData = _SpecInitData;

        return frame;
    }

    protected RawH264PFrame ProcessGovP_frame(RawH264PFrame frame)
    {
        if (++GovFrameCount > CameraSettings.MaxGovSize)
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        return frame;
    }

    /// <summary>
    /// Holds one frame's parameter block, its ordered segments and its slice type, which is -1
    /// until a slice header is parsed.
    /// </summary>
    public class FrameBuffer
    {
        public byte[] SpecInitData;
        public List<ByteSearch.ByteSegment> NalUnits = new List<ByteSearch.ByteSegment>();

        public int NALsliceType = -1;

        public FrameBuffer() { }
        public FrameBuffer(byte[] b)
        {
            SpecInitData = b;
        }
    }
}
