using Gardalor;
using System;
using System.Collections.Generic;

public class H264FrameAssembler5
{
    /// <summary>
    /// The one reusable collector for the frame being built: its segments are cleared after each
    /// emit, but SliceType and SpecInitData stay from frame to frame.
    /// </summary>
    public class FrameBuffer
    {
        public byte[] SpecInitData;
        public List<ByteSearch.ByteSegment> NalSegments = new List<ByteSearch.ByteSegment>();
        /// <summary>
        /// -1 means no slice header has been parsed yet, and EmitFrame refuses to emit in that
        /// state; it is passed by reference to the slice header parser.
        /// </summary>
        public int SliceType = -1;
        public FrameBuffer() { }
        public FrameBuffer(byte[] b)
        {
            SpecInitData = b;
        }
    }
    public delegate void FrameReadyHandler(Gardalor.Frames.Video.RawH264Frame _frame);

    protected Gardalor.IBytesMemoryManager memoryManager;
    public H264FrameAssembler5.FrameReadyHandler FrameReady;
    protected byte[] SpecInitData;
    protected Gardalor.Frames.RawFrame[] FramePool;
    protected long BaseTimestamp;
    protected long PreviousTimestamp;
    protected long CurrentTimestamp;
    protected long GovCounter;

    public H264FrameAssembler5()
    {
        memoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
        FramePool = new Gardalor.Frames.RawFrame[512];
    }

    protected bool WaitingForIFrame = true;//первым должен быть I кадр. Нужно, чтобы просматриваемая камера начинала с I кадра.
    protected SliceHeaderParser sliceState = new SliceHeaderParser();
    /// <summary>
    /// specValidator only checks each candidate SPS+PPS pair, while sliceState gets a pair only
    /// after it passes and is then used to parse slice headers.
    /// </summary>
    protected SliceHeaderParser specValidator = new SliceHeaderParser();
    private FrameBuffer frameBuffer = new FrameBuffer();
    private int lastFrameMarker;
    private int sliceType;
    
    private byte[] sps;
    private byte[] pps;
    private int headerSkip; //Нужно для пропуска заголовка FU_А/FU_В
    
    /// <summary>
    /// Set when the segment starts with a rebuilt NAL header that has no start code of its own, so
    /// a 00 00 00 01 segment must be added before it.
    /// </summary>
    private bool needStartCode;
    private int frameMarker; //для показа начала GOP, I, P-кадров
    public void Reset()
    {
        WaitingForIFrame = true;
        sps = null;
        pps = null;
        SpecInitData = null;
        sliceState = new SliceHeaderParser();
    }

    /// <summary>
    /// Возвращает тип Nal-юнита
    /// </summary>
    /// <param name="b">Nal-юнит</param>
    /// <param name="c">Начало заголовка NAL-юнита</param>
    protected int GetNalType(byte[] b, int c)
    {
        // The low 5 bits of the header byte are the NAL type, e.g. 0x65 gives 5 (IDR slice), 0x67
        // gives 7 (SPS), 0x7C gives 28 (FU-A).
        return b[c] & 0x1F;
    }

    /// <summary>
    /// Формирует набор данных, необходимый для показа изображения : матрицы кодирования и т.д.Вызывается если пришли данные типа 7 (SPS) и 8 (PPS)
    /// </summary>
    private void BuildSpecInitData()
    {
        // sps and pps each hold their whole unit, start code included, so the result is two
        // start-coded units back to back, e.g. 14 + 8 = 22 bytes with the PPS at offset 14.
        byte[] c = new byte[sps.Length + pps.Length];
        System.Buffer.BlockCopy(sps, 0, c, 0, sps.Length);
        System.Buffer.BlockCopy(pps, 0, c, sps.Length, pps.Length);

        // Only a pair that the validator answers with 0 is adopted; otherwise the previous
        // SpecInitData, if any, stays in use.
        if (specValidator._jqLbMzMdLGZxtR1FaoWXW9wayraA(c) == 0)
        {
            SpecInitData = c;

            frameBuffer.SpecInitData = SpecInitData;
            sliceState._jqLbMzMdLGZxtR1FaoWXW9wayraA(SpecInitData);
        }
        
    }

