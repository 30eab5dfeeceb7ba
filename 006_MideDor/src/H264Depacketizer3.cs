using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

using Basic.Parsing.ContentLevel.H264;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.ServiceModel;
using System.ServiceModel.Channels;

#pragma warning disable 612,618

/// <summary>
/// Keeps per-stream state, so one instance serves one video stream and its calls must come in
/// packet order.
/// </summary>
public class H264Depacketizer3
{
    /// <summary>
    /// Буффер байт
    /// </summary>
    protected Gardalor.IBytesMemoryManager MemoryManager;
    /// <summary>
    /// Событие вызываемое при генерации фрейма
    /// </summary>
    public FrameMadeHandler OnFrameReady;
    /// <summary>
    /// Спецификации видеопотока
    /// </summary>
    protected byte[] SpecInitData;
    protected Gardalor.Frames.RawFrame[] FramePool;
    protected long LastTimestamp;
    protected long prevFrameIdx;
    protected long prevIFrameIdx;
    /// <summary>
    /// Количество P кадров прошедших после последнего I кадра
    /// </summary>
    protected long GovCounter;

    /// <summary>
    /// Takes the pics value from the most recent slice header parse.
    /// </summary>
    private int _idr;
    private int _flag;
    private byte[] _SPS;
    private byte[] _PPS;
    /// <summary>
    /// Number of leading bytes of the current input to skip when it is appended. It is reset at the
    /// start of every ProcessNalUnit call.
    /// </summary>
    private int _nalstart = 0;
    /// <summary>
    /// Set when a fragmented unit starts, so that a fresh 00 00 00 01 start code is placed in front
    /// of its rebuilt header.
    /// </summary>
    private bool gotslice;
    private int pics;

    /// <summary>
    /// Возвращает массив NAL юнитов из H.264 потока.
    /// </summary>
    /// <returns>Cписок nal юнитов.</returns>
    public static List<byte[]> SplitNalUnits(byte[] buffer)
    {
        //Определим маркер
        byte[] nalDelimiter0 = new byte[] { 0x00, 0x00, 0x01 };
        // An empty list is returned for a null or empty buffer.
        List<byte[]> nalList = new List<byte[]>(4);

        if (buffer == null || nalDelimiter0 == null || buffer.Length < 1 || nalDelimiter0.Length < 1) return nalList;

        // Поиск начала последовательности
        int nalStartPosition = ByteSearch.IndexOf2(buffer, nalDelimiter0, 0, buffer.Length);

        //Тут будем искать nal
        while (nalStartPosition >= 0)
        {
            //Если маркер выходит за пределы буфера, выходим
            if (nalStartPosition + nalDelimiter0.Length > buffer.Length) break;


            // The search resumes just past the current marker, so the marker that was just found
            // is not matched again.
            int nalEndPoint = ByteSearch.IndexOf2(buffer, nalDelimiter0, nalStartPosition + nalDelimiter0.Length, buffer.Length - nalStartPosition - nalDelimiter0.Length);

            //Если последовательность валидная то вытащим её
            if (nalEndPoint > 0)
            {

                // A unit spans from its own marker up to the next one, plus one extra byte for the
                // leading zero. With 4-byte start codes in the input, the zero byte before the
                // next marker stays at the end of this unit.
                byte[] NAL = new byte[nalEndPoint - nalStartPosition + 1];
                NAL[0] = 0;

                Buffer.BlockCopy(buffer, nalStartPosition, NAL, 1, NAL.Length - 1);
                nalList.Add(NAL);
            }
            else //если Конечного маркера не нашли то вытащим до конца 
            {
                // When no further marker is found, the unit runs to the end of the buffer. Because
                // nalEndPoint is not positive, the loop then stops.
                byte[] NAL = new byte[buffer.Length - nalStartPosition + 1];
                NAL[0] = 0;

                Buffer.BlockCopy(buffer, nalStartPosition, NAL, 1, NAL.Length - 1);
                nalList.Add(NAL);
            }

            //Переходим к следующему маркеру
            nalStartPosition = nalEndPoint;
        }

        return nalList;
    }
    protected bool WaitingForKeyFrame = true;
    /// <summary>
    /// Parser decides whether parameter sets are known and reads slice headers. vl_NalParser is
    /// used only to check a new SPS+PPS pair before that pair is accepted.
    /// </summary>
    protected SliceHeaderParser Parser = new SliceHeaderParser();
    protected SliceHeaderParser vl_NalParser = new SliceHeaderParser();
    /// <summary>
    /// Collects the segments of the picture being assembled between emits.
    /// </summary>
    private FrameBuffer vl_frame_maker = new FrameBuffer();
    public H264Depacketizer3()
    {
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
        FramePool = new Gardalor.Frames.RawFrame[512];
    }


