using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class H264Assembler
{
    protected IBytesMemoryManager memoryManager;
    protected byte[] _specInitData;
    protected RawFrame[] RawFrameBuffer;
    protected long StartTimestamp;
    protected long TimestampBase;
    protected long LastTimestamp;
    protected long GovCounter;

    /// <summary>
    /// Splits a buffer at each 00 00 01 start code into pieces that each begin with 00 00 00 01.
    /// Bytes before the first start code are dropped, and null or empty input gives an empty list.
    /// Example: 00 00 01 65 AA 00 00 01 41 BB yields 00 00 00 01 65 AA and 00 00 00 01 41 BB. A
    /// four-byte start code is matched at its last three bytes, so its leading zero stays at the
    /// end of the piece before it.
    /// </summary>
    public static List<byte[]> SplitBytes(byte[] b)
    {
        byte[] pattern = new byte[] { 0x00, 0x00, 0x01 };

        List<byte[]> ad = new List<byte[]>(4);

        if (b == null || pattern == null || b.Length < 1 || pattern.Length < 1)
        {
            return ad;
        }
        int posStart, posEnd;

        posStart = ByteSearch.IndexOfSequence(b, pattern, 0, b.Length);

        while (posStart >= 0)
        {
            if ((posStart + pattern.Length) > b.Length)
            {
                break;
            }
            posEnd = ByteSearch.IndexOfSequence(b, pattern, (posStart + pattern.Length), b.Length - posStart - pattern.Length);

            // When a later start code is found, the piece stops just before it; otherwise the
            // piece runs to the end of the buffer, and the negative result then ends the loop
            // through posStart.
            if (posEnd > 0)
            {
                // The extra byte holds the leading zero that turns the three-byte start code into
                // a four-byte one.
                byte[] tmpB = new byte[posEnd - posStart + 1];
                tmpB[0] = 0x00;
                Buffer.BlockCopy(b, posStart, tmpB, 1, tmpB.Length - 1);
                ad.Add(tmpB);
            }
            else
            {
                byte[] tmpB = new byte[b.Length - posStart + 1];
                tmpB[0] = 0x00;
                Buffer.BlockCopy(b, posStart, tmpB, 1, tmpB.Length - 1);
                ad.Add(tmpB);
            }

            posStart = posEnd;
        }
        return ad;
    }

    protected bool WaitingForKeyFrame = true;

    /// <summary>
    /// SliceParser reads slice headers of incoming slices. SpecInitParser only checks candidate
    /// SPS+PPS data, so SliceParser is given new parameter sets only after that check succeeds.
    /// </summary>
    protected SliceHeaderParser SliceParser = new SliceHeaderParser();
    protected SliceHeaderParser SpecInitParser = new SliceHeaderParser();

    #region class Все о буферизации полученного кадра
    /// <summary>
    /// Класс буфер собранного кадра
    /// </summary>
    public class FrameBuffer
    {
        /// <summary>
        /// Данные инициализации потока (SPS и PPS)
        /// </summary>
        public byte[] _specInitData;
        /// <summary>
        /// Массив массивов байт данных кадра
        /// </summary>
        public List<ByteSearch.NalSegment> Segments = new List<ByteSearch.NalSegment>();
        /// <summary>
        /// Последний тип заголовка кадра
        /// </summary>
        public int _NALsliceType = -1;
        public FrameBuffer()
        {

        }
        public FrameBuffer(byte[] sid)
        {
            this._specInitData = sid;
        }
    }
    #endregion

    public delegate void Event_Handler(RawH264Frame _frame);

    /// <summary>
    /// One buffer shared by all calls: segments build up over many _Run_Decoding calls until
    /// blockDone or FlushFrameBuffer turns them into a frame.
    /// </summary>
    private FrameBuffer _frameBuffer = new FrameBuffer();

    /// <summary>
    /// Each is stored with the four-byte start code in front of it, because the copy starts at the
    /// call's offset.
    /// </summary>
    private byte[] _specInitSPS;
    private byte[] _specInitPPS;
    public Event_Handler FrameReady;

    /// <summary>
    /// Bytes skipped from offset when a packet is appended: 0 for a whole NAL with its start code,
    /// 5 or 7 for the first FU-A or FU-B fragment (the payload begins at the rebuilt NAL header),
    /// and 6 or 8 for later fragments.
    /// </summary>
    private int _offsetFromNALbegining, _lastAddedFrameNALsliceType;
    private int _NALsliceType;
    private int _specType;

    /// <summary>
    /// Set only for the first fragment of an FU-A or FU-B, whose payload has no start code, so a
    /// separate 00 00 00 01 segment is added before it.
    /// </summary>
    private bool _RTP_use_common_header = false;

    public H264Assembler()
    {
        this.memoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16 * 1024 * 1024, 512 * 1024);
        this.RawFrameBuffer = new RawFrame[512];
    }

    public void Stop()
    {
        this.WaitingForKeyFrame = true;

        this._specInitSPS = null;
        this._specInitPPS = null;
        this._specInitData = null;
        this.SliceParser = new SliceHeaderParser();
        this._frameBuffer.Segments.Clear();
        this._frameBuffer._specInitData = null;
    }

    /// <summary>
    /// The low five bits of a NAL header byte are its nal_unit_type; for example 0x65 gives 5 (IDR
    /// slice) and 0x67 gives 7 (SPS).
    /// </summary>
    protected int _GetNALTypeFromFrameHeader(byte[] hdrBuffer, int offs)
    {
        return ((int)hdrBuffer[offs] & 31);
    }

    /// <summary>
    /// Joins the stored SPS and PPS, start codes included and SPS first, into one block. Only if
    /// SpecInitParser accepts it does it become the spec data of the assembler and the frame buffer
    /// and go to SliceParser; otherwise the earlier spec data stays in use. The caller must make
    /// sure both parts are non-null.
    /// </summary>
    private void _makeAndCheckIFrameSpecData()
    {
        byte[] specInitData = new byte[this._specInitSPS.Length + this._specInitPPS.Length];

        Buffer.BlockCopy(this._specInitSPS, 0, specInitData, 0, this._specInitSPS.Length);
        Buffer.BlockCopy(this._specInitPPS, 0, specInitData, this._specInitSPS.Length, this._specInitPPS.Length);

        //проверяем, можно ли будет потом найти в нем frame_num
        if (this.SpecInitParser.ValidateSPS(specInitData) == 0)
        {
            this._specInitData = specInitData;
            this._frameBuffer._specInitData = this._specInitData;

            this.SliceParser.ValidateSPS(this._specInitData);
        }
    }

    /// <summary>
    /// Обработка и буферизация полученного кадра
    /// </summary>
    /// <param name="frameBuffer">Буфер кадра</param>
    /// <param name="cameraGuid">GUID камеры</param>
    /// <param name="number">Номер кадра</param>
    protected void _handleFrameBuffer(FrameBuffer frameBuffer, Guid cameraGuid, ref long number)
    {
        if (frameBuffer._NALsliceType == -1)
        {
            Logger.Log("frameBuffer.NALsliceType == -1");
            return;
        }
        if (frameBuffer._specInitData == null)
        {
            Logger.Log("frameBuffer.SpecInitData == null");
            return;
        }

        H264_FrameTypes ft = SliceHeaderParser.ToFrameType(frameBuffer._NALsliceType);
        int frameSize = 0;
        if (ft == H264_FrameTypes.I)
        {
            frameSize += frameBuffer._specInitData.Length;
        }
        foreach (ByteSearch.NalSegment ad in frameBuffer.Segments)
        {
            frameSize += ad.count;
        }

        byte[] frameData = null;
        frameData = new byte[frameSize];

        int indx = 0;
        if (ft == H264_FrameTypes.I)
        {
            Buffer.BlockCopy(frameBuffer._specInitData, 0, frameData, indx, frameBuffer._specInitData.Length);
            indx += frameBuffer._specInitData.Length;
        }
        foreach (ByteSearch.NalSegment ad in frameBuffer.Segments)
        {
            Buffer.BlockCopy(ad.buffer, ad.offset, frameData, indx, ad.count);
            indx += ad.count;
        }

        RawH264Frame frame = null;
        switch (ft)
        {
            case H264_FrameTypes.P:
                if (!this.WaitingForKeyFrame)
                {
                    var pframe = new RawH264PFrame(this.memoryManager.CreateReferencedBytesFrom(frameData));
                    frame = this._smotrette_gov_PFrame(pframe);
                }
                break;
            case H264_FrameTypes.I:
                var iframe = new RawH264IFrame(this.memoryManager.CreateReferencedBytesFrom(frameData));
                frame = this._smotrette_gov_IFrame(iframe);
                this.WaitingForKeyFrame = false;
                break;
            case H264_FrameTypes.B:
                // B frames are not supported; the exception propagates out of the decoding call.
                throw new Exception("Неверный тип КАДРА : тип кадра = B");
            default:
                throw new Exception("Неверный тип КАДРА (кадр не является I, P, B)");
        }
        if (frame != null)
        {
            // FrameReady must be assigned before the first frame is finished; invoking a null
            // delegate throws NullReferenceException.
            this.FrameReady(frame);
        }
    }

    public void _Run_Decoding(byte[] buffer, int offset, int length, bool blockDone, Guid cameraGuid, ref long number)
    {
        // The NAL header is read at offset+4 behind the four-byte start code, so at least five
        // bytes are needed.
        if (buffer == null || length < 5 || (buffer.Length - offset) < length)
        {
            return;
        }

        // These fields keep values from earlier and recursive calls, so each packet starts from a
        // whole NAL without an extra start code.
        this._offsetFromNALbegining = 0;
        this._RTP_use_common_header = false;

        int type = this._GetNALTypeFromFrameHeader(buffer, offset + 4);
        if (type == 7 || type == 8)
        {
            bool rd = false;
            if (type == 7)
            {
                // The stored SPS is replaced by a copy only when ByteSearch.RegionEquals reports
                // that it differs from the incoming one, so repeated identical SPS do not rebuild
                // the spec data.
                if (!ByteSearch.RegionEquals(this._specInitSPS, 0, this._specInitSPS == null ? 0 : this._specInitSPS.Length, buffer, offset, length))
                {
                    this._specInitSPS = new byte[length];
                    Array.Copy(buffer, offset, this._specInitSPS, 0, length);
                    rd = true;
                }
            }
            else
            {
                if (!ByteSearch.RegionEquals(this._specInitPPS, 0, this._specInitPPS == null ? 0 : this._specInitPPS.Length, buffer, offset, length))
                {
                    this._specInitPPS = new byte[length];
                    Array.Copy(buffer, offset, this._specInitPPS, 0, length);
                    rd = true;
                }
            }
            // Spec data is rebuilt only after a change, and only once both parts exist.
            if (rd && this._specInitSPS != null && this._specInitPPS != null && this._specInitSPS.Length > 0 && this._specInitPPS.Length > 0)
            {
                if (this._specInitData == null)
                {
                    this._makeAndCheckIFrameSpecData();
                }
                else
                {
                    this._makeAndCheckIFrameSpecData();
                }
            }
            return;
        }
        if (!this.SliceParser.CheckNeedRead())
        {
            return;
        }

        int first_mb_in_slice = 1;
        // Types 5 (IDR slice) and 1 (non-IDR slice) carry a slice header right after the start
        // code; the parser writes the slice type into the frame buffer.
        if (type == 5 || type == 1)
        {
            first_mb_in_slice = this.SliceParser.ReadFrameNumberReturnFirstMb(buffer, offset + 4, ref this._frameBuffer._NALsliceType, ref this._specType);
            this._offsetFromNALbegining = 0;
        }
        else
        {
            switch (type)
            {
                case 6:
                    return;
                case 0:
                case 2:
                case 3:
                case 4:
                    return;
                default:
                    if (type >= 9 && type <= 23)
                    {
                        return;
                    }
                    break;
            }
            // Any type not handled below (26, 27, 30, 31) falls through and is appended whole,
            // start code included.
            if (type == 28)
            {
                if ((buffer.Length - offset) < 6)
                {
                    return;
                }
                // 128 is the start bit and 64 the end bit of the FU header. End and middle
                // fragments are handled the same way: the frame is closed by blockDone, not by the
                // end bit.
                if ((buffer[offset + 5] & 128) == 128) // Начало пакета
                {
                    first_mb_in_slice = this.SliceParser.ReadFrameNumberReturnFirstMb(buffer, offset + 5, ref this._frameBuffer._NALsliceType, ref this._specType);
                    this._offsetFromNALbegining = 5;
                    // Rebuilds the NAL header from the indicator's top three bits (224) and the FU
                    // header's type bits (31). Example: indicator 0x7C and FU header 0x85 give
                    // 0x60 + 5 = 0x65.
                    buffer[offset + 5] = (byte)((buffer[offset + 4] & 224) + (buffer[offset + 5] & 31));
                    this._RTP_use_common_header = true;
                }
                else if ((buffer[offset + 5] & 64) == 64) // Конец пакета
                {
                    this._offsetFromNALbegining = 6;
                }
                else // Середина
                {
                    this._offsetFromNALbegining = 6;
                }
            }
            else if (type == 24)
            {
                // Each aggregated unit has a two-byte big-endian size in front of it; for example,
                // 01 2C means 300 bytes. Parsing stops at a size that runs past the packet.
                int position = offset + 5;
                while ((position + 1) < (offset + length))
                {
                    ushort unitSize = (ushort)(buffer[position + 1] | (buffer[position + 0] << 8));
                    position += 2;

                    if (unitSize > (offset + length - position))
                        break;

                    // A new array starts zeroed, so setting byte 3 gives the 00 00 00 01 prefix
                    // that the recursive call expects.
                    byte[] nalUnit = new byte[unitSize + 4];
                    nalUnit[3] = 0x01;

                    Buffer.BlockCopy(buffer, position, nalUnit, 4, unitSize);
                    // blockDone is passed to every unit, so when it is true the frame buffer is
                    // finished and cleared after each contained slice.
                    this._Run_Decoding(nalUnit, 0, nalUnit.Length, blockDone, cameraGuid, ref number);

                    position += unitSize;
                }
                return;
            }
            else if (type == 29)
            {
                if ((buffer.Length - offset) < 8)
                {
                    return;
                }
                if ((buffer[offset + 5] & 128) == 128) // Начало пакета
                {
                    // FU-B has a 2-byte DON after the FU header, so the rebuilt NAL header goes at
                    // offset+7, over the second DON byte, and payload starts there; other fragments skip 8 bytes.
                    buffer[offset + 7] = (byte)((buffer[offset + 4] & 224) + (buffer[offset + 5] & 31));
                    first_mb_in_slice = this.SliceParser.ReadFrameNumberReturnFirstMb(buffer, offset + 7, ref this._frameBuffer._NALsliceType, ref this._specType);
                    this._RTP_use_common_header = true;
                    this._offsetFromNALbegining = 7;
                }
                else if ((buffer[offset + 5] & 64) == 64) // Конец пакета
                {
                    this._offsetFromNALbegining = 8;
                }
                else // Середина
                {
                    this._offsetFromNALbegining = 8;
                }
            }
            else if (type == 25)
            {
                // STAP-B puts a two-byte DON after the NAL header, so the first unit size starts
                // at offset+7.
                int position = offset + 7;
                while ((position + 1) < (offset + length))
                {
                    ushort unitSize = (ushort)(buffer[position + 1] | (buffer[position + 0] << 8));
                    position += 2;

                    if (unitSize > (offset + length - position))
                        break;

                    byte[] nalUnit = new byte[unitSize + 4];
                    nalUnit[3] = 0x01;

                    Buffer.BlockCopy(buffer, position, nalUnit, 4, unitSize);
                    this._Run_Decoding(nalUnit, 0, nalUnit.Length, blockDone, cameraGuid, ref number);

                    position += unitSize;
                }
                return;
            }
        }

        if (this._RTP_use_common_header)
        {
            this._frameBuffer.Segments.Add(new ByteSearch.NalSegment(new byte[] { 0x00, 0x00, 0x00, 0x01 }, 0, 4));
        }
        this._frameBuffer.Segments.Add(new ByteSearch.NalSegment(buffer, offset + this._offsetFromNALbegining, length - this._offsetFromNALbegining));
        this._lastAddedFrameNALsliceType = this._specType;

        // The finally clears the segments even when handling throws (B frame, unknown type, GOV
        // limit), so the next frame does not start with stale data.
        if (blockDone)
        {
            try
            {
                this._handleFrameBuffer(this._frameBuffer, cameraGuid, ref number);
            }
            finally
            {
                this._frameBuffer.Segments.Clear();
            }
        }
    }

    /// <summary>
    /// Finishes a pending frame without waiting for blockDone, but only when segments exist and
    /// spec data is known.
    /// </summary>
    public void FlushFrameBuffer(Guid cameraGuid, ref long number)
    {
        if (this._frameBuffer.Segments.Count < 1 || this._frameBuffer._specInitData == null)
        {
            return;
        }
        this._handleFrameBuffer(this._frameBuffer, cameraGuid, ref number);
        this._frameBuffer.Segments.Clear();
    }

    /// <summary>
    /// Проверка и подготовка I кадра
    /// </summary>
    /// <param name="frame">Кадр</param>
    /// <returns>Готовый кадр</returns>
    protected RawH264IFrame _smotrette_gov_IFrame(RawH264IFrame frame)
    {
        this.GovCounter = 0;
        frame.SpecInitData = this._specInitData;
        return frame;
    }

    /// <summary>
    /// Проверка и подготовка P кадра
    /// </summary>
    /// <param name="frame">Кадр</param>
    /// <returns>Готовый кадр</returns>
    protected RawH264PFrame _smotrette_gov_PFrame(RawH264PFrame frame)
    {
        ++this.GovCounter;
        // More consecutive P frames than CameraSettings.MaxGovSize raises an error so the camera's
        // keyframe interval can be reduced; the counter is not reset, so every further P frame
        // also throws until an IDR arrives.
        if (this.GovCounter > CameraSettings.MaxGovSize)
        {
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }
        return frame;
    }
}
