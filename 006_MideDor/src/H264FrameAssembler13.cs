using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Parsing.ContentLevel.H264;
using System;
using System.Collections.Generic;

public class H264FrameAssembler13
{

    #region Public/private\protected fields, constructors

    protected IBytesMemoryManager MemoryManager;
    /// <summary>
    /// SendFrame calls this delegate synchronously and without a null check, so a handler must be
    /// assigned before any frame can complete.
    /// </summary>
    public FrameReadyHandler FrameReady;
    public delegate void FrameReadyHandler(RawH264Frame frame);

    /// <summary>
    /// Stays null until a joined SPS+PPS pair parses successfully in UpdateSpecInitData, and only
    /// such a pair ever replaces it.
    /// </summary>
    protected byte[] SpecInitData; //SPS/PPS
    protected RawFrame[] RawFrames;

    protected long StartTimestamp = 0, SlowFrameCount = 0, PreviousFrameTime = 0, GovFrameCount = 0;

    #endregion

    #region Private fields        

    private int lastFrameNumber;
    private int sliceType;

    //PPS SPS у ip камер приходят по отдельности иногда
    //мы их склеиваем
    private byte[] sps;
    /// <summary>
    /// Each copy keeps the whole unit as received, including its 4 leading start-code bytes, so
    /// joining them yields data with start codes.
    /// </summary>
    private byte[] pps;

    protected bool WaitingForKeyFrame = true;

    /// <summary>
    /// Used to parse slice headers; until it holds parameter sets, AddNalUnit drops everything
    /// except SPS, PPS and STAP-A/B packets, which may carry them.
    /// </summary>
    protected SliceHeaderParser ParameterSets = new SliceHeaderParser();
    /// <summary>
    /// Validates a candidate SPS+PPS pair before it is accepted, so a pair that fails to parse
    /// leaves ParameterSets as it was.
    /// </summary>
    protected readonly SliceHeaderParser SpsPpsChecker = new SliceHeaderParser();
    /// <summary>
    /// Only NalSegments is cleared after each send, so the same object and its SliceType carry over
    /// to the next frame until a new slice header sets it.
    /// </summary>
    private FrameBuffer currentFrame = new FrameBuffer();

    //Работа с фреймами NALU
    private int nalHeaderOffset;
    /// <summary>
    /// True only on a fragment start, where a separate 00 00 00 01 segment must go before the
    /// rebuilt header.
    /// </summary>
    private bool insertStartCode;
    private int frameNumber = 0;