    /// <summary>
    /// Forces a new SPS/PPS and a new key frame before any output is produced again. Pending
    /// segments are dropped, while vl_frame_maker.SpecInitData and vl_NalParser are left as they
    /// are.
    /// </summary>
    public void Reset()
    {
        WaitingForKeyFrame = true;
        this._SPS = null;
        this._PPS = null;
        this.SpecInitData = null;
        Parser = new SliceHeaderParser();
        vl_frame_maker.NalSegments.Clear();
    }

    /// <summary>
    /// Reads the low five bits of the NAL header byte. For example, 0x65 gives 5 (IDR slice) and
    /// 0x67 gives 7 (SPS).
    /// </summary>
    protected int GetNalType(byte[] multiFrame, int idx)
    {
        return multiFrame[idx] & 0x1F;
    }

    /// <summary>
    /// Stores the pair as SPS bytes followed by PPS bytes, each still carrying its 4-byte start
    /// code. The pair is published to the frame buffer and to Parser only when vl_NalParser returns
    /// 0, so a pair it rejects leaves the previous SpecInitData in use.
    /// </summary>
    private void UpdateSpecInitData()
    {
        byte[] specInitData = new byte[_SPS.Length + _PPS.Length];
        Buffer.BlockCopy(_SPS, 0, specInitData, 0, _SPS.Length);
        Buffer.BlockCopy(_PPS, 0, specInitData, _SPS.Length, _PPS.Length);
        if (vl_NalParser.ParseSpecInitData(specInitData) == 0)
        {
            SpecInitData = specInitData;
            vl_frame_maker.SpecInitData = SpecInitData;
            Parser.ParseSpecInitData(SpecInitData);
        }
    }

    /// <summary>
    /// Returns without output until a slice type has been parsed and parameter sets are known. A B
    /// frame or an unrecognised type throws.
    /// </summary>
    protected void EmitFrame(FrameBuffer frame_maker, Guid videoStreamID, ref long timeOffset)
    {
        if (frame_maker.SliceType == -1) 
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }
        if (frame_maker.SpecInitData == null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }

        H264_FrameTypes FrameType = SliceHeaderParser.ToFrameType(frame_maker.SliceType);

        RawH264Frame FrameH264 = null;

        int frameSize = 0;

        if (FrameType == H264_FrameTypes.I) frameSize += frame_maker.SpecInitData.Length;

        foreach (var nl in frame_maker.NalSegments)
            frameSize += nl.Count;

        byte[] frameData = null;
        frameData = new byte[frameSize];
        {
            int shift = 0;
            //если I-кадр то вначале добавляем и спецификации
            if (FrameType == H264_FrameTypes.I)
            {
                Buffer.BlockCopy(frame_maker.SpecInitData, 0, frameData, shift, frame_maker.SpecInitData.Length);
                shift += frame_maker.SpecInitData.Length;
            }
            //далее добавляем по-очередно каждый нал юнит
            foreach (var nl in frame_maker.NalSegments)
            {
                Buffer.BlockCopy(nl.Bytes, nl.Offset, frameData, shift, nl.Count);
                shift += nl.Count;
            }
        }

