using System;
using System.Collections.Generic;

using Basic.Parsing.ContentLevel.H264;

using Gardalor.Frames.Video;
using Gardalor.Frames;
using DataVerify = ByteSearch;

/// <summary>
/// Вспомогательный класс для очередного пакета данных H264 (NAL Unit)
/// </summary>
public class H264Depacketizer5
{

    /// <summary>Байтовый буфер</summary>
    protected Gardalor.IBytesMemoryManager MemoryManager;

    /// <summary>Вызывается для каждого собранного кадра</summary>
    public FrameReceivedHandler FrameReceived;

    /// <summary>Параметры Sequence-Header'а</summary>
    protected byte[] SpecInitData;

    protected Gardalor.Frames.RawFrame[] Frames;

    protected long CachedTimpStKey;

    protected long ReceivedBytes;

    protected long LastSeenTicks;

    /// <summary>Количество P-кадров после последнего I-кадра</summary>
    protected long GovFrameCount;

    private int lastImb;
    private int nalSliceType;
    /// <summary>Буффер для хранения Sps-header'а из потока</summary>
    private byte[] spsBytes;
    /// <summary>Хранит параметры Pps-header'а</summary>
    private byte[] ppsBytes;
    private int headerSize;
    private bool addStartBytes;
    private int localImb;

    /// <summary>Ожидается первый Key-frame</summary>
    protected bool AwaitingKeyFrame = true;

    protected SliceHeaderParser Parser = new SliceHeaderParser();
    protected SliceHeaderParser ChangeDetector = new SliceHeaderParser();

    /// <summary>Буффер для хранения полученного кадра из NAL-пакетов</summary>
    private FrameBuffer frameBufferIn = new FrameBuffer();

    /// <summary> Инициализация объекта </summary>
    public H264Depacketizer5()
    {
        // Создаём менеджер-распределитель памяти
        MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16L * 1024 * 1024, 512 * 1024);