    //Вызывается при получении полного кадра
    protected void EmitFrame(H264FrameAssembler5.FrameBuffer b,
                                                   System.Guid c, 
                                                   ref long e)
    {
        // Both guards return without clearing anything; clearing is left to the callers.
        if (b.SliceType == -1)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }
        if (b.SpecInitData == null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }

            Basic.Parsing.ContentLevel.H264.H264_FrameTypes e2 = SliceHeaderParser.ToFrameType(b.SliceType);
            int fDataLen = 0; //длина видеокадра

            if (e2 == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.I)
                fDataLen += b.SpecInitData.Length; //SI


            foreach (ByteSearch.ByteSegment obj2 in b.NalSegments)
                fDataLen += obj2._3Bm9LWcckCNLB2SRyyIqGo8Twxc;

            byte[] frameData = null;//видеокадр
            frameData = new byte[fDataLen];

            int needCopyBytesToDestArray = 0;//сколько следует скопировать в видеокадр

            if (e2 == Basic.Parsing.ContentLevel.H264.H264_FrameTypes.I)//видеокадр - I
            {
                System.Buffer.BlockCopy(b.SpecInitData, 0, frameData, needCopyBytesToDestArray, b.SpecInitData.Length);
                needCopyBytesToDestArray += b.SpecInitData.Length;
            }

            // Each segment's _YZUBn4S0DM4OZ6wkyQml7DAkbDd, _e4cH66Dq9j5XKIJ3eUu5vDotU5g and
            // _3Bm9LWcckCNLB2SRyyIqGo8Twxc are used as source array, offset and byte count, in
            // list order.
            foreach (ByteSearch.ByteSegment by in b.NalSegments)
            {
                System.Buffer.BlockCopy(by._YZUBn4S0DM4OZ6wkyQml7DAkbDd, by._e4cH66Dq9j5XKIJ3eUu5vDotU5g, frameData, needCopyBytesToDestArray, by._3Bm9LWcckCNLB2SRyyIqGo8Twxc);
                needCopyBytesToDestArray += by._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
            }

            Gardalor.Frames.Video.RawH264Frame vF = null;
            switch(e2)
            {
                case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.P:
                    if (!WaitingForIFrame)//type == P - нельзя как первый кадр
                    {
                        Gardalor.Frames.Video.RawH264PFrame vPF = new Gardalor.Frames.Video.RawH264PFrame(memoryManager.CreateReferencedBytesFrom(frameData));
                        vF = ValidateGovSize(vPF);
                    }
                    break;
                case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.I:
                    //type == I - нужный для начала
                    Gardalor.Frames.Video.RawH264IFrame vIF = new Gardalor.Frames.Video.RawH264IFrame(memoryManager.CreateReferencedBytesFrom(frameData));
                    // PrepareIFrame restarts the P frame count and attaches the current
                    // SpecInitData before the waiting flag is cleared.
                    vF = PrepareIFrame(vIF);
                    WaitingForIFrame = false;
                    break;
                // B slices and unknown types throw; when called through EmitPendingFrame the
                // pending segments are still cleared.
                case Basic.Parsing.ContentLevel.H264.H264_FrameTypes.B:
                    //type == B
                    throw new Exception("Неверный тип КАДРА : тип кадра = B");
                default:
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
            }