        switch (FrameType)
        {
            case H264_FrameTypes.P:
                if (!WaitingForKeyFrame)
                {
                    RawH264PFrame pFrame = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(frameData));
                    FrameH264 = PreparePFrame(pFrame);
                }
                break;
            case H264_FrameTypes.I://если I-кадр
                var iFrame = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(frameData));
                FrameH264 = PrepareIFrame(iFrame);
                WaitingForKeyFrame = false;
                break;
            case H264_FrameTypes.B:
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }

        //если кадр успешно создан то вызовем событие
        if (FrameH264 != null)
            OnFrameReady(FrameH264);
    }

    /// <summary>
    /// Добавляет байты полученного фрагмента в текущий буффер
    /// </summary>
    public void ProcessNalUnit
        (byte[] bytes, int offset, int length, bool isLastFragment, Guid videoStreamID, ref long timeOffset)
    {
        // Input must hold a 4-byte start code and at least a 1-byte NAL header inside length.
        // Shorter or out-of-range input is ignored.
        if (bytes == null || length < 5 || bytes.Length - offset < length) return;
        _nalstart = 0;
        gotslice = false;
        // The NAL header sits after the 4-byte start code. For FU and STAP packets this byte is
        // the RTP payload header, not a real NAL header.
        int nalType = GetNalType(bytes, offset + 4);

        if (nalType == 7 || nalType == 8)
        {
            bool updated = false;
            if (nalType == 7)
            {
                // A repeated, identical SPS or PPS is not copied again, so SpecInitData is rebuilt
                // only when one of them actually changes. The stored copy includes the start code.
                if (!ByteSearch.RangeEquals(_SPS, 0, _SPS == null ? 0 : _SPS.Length, bytes, offset, length))
                {
                    _SPS = new byte[length];
                    Array.Copy(bytes, offset, _SPS, 0, length);
                    updated = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(_PPS, 0, _PPS == null ? 0 : _PPS.Length, bytes, offset, length))
                {
                    _PPS = new byte[length];
                    Array.Copy(bytes, offset, _PPS, 0, length);
                    updated = true;
                }
            }
            // Был изменен SPS/PPS

            if (updated && _SPS != null && _PPS != null && _SPS.Length != 0 && _PPS.Length != 0)
            {
                if (SpecInitData == null)
                {
                    UpdateSpecInitData();
                }
                else
                {
                    UpdateSpecInitData();
                }
            }
            return;
        }
        // Мы еще не получили SPS и PPS -- бесполезные данные
        if (!Parser.HasParameterSets() && nalType != 24 && nalType != 25) return;

        int first_mb_in_slice = 1;
        if (nalType == 5 || nalType == 1)
        {
            // IDR and non-IDR slices are appended whole, start code included, after the slice type
            // is read into vl_frame_maker.SliceType.
            first_mb_in_slice = Parser.ParseSliceHeader(bytes, offset + 4, ref vl_frame_maker.SliceType, ref pics);
            _nalstart = 0;
        }
        else
        {
            switch (nalType)
            {
                // SEI units are dropped without logging.
                case 0x6:
                    return;
                case 0x0:
                case 0x2:
                case 0x9:
                case 0x3:
                case 0x4:
                case 0xa:
                case 0xb:
                case 0xc:
                case 0xd:
                case 0xe:
                case 0xf:
                case 0x10:
                case 0x11:
                case 0x12:
                case 0x13:
                case 0x14:
                case 0x15:
                case 0x16:
                case 0x17:
                    Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + nalType);
                    return;

                case 28:
                    // FU-A: offset+4 is the FU indicator and offset+5 is the FU header. The 0x80
                    // bit marks the first fragment and 0x40 the last.
                    if (bytes.Length - offset < 6) 
                        return;
                    else if ((bytes[offset + 5] & 0x80) == 0x80)
                    {
                        first_mb_in_slice = Parser.ParseSliceHeader(bytes, offset + 5,
                            ref vl_frame_maker.SliceType, ref pics);
                        _nalstart = 5;
                        // Rebuilds the original NAL header in place: the F and NRI bits come from
                        // the indicator and the type comes from the FU header. For example,
                        // indicator 0x7C with header 0x85 gives 0x65. The header is parsed before
                        // this byte is overwritten, and the caller's buffer is modified.
                        bytes[offset + 5] = (byte)((bytes[offset + 4] & 0xE0) + (bytes[offset + 5] & 0x1F));
                        gotslice = true;
                    }
                    else if ((bytes[offset + 5] & 0x40) == 0x40)
                    {
                        // Middle and end fragments both skip the start code, indicator and FU
                        // header, so only payload is appended.
                        _nalstart = 6;
                    }
                    else
                    {
                        _nalstart = 6;
                    }

                    break;
                case 24://находим STAP-A
                    {
                        // Starts after the start code and the STAP-A header byte. Each entry is a
                        // 16-bit big-endian size followed by that many bytes.
                        int iii = offset + 5;
                        while (iii + 2 <= offset + length)
                        {
                            // For example, size bytes 0x01 0x2C give 300.
                            UInt16 naluSize = (UInt16)(bytes[iii + 1] | (bytes[iii] << 8));
                            iii += 2;
                            // An entry that claims more bytes than remain stops the loop, and the
                            // entries before it have already been processed.
                            if (naluSize > offset + length - iii) break;
                            // Each entry gets its own 00 00 00 01 prefix, so the recursive call
                            // sees the same layout as a single unit.
                            byte[] nextNal = new byte[naluSize + 4];
                            nextNal[3] = 0x01;
                            Buffer.BlockCopy(bytes, iii, nextNal, 4, naluSize);
                            // Only the entry that reaches the end of the packet inherits
                            // isLastFragment, so a frame is emitted at most once per packet.
                            ProcessNalUnit(nextNal, 0, nextNal.Length, isLastFragment && iii + naluSize >= offset + length, videoStreamID, ref timeOffset);
                            iii += naluSize;
                        }
                        return;
                    }
                case 29://находим FU-B
                    // FU-B: the FU header is at offset+5 and a 2-byte decoding order number
                    // follows at offset+6 and offset+7.
                    if (bytes.Length - offset < 8)
                        return;
                    else if ((bytes[offset + 5] & 0x80) == 0x80)
                    {
                        first_mb_in_slice = Parser.ParseSliceHeader(bytes, offset + 7,
                            ref vl_frame_maker.SliceType, ref pics);

                        // The rebuilt header overwrites the low byte of the decoding order number,
                        // so the appended segment from offset+7 reads as header plus payload.
                        bytes[offset + 7] = (byte)((bytes[offset + 4] & 0xE0) + (bytes[offset + 5] & 0x1F));
                        gotslice = true;
                        _nalstart = 7;
                    }
                    else if ((bytes[offset + 5] & 0x40) == 0x40)
                    {
                        // Non-first fragments skip the start code, indicator, FU header and
                        // decoding order number.
                        _nalstart = 8;
                    }
                    else
                    {
                        _nalstart = 8;
                    }

                    break;
                case 25://STAP-B
                    {
                        // STAP-B has a 2-byte decoding order number after its header, so the
                        // entries begin 3 bytes after the header.
                        int iii = offset + 7;
                        while (iii + 2 <= offset + length)
                        {
                            UInt16 naluSize = (UInt16)(bytes[iii + 1] | (bytes[iii] << 8));
                            iii += 2;
                            if (naluSize > offset + length - iii) break;
                            byte[] nextNal = new byte[naluSize + 4];
                            nextNal[3] = 0x01;
                            Buffer.BlockCopy(bytes, iii, nextNal, 4, naluSize);
                            ProcessNalUnit(nextNal, 0, nextNal.Length, isLastFragment && iii + naluSize >= offset + length, videoStreamID, ref timeOffset);
                            iii += naluSize;
                        }
                        return;
                    }
                default:
                    // Types 26, 27, 30 and 31 reach this point and are appended whole, with their
                    // start code.
                    break;
            }
        }
        if (gotslice)
        {
            vl_frame_maker.NalSegments.Add(new ByteSearch.ByteSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
        }
        // For a first fragment this appends the rebuilt header plus payload. For a whole unit it
        // appends everything, start code included.
        vl_frame_maker.NalSegments.Add(new ByteSearch.ByteSegment(bytes, offset + _nalstart, length - _nalstart));
        _idr = pics;

        // The caller marks the end of a picture, and at that point all buffered segments become
        // one frame and the buffer is emptied.
        if (isLastFragment)
        {
            EmitFrame(vl_frame_maker, videoStreamID, ref timeOffset);
            vl_frame_maker.NalSegments.Clear();
        }
    }

    /// <summary>
    /// Emits whatever is buffered without waiting for a last-fragment mark. It does nothing when
    /// nothing is buffered or no parameter sets have reached the frame buffer.
    /// </summary>
    public void Flush(Guid videoStreamID, ref long timeOffset)
    {
        if (vl_frame_maker.NalSegments.Count < 1 || vl_frame_maker.SpecInitData == null) return;
        EmitFrame(vl_frame_maker, videoStreamID, ref timeOffset);
        vl_frame_maker.NalSegments.Clear();
    }

    /// <summary>
    /// Starts a new GOV count and attaches the current parameter sets to the frame.
    /// </summary>
    protected RawH264IFrame PrepareIFrame(RawH264IFrame iFrame)
    {
        GovCounter = 0;
        iFrame.SpecInitData = SpecInitData;
        return iFrame;
    }

    protected RawH264PFrame PreparePFrame(RawH264PFrame pFrame)
    {
        GovCounter++;
        if (GovCounter > CameraSettings.MaxGovSize)
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        return pFrame;
    }

    /// <summary>
    /// Holds the pending picture: references to its byte segments, the parameter sets, and the
    /// slice type from the most recent parsed header.
    /// </summary>
    public class FrameBuffer
    {
        public byte[] SpecInitData;
        public List<ByteSearch.ByteSegment> NalSegments = new List<ByteSearch.ByteSegment>();
        /// <summary>
        /// A value of -1 means no slice header has been parsed yet, and EmitFrame refuses to build
        /// a frame while it holds.
        /// </summary>
        public int SliceType = -1;

        public FrameBuffer()
        {
        }

        public FrameBuffer(byte[] specInitData)
        {
            SpecInitData = specInitData;
        }
    }

    public delegate void FrameMadeHandler(RawH264Frame frame);
}