        Frames = new RawFrame[512];
    }

    /// <summary>Разбить буфер на NAL unit'ы по стартовым кодам</summary>
    public static System.Collections.Generic.List<byte[]> SplitNalUnits(byte[] rawBytes)
    {
        byte[] jfif = new byte[] { 0x00, 0x00, 0x01 };
        System.Collections.Generic.List<byte[]> jpegFrames = new System.Collections.Generic.List<byte[]>(4);

        if (rawBytes == null || jfif == null || (rawBytes.Length < 1 || jfif.Length < 1))
            return jpegFrames;

        int pos = DataVerify.IndexOfSequence(rawBytes, jfif, 0, rawBytes.Length);
        while (pos >= 0)
        {
            if (pos + jfif.Length > rawBytes.Length)
                break;

            int sos = DataVerify.IndexOfSequence(rawBytes, jfif, pos + jfif.Length, rawBytes.Length - pos - jfif.Length);
            if (sos > 0)
            {
                // найден следующий стартовый код
                byte[] singleFrame = new byte[sos - pos + 1];
                singleFrame[0] = 0x00;
                System.Buffer.BlockCopy(rawBytes, pos, singleFrame, 1, singleFrame.Length - 1);
                jpegFrames.Add(singleFrame);
            }
            else
            {
                // взять весь остаток буфера
                byte[] tailFrame = new byte[rawBytes.Length - pos + 1];
                tailFrame[0] = 0x00;
                System.Buffer.BlockCopy(rawBytes, pos, tailFrame, 1, tailFrame.Length - 1);
                jpegFrames.Add(tailFrame);
            }
            pos = sos;
        }

        return jpegFrames;
    }

    /// <summary> Вызывается при начале очетредного запроса </summary>
    public void Reset()
    {
        AwaitingKeyFrame = true;
        spsBytes = null;
        ppsBytes = null;

        SpecInitData = null;
        frameBufferIn.SpecInitData = null;
        frameBufferIn.NalSegments.Clear();
        frameBufferIn.NALsliceType = -1;
        Parser = new SliceHeaderParser();
    }

    /// <summary>Вернуть NALsliceType</summary>
    protected int GetNalUnitType(byte[] rawData, int i)
    {
        return (rawData[i] & 0x1F);
    }

    /// <summary>Строит SpecInit (Порядок имеет значение: если Sps придет после Pps - получим ошибку метода)</summary>
    void BuildInitDecodePrefix()
    {
        byte[] newSpecInitData = new byte[spsBytes.Length + ppsBytes.Length];

        Buffer.BlockCopy(spsBytes, 0, newSpecInitData, 0, spsBytes.Length);
        Buffer.BlockCopy(ppsBytes, 0, newSpecInitData, spsBytes.Length, ppsBytes.Length);

        // Проверим, что в буффере находится именно SPS и PPS
        if (ChangeDetector.SetNewRawFrame(newSpecInitData) == 0)
        {
            SpecInitData = newSpecInitData;
            frameBufferIn.SpecInitData = SpecInitData;
            Parser.SetNewRawFrame(SpecInitData);
        }
    }

    /// <summary>
    /// Обработать следующий кадр из накопленных в буффере.
    /// ВАЖНО: сейчас не возвращается кадр, а он генерится по событию FrameReceived
    /// </summary>
    protected void EmitFrame(FrameBuffer frameBuffer, Guid frameSID, ref long vwFrameNum)
    {
        if (frameBuffer.NALsliceType == -1)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }
        if (frameBuffer.SpecInitData == null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }
        H264_FrameTypes nalFrameType = SliceHeaderParser.ToFrameType(frameBuffer.NALsliceType);
        int frameSize = 0;
        // Для Keyframe добавим перед количеством байт SpecInit
        if (nalFrameType == H264_FrameTypes.I)
            frameSize += frameBuffer.SpecInitData.Length;

        foreach (DataVerify.NalSegment nextNALU in frameBuffer.NalSegments)
            frameSize += nextNALU.count;

        byte[] @frameRaw = new byte[frameSize];

        int offset = 0;
        // Для Keyframe добавим перед количеством байт SpecInit
        if (nalFrameType == H264_FrameTypes.I)
        {
            Buffer.BlockCopy(frameBuffer.SpecInitData, 0, @frameRaw, offset, frameBuffer.SpecInitData.Length);
            offset += frameBuffer.SpecInitData.Length;
        }

        foreach (DataVerify.NalSegment nt in frameBuffer.NalSegments)
        {
            Buffer.BlockCopy(nt.source, nt.start, @frameRaw, offset, nt.count);
            offset += nt.count;
        }

        RawH264Frame frame = null;
        switch (nalFrameType)
        {
            case H264_FrameTypes.P:
                if (!AwaitingKeyFrame)
                {
                    RawH264PFrame rh264Pframe = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(@frameRaw));
                    frame = ProcessingFrameP(rh264Pframe);
                }
                break;
            case H264_FrameTypes.I:
                RawH264IFrame rh264Iframe = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(@frameRaw));
                frame = PrepareIFrame(rh264Iframe);
                AwaitingKeyFrame = false;
                break;
            case H264_FrameTypes.B:
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }

        if (frame != null)
        {
            FrameReceived(frame);
        }
    }


    /// <summary>Разобрать пары Sps/Pps проверить новые значения (пары пакетов с последующими парами пакетов)</summary>
    public void ProcessNalUnit(byte[] rawData, int offset, int count, bool flushFrame, System.Guid frameSID, 
        ref long vwFrameNum)
    {
        // проверить частные случаи перед началом
        if (rawData == null || count < 5 || (rawData.Length - offset) < count)
            return;

        // обнулить состояние
        headerSize = 0;
        // 1 a) Если пакет Sequence Header (0x67H + 0x68H) Sps/Pps (в любом порядке) накопливаем в памяти
        addStartBytes = false;
        
        int NALsliceType = GetNalUnitType(rawData, offset + 4);

        // 1 б) При обнаружении новый Sps/Pps пара делаем проверку соответствия формата: и равенство Sps и Pps полей с из спецификацией
        if (NALsliceType == 7 /*Sps*/ || NALsliceType == 8 /*Pps*/)
        {
            bool bSpecInitDataUpdated = false;
            if (NALsliceType == 7 && !DataVerify.RegionEquals(spsBytes, 0, spsBytes == null ? 0 : spsBytes.Length, rawData, offset, count))
            {
                spsBytes = new byte[count];
                Array.Copy(rawData, offset, spsBytes, 0, count);
                bSpecInitDataUpdated = true;
            }
            else if (NALsliceType == 8 && !DataVerify.RegionEquals(ppsBytes, 0, ppsBytes == null ? 0 : ppsBytes.Length, rawData, offset, count))
            {
                ppsBytes = new byte[count];
                Array.Copy(rawData, offset, ppsBytes, 0, count);
                bSpecInitDataUpdated = true;
            }
            // проверить не собрались ли уже sps+pps пары
            if (bSpecInitDataUpdated && spsBytes != null && ppsBytes != null && spsBytes.Length > 0 && ppsBytes.Length > 0)
            {
                if (SpecInitData == null)
                {
                    // 1 а) Только при первом обнаружении Sps/Pps пары в сформировать SpecInit
                    BuildInitDecodePrefix();
                }
                else
                {
                    // 1 б) При обнаружении новый Sps/Pps пары делаем проверку соответствия формата: и равенство Sps и Pps полей с из спецификацией
                    BuildInitDecodePrefix();
                }
            }
            return;
        }


        // 1 а) Если пакет содержит Iframe или Pframe - добавить информацию пакета в конец буфера frameBuffer
        if (!Parser.CheckPrefix() && NALsliceType != 24 && NALsliceType != 25)
            return;


        if (NALsliceType == 0x05 /*Iframe*/ || NALsliceType == 0x01 /*Pframe*/)
        {
            Parser.UpdateNALsliceType(rawData, offset + 4, ref frameBufferIn.NALsliceType, ref localImb);
            headerSize = 0;
        }
        else if (NALsliceType == 6 /*SEI*/)
            return;
        else if (
            (NALsliceType == 0 /*Unknown*/ ||
            NALsliceType == 2 /*data partition A NAL unit*/ ||
            NALsliceType == 3 /*data partition B NAL unit*/ ||
            NALsliceType == 4 /*data partition C NAL unit*/ ||
            (NALsliceType >= 9 && NALsliceType <= 23) /*reserved*/))
        {
            Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + NALsliceType);
            return;
        }
        // попался FU-A пакет (фрагмент непрерывно следующий за заголовком)
        else if (NALsliceType == 28)
        {
            if (rawData.Length - offset < 6)
                return;
            if ((rawData[offset + 5] & 0x80) == 0x80)
            {
                Parser.UpdateNALsliceType(rawData, offset + 5, ref frameBufferIn.NALsliceType, ref localImb);
                headerSize = 5;
                rawData[offset + 5] = (byte)((rawData[offset + 4] & 0xE0) + (rawData[offset + 5] & 0x1F));
                addStartBytes = true;
            }
            else if ((rawData[offset + 5] & 0x40) == 0x40)
                headerSize = 6;
            else 
                headerSize = 6;
        }//aggregation header
        else if (NALsliceType == 24)
        {
            int pos = offset + 5; // порядок заголовка: Type(1)+NALlu1(Size(2)+RAW(xx))+NALlu2(Size(2)+RAW(xx))+...
            while (pos + 2 <= offset + count)
            {
                ushort jsnt = (ushort)((rawData[1 + pos] << 0) + (rawData[0 + pos] << 8));
                pos = pos + 2;
                if (jsnt > offset + count - pos)
                    break;

                byte[] singleNal = new byte[(int)jsnt + 4];
                singleNal[3] = 0x01;
                Buffer.BlockCopy(rawData, pos, singleNal, 4, jsnt);
                ProcessNalUnit(singleNal, 0, singleNal.Length, flushFrame && pos + jsnt >= offset + count, frameSID, ref vwFrameNum);
                pos = pos + jsnt;
            }
            return;
        }// FU-B
        else if (NALsliceType == 29)
        {
            if (rawData.Length - offset < 8)
                return;
            if ((rawData[offset + 5] & 0x80) == 0x80)
            {
                Parser.UpdateNALsliceType(rawData, offset + 7, ref frameBufferIn.NALsliceType, ref localImb);
                rawData[offset + 7] = (byte)((rawData[offset + 4] & 0xE0) + (rawData[offset + 5] & 0x1F));
                addStartBytes = true;
                headerSize = 7;
            }
            else if ((rawData[offset + 5] & 0x40) == 0x40)
                headerSize = 8;
            else
                headerSize = 8;

        }
        // STAP-B NAL unit
        else if (NALsliceType == 25)
        {
            int pos = offset + 7; // порядок заголовка: Type(1)+DON(2)+NALlu1(Size(2)+RAW(xx))+NALlu2(Size(2)+RAW(xx))+...
            while (pos + 2 <= offset + count)
            {
                ushort jsnt = (ushort)((rawData[1 + pos] << 0) + (rawData[0 + pos] << 8));
                pos = pos + 2;
                if (jsnt > offset + count - pos)
                    break;

                byte[] singleNal = new byte[(int)jsnt + 4];
                singleNal[3] = 0x01;
                Buffer.BlockCopy(rawData, pos, singleNal, 4, jsnt);
                ProcessNalUnit(singleNal, 0, singleNal.Length, flushFrame && pos + jsnt >= offset + count, frameSID, ref vwFrameNum);
                pos = pos + jsnt;
            }
            return;
        }

        // 1 б) Если пакет содержит Iframe или Pframe - добавить информацию пакета в конец буфера frameBuffer
        if (addStartBytes)
            frameBufferIn.NalSegments.Add(new DataVerify.NalSegment(new byte[] { 0x00, 0x00, 0x00, 0x01 }, 0, 4));
        frameBufferIn.NalSegments.Add(new DataVerify.NalSegment(rawData, offset + headerSize, count - headerSize));
        
        lastImb = localImb;

        // 1 в) При обнаружении конца кадра - инкапсулируем кадр с количеством FrameBuffer-а sps+pps+...packets и переотправляем на выход (а - iframe/pframe, б - sps+pps).
        if (flushFrame)
        {
            EmitFrame(frameBufferIn, frameSID, ref vwFrameNum);

            frameBufferIn.NalSegments.Clear();
        }
    }

    public void FlushFrame(System.Guid frameSID, ref long vwFrameNum)
    {
        if (frameBufferIn.NalSegments.Count < 1 || frameBufferIn.SpecInitData == null)
            return;

        EmitFrame(frameBufferIn, frameSID, ref vwFrameNum);

        frameBufferIn.NalSegments.Clear();
    }
    

    //<regionProcessingFrame>
    /// <summary>
    /// <para>Место, где можно вставить код обработки полученного фрейма</para>
    /// </summary>
    /// <param name="b">Фрейм сформированный после обработки nal-unit</param>
    protected RawH264IFrame PrepareIFrame(RawH264IFrame b)
    {
        GovFrameCount = 0;
        b.SpecInitData = SpecInitData;
        return b;
    }

    /// <summary>
    /// <para>Место, где можно вставить код обработки полученного фрейма</para>
    /// </summary>
    /// <param name="b">Фрейм сформированный после обработки nal-unit</param>
    protected RawH264PFrame ProcessingFrameP(RawH264PFrame b)
    {
        if (++GovFrameCount > CameraSettings.MaxGovSize)
            throw new ApplicationException(
                "Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        return b;
    }
    //</regionProcessingFrame>

    /// <summary>
    /// <para>Buffer dedicated to store the NAL units of a frame together with the SPS/PPS data.</para>
    /// </summary>
    public class FrameBuffer
    {
        /// <summary>
        /// <para>Buffer dedicated to store the SPS/PPS data NAL unit.</para>
        /// </summary>
        public byte[] SpecInitData;
        /// <summary>
        /// <para>Use this list to store the NAL unit data of the video data frame.</para>
        /// </summary>
        public List<DataVerify.NalSegment> NalSegments = new List<DataVerify.NalSegment>();
        /// <summary>
        /// <para>NAL slice type of the frame, -1 if not known yet</para>
        /// </summary>
        public int NALsliceType = -1;

        public FrameBuffer()
        {
        }

        public FrameBuffer(byte[] b)
        {
            SpecInitData = b;
        }
    }

    public delegate void FrameReceivedHandler(RawH264Frame frame);
}