            if (vF != null)
            {
                // FrameReady is invoked without a null check, so a handler must be assigned before
                // the first frame completes.
                FrameReady(vF);
            }

    }

    /// <summary>
    /// Ф-я обработки H.264 NAL-юнита
    /// </summary>
    /// <param name="b">Nal-юнит</param>
    /// <param name="e">Длинна Nal-юнита</param>
    public void ProcessNalUnit(byte[] b, int c, int e, bool f, System.Guid m, ref long p)
    {
        // e is the unit's full length, 4-byte start code included; anything under 5 bytes or
        // running past the end of b is ignored.
        if (b == null || e < 5 || b.Length - c < e)
            return;

        headerSkip = 0;
        needStartCode = false;

        //5 байт - префикс: 4 байта - разделитель NAL-юнитов, 5-й байт - тип NAL-юнита.
        int nalUnitType = GetNalType(b, c + 4);

        if (nalUnitType == 7 || nalUnitType == 8) //SPS либо PPS
        {
            bool flag1 = false;
            if (nalUnitType == 7)
            {
                // Each new unit is compared with the stored copy (length 0 while none is stored),
                // so repeats of the same SPS or PPS cause no rebuild.
                if (!ByteSearch.RangeEquals(sps, 0, (sps == null) ? 0 : sps.Length, b, c, e))
                {
                    sps = new byte[e];
                    Array.Copy(b, c, sps, 0, e);
                    flag1 = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(pps, 0, (pps == null) ? 0 : pps.Length, b, c, e))
                {
                    pps = new byte[e];
                    Array.Copy(b, c, pps, 0, e);
                    flag1 = true;
                }
            }

            if (flag1)
            {
                // Both branches rebuild, so any change to either set, once both are known, gives a
                // new SpecInitData.
                if (sps != null && pps != null && sps.Length != 0 && pps.Length != 0)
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
            }

            return;
        }

        // Every unit other than SPS and PPS is dropped here while sliceState's
        // _CcUAIluhYRS0RSlkR1mnyiXARhP returns false; sliceState gets parameter sets only in
        // BuildSpecInitData and is replaced in Reset.
        if (!sliceState._CcUAIluhYRS0RSlkR1mnyiXARhP())
        {
            return;
        }

        int num = 1;
        //если это кадр I или P
        if (nalUnitType == 5 || nalUnitType == 1)
        {
            // Whole slices are appended from c with headerSkip 0, start code included; the parser
            // gets the header at c+4 and updates frameBuffer.SliceType and frameMarker by
            // reference.
            num = sliceState._c2delvl2oIYzaJ7zpij8m50rukJ(b, c + 4, ref frameBuffer.SliceType, ref frameMarker);
            headerSkip = 0;
        }
        else
        {
            // SEI units (type 6) are dropped without logging.
            if (nalUnitType == 6)
                return;

            if (nalUnitType == 0 || nalUnitType == 2 || nalUnitType == 3 || nalUnitType == 4 || (nalUnitType >= 9 && nalUnitType <= 23))
            {
                Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + nalUnitType + "\nРазмер: " + e);
                return;
            }

            if (nalUnitType == 28)//FU-A
            {
                if (e < 6)//если меньше, то могли бы обратиться к 6 по индексу
                    return;
                // The start bit 0x80 marks the first fragment; only that one carries the slice
                // header to parse.
                if ((b[c + 5] & 0x80) == 0x80) //первый фрагмент
                {
                    num = sliceState._c2delvl2oIYzaJ7zpij8m50rukJ(b, c + 5, ref frameBuffer.SliceType, ref frameMarker);
                    headerSkip = 5;
                    // Rebuilds the original NAL header in the caller's buffer from the indicator's
                    // top three bits and the FU header's type bits, e.g. 0x7C and 0x85 give 0x60 +
                    // 0x05 = 0x65; the segment then starts at this byte.
                    b[c + 5] = (byte)((b[c + 4] & 224) + (b[c + 5] & 0x1F));
                    needStartCode = true;
                }
                else if ((b[c + 5] & 0x40) == 0x40)
                {
                    headerSkip = 6; //если последний фрагмент, пропускают первые 6 байтов
                }
                else
                {
                    headerSkip = 6;//если не первый и не последний, также пропускают первые 6 байтов
                }
            }
            else
            {
                if (nalUnitType==24)//STAP-A: в одном пакете содержатся несколько NAL-юнитов
                {
                    int i = c + 5; //пропуск первых 5 байт
                    // i + 1 < end makes sure both length bytes exist; each entry is a big-endian
                    // 16-bit length followed by that many bytes of NAL unit.
                    while(i + 1 < c + e)
                    {
                        ushort nalUnitLen = (ushort)((b[i + 1] | b[i] << 8));//длина NAL-юнита
                        i += 2;
                        if (i + nalUnitLen > c + e)
                            break;
                        // Each inner unit gets its own array with a 00 00 00 01 prefix (the first
                        // three bytes stay zero), so the nested call sees the usual layout with
                        // the header at offset 4.
                        byte[] nAL=new byte[nalUnitLen + 4];

                        nAL[3] = 1;//разделитель

                        System.Buffer.BlockCopy(b, i, nAL, 4, (int)nalUnitLen);

                        // The nested call never emits. When the end-of-frame flag is set, the
                        // frame is emitted once after the whole aggregate is processed.
                        ProcessNalUnit(nAL, 0, nAL.Length, false, m, ref p);

                        i += nalUnitLen;
                    }
                    // An aggregate carrying the end-of-frame flag emits only here, and only if
                    // some inner unit was appended.
                    if (f && frameBuffer.NalSegments.Count > 0)
                        EmitPendingFrame(m, ref p);
                    return;
                }

                if (nalUnitType == 29)//FU-В
                {
                    if (e < 8)
                        return;
                    if ((b[c + 5] & 0x80) == 0x80)
                    {
                        num = sliceState._c2delvl2oIYzaJ7zpij8m50rukJ(b, c + 7, ref frameBuffer.SliceType, ref frameMarker);
                        // FU-B has a two-byte DON after the FU header, so the rebuilt NAL header
                        // goes at c+7. headerSkip of 7 keeps that byte and drops the indicator, FU
                        // header and DON.
                        b[c + 7] = (byte)((b[c + 4] & 224) + (b[c + 5] & 0x1F));
                        needStartCode = true;
                        headerSkip = 7;
                    }
                    else if ((b[c + 5] & 0x40) == 0x40)
                    {
                        // Non-start FU-B fragments also drop the first 7 bytes and are appended
                        // without a start code.
                        headerSkip = 7;
                    }
                    else
                    {
                        headerSkip = 7;
                    }
                }
                else if (nalUnitType == 25)//STAP-В
                {
                    // STAP-B entries begin 3 bytes after the type byte, at c+7 instead of STAP-A's
                    // c+5; the loop is otherwise the same.
                    int i = c + 7;
                    while (i + 1 < c + e)
                    {
                        ushort nalUnitLen = (ushort)((b[i + 1] | b[i] << 8));//длина NAL-юнита
                        i += 2;
                        if (i + nalUnitLen > c + e)
                            break;
                        byte[] nAL = new byte[nalUnitLen + 4];
                        nAL[3] = 1;//разделитель
                        System.Buffer.BlockCopy(b, i, nAL, 4, (int)nalUnitLen);

                        ProcessNalUnit(nAL, 0, nAL.Length, false, m, ref p);

                        i += nalUnitLen;
                    }
                    if (f && frameBuffer.NalSegments.Count > 0)
                        EmitPendingFrame(m, ref p);
                    return;
                }
                else if (nalUnitType==26 || nalUnitType==27)
                {
                    // Types 26 and 27 drop 9 bytes; a unit shorter than that is rejected by the
                    // check below, and types 30 and 31 fall through with headerSkip 0 and are
                    // appended whole.
                    headerSkip = 9;
                }
            }
        }

        if (headerSkip > e)
            return;

        if (needStartCode)
        {
            // The 4-byte start code goes in as a segment of its own just before the rebuilt
            // header, so in the joined frame the fragment reads as a normal start-coded unit.
            frameBuffer.NalSegments.Add(new ByteSearch.ByteSegment(new byte[] { 0, 0, 0, 1 }, 0, 4));
        }
        // Continuation fragments add only their payload right after the previous fragment, so
        // fragments must arrive in order and undisturbed.
        frameBuffer.NalSegments.Add(new ByteSearch.ByteSegment(b, c + headerSkip, e - headerSkip));

        lastFrameMarker = frameMarker;

        // With the flag unset the data only builds up; the frame is emitted by a later call that
        // has the flag, or by Flush.
        if (f)
        {
            EmitPendingFrame(m, ref p);
        }
    }

    private void EmitPendingFrame(System.Guid m, ref long p)
    {
        try
        {
            EmitFrame(frameBuffer, m, ref p);
        }
        finally
        {
            // The segments are cleared even when EmitFrame throws (B slice, GOV too long), so one
            // bad frame does not carry into the next.
            frameBuffer.NalSegments.Clear();
        }
    }

    /// <summary>
    /// Служит для записи последнего накопленного кадра.
    /// </summary>
    public void Flush(Guid b, ref long c)
    {
        // Nothing is emitted while no parameter set has reached frameBuffer.
        if (frameBuffer.NalSegments.Count < 1 || frameBuffer.SpecInitData == null)
            return;
        EmitFrame(frameBuffer, b, ref c);
        // Unlike EmitPendingFrame, this clear is skipped if EmitFrame throws, so the segments stay
        // pending.
        frameBuffer.NalSegments.Clear();
    }

    /// <summary>
    /// сброс счетчика кадров GOV, формирование I-кадра
    /// </summary>
    protected Gardalor.Frames.Video.RawH264IFrame PrepareIFrame(Gardalor.Frames.Video.RawH264IFrame b)
    {
        GovCounter = 0L;
        b.SpecInitData = SpecInitData;
        return b;
    }

    /// <summary>
    /// учет количества кадров в GOV, формирование P-кадра
    /// </summary>
    protected Gardalor.Frames.Video.RawH264PFrame ValidateGovSize(Gardalor.Frames.Video.RawH264PFrame b)
    {
        long num = this.GovCounter + 1L;
        this.GovCounter = num;
        long num2 = num;
        ulong num3 = CameraSettings.MaxGovSize;
        ulong num4 = (ulong)num2;
        if (num4 > num3)
        {
            throw new System.ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }
        return b;
    }

    public static System.Collections.Generic.List<byte[]> SplitNalUnits(byte[] b)//b - данные для поиска
    {
        // Looks for the 3-byte start code; a 4-byte code 00 00 00 01 matches one byte in, at its
        // second zero.
        byte[] pattern = new byte[] { 0, 0, 1 };

        List<byte[]> _nalList = new List<byte[]>(4);

        if (b == null || pattern == null || b.Length < 1 || pattern.Length < 1)
            return _nalList;

        // Any bytes before the first start code are dropped.
        int findLength=ByteSearch.IndexOf2(b, pattern, 0, b.Length);
        
        while(findLength>=0)
        {
            if (findLength + pattern.Length > b.Length)
                break;

            // The next search starts just past the current match and runs to the end of the
            // buffer.
            int newFindLength = ByteSearch.IndexOf2(b, pattern, findLength + pattern.Length, b.Length - findLength - pattern.Length);

            if (newFindLength > 0)
            {
                // Each piece runs from this match up to the next and gets a leading zero, so it
                // begins 00 00 00 01 with the header at offset 4, as ProcessNalUnit expects.
                byte[] x = new byte[newFindLength - findLength + 1];//делаем массив байтов для NAL-блока
                x[0] = 0;
                System.Buffer.BlockCopy(b, findLength, x, 1, x.Length - 1);
                _nalList.Add(x);
            }
            else
            {
                // Example: 00 00 00 01 67 AA 00 00 00 01 68 BB matches at 1 and 7, giving 00 00 00
                // 01 67 AA 00 (keeping a trailing zero of the next code) and, here, 00 00 00 01 68
                // BB.
                byte[] x1 = new byte[b.Length - findLength + 1];
                x1[0] = 0;
                System.Buffer.BlockCopy(b, findLength, x1, 1, x1.Length - 1);//копируем из buf данные начиная с массива, содержащего разделитель, в x
                _nalList.Add(x1);//добавляем в NAL-блок
            }

            // A negative result ends the loop once the last piece has been added.
            findLength = newFindLength;
        }
        
        return _nalList;
    }
}