    #endregion
    public H264FrameAssembler13()
    {
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 0x80000);
        RawFrames = new RawFrame[512];
    }

    public void Reset()
    {
        WaitingForKeyFrame = true;
        sps = null;
        pps = null;
        SpecInitData = null;
        currentFrame = new FrameBuffer();
        ParameterSets = new SliceHeaderParser();
    }

    /// <summary>
    /// Разделение байтового массива на массивы, содержащие отдельные NAL-юниты
    /// </summary>
    /// <param name="inputBytes">Массив, содержащий несколько NAL-юнитов</param>
    /// <returns>Список массивов NAL-юнитов</returns>
    public static List<byte[]> SplitNalUnits(byte[] inputBytes)
    {
        // Each piece runs from one 00 00 01 up to the next one or the end, with one zero byte
        // added in front; for example 00 00 01 67 AA becomes 00 00 00 01 67 AA, the 4-byte
        // start-code layout AddNalUnit expects.
        byte[] divider = new byte[] { 0, 0, 1 };

        List<byte[]> spliteArrays = new List<byte[]>(4);

        if (inputBytes == null || divider == null || inputBytes.Length < 1 || divider.Length < 1)
        {
            return spliteArrays;
        }

        int start = ByteSearch.IndexOf2(inputBytes, divider, 0, inputBytes.Length);
        while (start >= 0)
        {
            if (start + divider.Length > inputBytes.Length)
            {
                break;
            }

            int next = ByteSearch.IndexOf2(inputBytes, divider, start + divider.Length, inputBytes.Length - start - divider.Length);
            if (next > 0)
            {
                var inputSpliteBytes = new byte[next - start + 1];
                inputSpliteBytes[0] = 0;//Для совместимости с алгоритмами разделения фреймов (отделения PPS, SPS, IFrame) на входе порция данных должна начинаться с разделителя START SEQUENCE
                Buffer.BlockCopy(inputBytes, start, inputSpliteBytes, 1, inputSpliteBytes.Length - 1);
                spliteArrays.Add(inputSpliteBytes);
            }
            else
            {
                var inputSpliteBytes = new byte[inputBytes.Length - start + 1];
                inputSpliteBytes[0] = 0;//Для совместимости с алгоритмами разделения фреймов (отделения PPS, SPS, IFrame) на входе порция данных должна начинаться с разделителя START SEQUENCE
                Buffer.BlockCopy(inputBytes, start, inputSpliteBytes, 1, inputSpliteBytes.Length - 1);
                spliteArrays.Add(inputSpliteBytes);
            }

            start = next;
        }

        return spliteArrays;
    }

    #region Protected methods

    /// <summary>
    /// Тип NAL-юнита
    /// </summary>
    protected int GetNalType(byte[] data, int offset)
    {
        // The low five bits of the H.264 NAL header byte are nal_unit_type; for example 0x65 & 31
        // = 5, an IDR slice.
        return data[offset] & 31;
    }

    /// <summary>
    /// Склейка всех NAL и отправка фрейма
    /// </summary>     
    protected void SendFrame(FrameBuffer buffer, Guid channelId, ref long frameTime)
    {
        // An early return sends nothing, and callers still clear the pending segments afterwards,
        // so that data is lost.
        if (buffer.SliceType == -1)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }

        if (buffer.SpecInitData == null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }

        H264_FrameTypes frameType = SliceHeaderParser.ToFrameType(buffer.SliceType);//Определяем тип кадра по типу NAL-a

        int length = 0;
        if (frameType == H264_FrameTypes.I)
        {
            length += buffer.SpecInitData.Length;
        }

        foreach (ByteSearch.ByteSegment segment in buffer.NalSegments)
        {
            length += segment.Count;
        }

        byte[] bytes = null;
        {
            bytes = new byte[length];
        }
        {
            int ipos = 0;

            if (frameType == H264_FrameTypes.I)
            {
                Buffer.BlockCopy(buffer.SpecInitData, 0, bytes, ipos, buffer.SpecInitData.Length);
                ipos += buffer.SpecInitData.Length;
            }

            foreach (ByteSearch.ByteSegment segment in buffer.NalSegments)
            {
                Buffer.BlockCopy(segment.Bytes, segment.Offset, bytes, ipos, segment.Count);
                ipos += segment.Count;
            }

            RawH264Frame rawFrame = null;
            // B frames and unknown types throw out of SendFrame to whoever called AddNalUnit or
            // Flush, and FrameReady is not raised.
            switch (frameType)
            {
                case H264_FrameTypes.P:
                    if (!WaitingForKeyFrame)
                    {
                        RawH264PFrame rawH264PFrame = new RawH264PFrame(MemoryManager.CreateReferencedBytesFrom(bytes));
                        rawFrame = BuildPFrame(rawH264PFrame);
                    }
                    break;

                case H264_FrameTypes.I:
                    RawH264IFrame rawH264IFrame = new RawH264IFrame(MemoryManager.CreateReferencedBytesFrom(bytes));
                    rawFrame = BuildIFrame(rawH264IFrame);
                    WaitingForKeyFrame = false;
                    break;

                case H264_FrameTypes.B:
                    throw new Exception("Неверный тип КАДРА : тип кадра = B");

                default:
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
            }

            if (rawFrame != null)
            {
                FrameReady(rawFrame);
            }
        }
    }
    #endregion///Protected methods

    #region Private methods

    /// <summary>
    /// Склейка SPS и PPS в данные инициализации
    /// </summary>
    private void UpdateSpecInitData()
    {
        // SPS comes first and PPS second. If the checker returns anything but 0, the previous init
        // data and parameter sets stay in use.
        byte[] specInitData = new byte[sps.Length + pps.Length];
        Buffer.BlockCopy(sps, 0, specInitData, 0, sps.Length);
        Buffer.BlockCopy(pps, 0, specInitData, sps.Length, pps.Length);
        if (SpsPpsChecker.ParseParameterSets(specInitData) == 0)
        {
            SpecInitData = specInitData;
            currentFrame.SpecInitData = SpecInitData;
            ParameterSets.ParseParameterSets(SpecInitData);
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Склейка NAL'ов
    /// </summary>
    public void AddNalUnit(byte[] data, int offset, int length, bool isFrameEnd, Guid channelId, ref long frameTime)
    {
        // Five bytes is the smallest unit read here: a 4-byte start code plus the NAL header byte.
        if (data == null || length < 5 || data.Length - offset < length)
        {
            return;
        }

        this.nalHeaderOffset = 0;
        this.insertStartCode = false;

        // The header is read at offset+4 because every unit is expected to begin with a 4-byte
        // start code.
        int nalType = GetNalType(data, offset + 4);//NAL Type

        //H264 NAL unit docs: http://www.itu.int/rec/T-REC-H.264-201906-I
        if (nalType == 7 || nalType == 8) //SPS and PPS must not be a part of GOP 
        {
            // The flag is set only when the unit differs from the stored copy, so a repeated
            // identical SPS or PPS does not trigger reparsing.
            bool flag = false;
            if (nalType == 7)
            {
                if (!ByteSearch.RangeEquals(this.sps, 0, this.sps == null ? 0 : this.sps.Length, data, offset, length))
                {
                    this.sps = new byte[length];
                    Array.Copy(data, offset, this.sps, 0, length);
                    flag = true;
                }
            }
            else if (!ByteSearch.RangeEquals(this.pps, 0, this.pps == null ? 0 : this.pps.Length, data, offset, length))
            {
                this.pps = new byte[length];
                Array.Copy(data, offset, this.pps, 0, length);
                flag = true;
            }

            if (flag && this.sps != null && this.pps != null && this.sps.Length != 0 && this.pps.Length != 0)//SPS/PPS
            {
                if (this.SpecInitData == null)//ОПРЕДЕЛЯЕМ ЕСТЬ ЛИ В ПОТОКЕ SPS и PPS
                {
                    this.UpdateSpecInitData();
                }
                else
                {
                    this.UpdateSpecInitData();//SPS/PPS изменились, запишем их как новые
                }
            }
            return;
        }
        else//Не SPS/PPS
        {
            if (!this.ParameterSets.IsInitialized() && nalType != 24 && nalType != 25)
            {
                return;
            }

            if (nalType == 5 || nalType == 1)//Срез IDR или обычный срез
            {
                this.nalHeaderOffset = 0;
                // Parsing the slice header sets currentFrame.SliceType and frameNumber, which
                // SendFrame later uses to pick the frame type.
                this.ParameterSets.ParseSliceHeader(data, offset + 4, ref currentFrame.SliceType, ref this.frameNumber);
            }
            else
            {
                if (nalType == 6)//SEI
                {
                    return;
                }
                // Types 26, 27, 30 and 31 are not caught here or below, so they are appended as
                // plain segments with their start code.
                if (nalType == 0 || nalType == 2 || (nalType >= 9 && nalType <= 23) || nalType == 3 || nalType == 4)//Тут прилетела какая то фигня
                {
                    Logger.Log("H.264 Предупреждение: пришел NalUnit с типом = " + nalType);
                    return;
                }
            }
        }

        // Byte offset+4 is the FU indicator and offset+5 the FU header, whose bit 128 marks the
        // first fragment and bit 64 the last.
        if (nalType == 28)//FU-A
        {
            if (length < 6)
            {
                return;
            }

            if ((data[offset + 5] & 128) == 128)
            {//Fragment start
                ParameterSets.ParseSliceHeader(data, offset + 5, ref currentFrame.SliceType, ref this.frameNumber);
                nalHeaderOffset = 5;
                // The FU header is overwritten in the caller's array with the rebuilt NAL header:
                // the indicator's top three bits plus the fragment's type bits, e.g. 0x7C and 0x85
                // give 0x60 | 0x05 = 0x65.
                data[offset + 5] = (byte)((uint)(data[offset + 4] & 224 | data[offset + 5] & 31));
                insertStartCode = true;
            }
            else if ((data[offset + 5] & 64) == 64)//Fragment end
            {
                // Later fragments skip the start code, indicator and FU header, appending only
                // payload; the frame is sent only when the caller passes isFrameEnd.
                nalHeaderOffset = 6;
            }
            else//Fragment continue
            {
                nalHeaderOffset = 6;
            }
        }
        else if (nalType == 24)
        { //Stap-A
            // After the STAP-A header byte, each unit has a 2-byte big-endian size (bytes 00 1A
            // mean 26). The loop stops when fewer than 2 bytes remain or a size runs past the
            // packet.
            int pos = offset + 5;
            while (offset + length - pos >= 2)
            {
                ushort unitSize = (ushort)(data[pos + 1] | data[pos] << 8);
                pos += 2;
                if (unitSize > offset + length - pos)
                {
                    break;
                }

                // Each unit is given a 4-byte start code 00 00 00 01 so the recursive call sees
                // the same layout as a single NAL packet; the packet's isFrameEnd is applied
                // once, after all units have been added.
                byte[] unit = new byte[unitSize + 4];
                unit[3] = 1;
                Buffer.BlockCopy(data, pos, unit, 4, (int)unitSize);
                AddNalUnit(unit, 0, unit.Length, false, channelId, ref frameTime);
                pos += unitSize;
            }
            // A STAP carrying only SPS and PPS adds no segments, so nothing is sent for it.
            if (isFrameEnd && currentFrame.NalSegments.Count > 0)
            {
                SendFrame(currentFrame, channelId, ref frameTime);
                currentFrame.NalSegments.Clear();
            }
            return;
        }
        else if (nalType == 29)//Fu-B
        {
            // Eight bytes covers the start code, indicator, FU header and the 2-byte decoding
            // order number.
            if (length < 8)
            {
                return;
            }

            if ((data[offset + 5] & 128) == 128)
            {
                // Unlike FU-A, the rebuilt header is written over the last byte of the
                // decoding order number, and the segment starts there.
                data[offset + 7] = (byte)((uint)(data[offset + 4] & 224 | data[offset + 5] & 31));
                ParameterSets.ParseSliceHeader(data, offset + 7, ref this.currentFrame.SliceType, ref frameNumber);
                insertStartCode = true;
                nalHeaderOffset = 7;
            }
            else if ((data[offset + 5] & 64) == 64)//END
            {
                nalHeaderOffset = 8;
            }
            else//CONTINUE
            {
                nalHeaderOffset = 8;
            }
        }
        else if (nalType == 25)//Stap-B
        {
            // STAP-B sizes start after a 2-byte decoding order number. Only the unit that reaches
            // the packet's end receives isFrameEnd, so the frame is sent from inside that
            // recursive call.
            int pos = offset + 7;
            while (offset + length - pos >= 2)
            {
                ushort unitSize = (ushort)(data[pos + 1] | data[pos] << 8);
                pos += 2;
                if (unitSize > offset + length - pos)
                {
                    break;
                }

                byte[] unit = new byte[unitSize + 4];
                unit[3] = 1;
                Buffer.BlockCopy(data, pos, unit, 4, (int)unitSize);
                AddNalUnit(unit, 0, unit.Length, isFrameEnd && pos + unitSize >= offset + length, channelId, ref frameTime);
                pos += unitSize;
            }
            return;
        }

        if (insertStartCode)
        {
            this.currentFrame.NalSegments.Add(new ByteSearch.ByteSegment(new byte[4] { 0, 0, 0, 1 }, 0, 4));
        }

        // The segment points into the caller's array by offset and count, so that array must stay
        // unchanged until the frame is sent.
        this.currentFrame.NalSegments.Add(new ByteSearch.ByteSegment(data, offset + this.nalHeaderOffset, length - this.nalHeaderOffset));
        lastFrameNumber = this.frameNumber;
        if (isFrameEnd)
        {
            SendFrame(currentFrame, channelId, ref frameTime);
            currentFrame.NalSegments.Clear();
        }
    }

    /// <summary>
    /// Sends whatever is pending without waiting for a frame-end flag, but does nothing when no
    /// segments are pending or no init data has been accepted.
    /// </summary>
    public void Flush(Guid channelId, ref long frameTime)
    {
        if (currentFrame.NalSegments.Count < 1 || currentFrame.SpecInitData == null)
        {
            return;
        }

        SendFrame(currentFrame, channelId, ref frameTime);
        currentFrame.NalSegments.Clear();
    }
    #endregion///Public methods

    #region Работа с NALU фреймами
    /// <summary>
    /// Сборка IFrame
    /// </summary>
    protected RawH264IFrame BuildIFrame(RawH264IFrame frame)
    {
        GovFrameCount = 0;
        // The init data attached is whatever is current when the frame is sent.
        frame.SpecInitData = SpecInitData;
        return frame;
    }

    /// <summary>
    /// Сборка PFrame
    /// </summary>        
    protected RawH264PFrame BuildPFrame(RawH264PFrame frame)
    {
        if (++GovFrameCount > CameraSettings.MaxGovSize)
        {
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }
        return frame;
    }

    public class FrameBuffer
    {
        public byte[] SpecInitData;//SPS\PPS
        public List<ByteSearch.ByteSegment> NalSegments = new List<ByteSearch.ByteSegment>();
        /// <summary>
        /// -1 means no slice header has been parsed yet, and SendFrame refuses to send in that
        /// state.
        /// </summary>
        public int SliceType = -1;//NALsliceType

        public FrameBuffer()
        {
        }

        public FrameBuffer(byte[] specInitData)
        {
            SpecInitData = specInitData;
        }
    }
    #endregion


}
