/// <summary>
/// Класс с информацией о фрейме
/// </summary>
public class NvrMediaFrame
{
    /// <summary>
    /// This is a block after the 12-byte frame header that holds the channel byte, encoding code,
    /// sequence number, frame type and time fields; the payload starts after it.
    /// </summary>
    private const int ExtendedHeaderSize = 24;

    private const int FrameHeaderOffset = 12;

    private readonly bool isValid;

    private readonly int payloadOffset;

    private readonly int payloadLength;

    private int sequenceNumber;

    private readonly System.DateTime timestamp;

    private MideDor.MimeNo.LTV.NVR.NVR_0840.Video.Ltv_0840_MediaType mediaType;

    private byte frameCode;

    /// <summary>
    /// Является ли видеофреймом или звуковым фрейм 
    /// </summary>
    public bool IsValid
    {
        get
        {
            return this.isValid;
        }
    }

    /// <summary>
    /// Смещение фрейма в массиве байтов
    /// </summary>
    public int PayloadOffset
    {
        get
        {
            return this.payloadOffset;
        }
    }

    /// <summary>
    /// Размер кадра
    /// </summary>
    public int PayloadLength
    {
        get
        {
            return this.payloadLength;
        }
    }

    public int SequenceNumber
    {
        get
        {
            return this.sequenceNumber;
        }
    }

    /// <summary>
    /// Время фрейма
    /// </summary>
    public System.DateTime Timestamp
    {
        get
        {
            return this.timestamp;
        }
    }

    public MideDor.MimeNo.LTV.NVR.NVR_0840.Video.Ltv_0840_MediaType MediaType
    {
        get
        {
            return mediaType;
        }
    }

    public byte FrameCode
    {
        get
        {
            return frameCode;
        }
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="b0">Массив байт</param>
    /// <param name="c">Смещение начала фрейма</param>
    /// <param name="e">Размер фрейма</param>
    /// <param name="f">Номер канала</param>
    public NvrMediaFrame(byte[] b0, int c, int e, int f)
    {
        // This skips a 12-byte header at the frame start: offset c = 100 and size e = 1000 give
        // 112 and 988 before validation.
        this.payloadOffset = c + FrameHeaderOffset;

        this.payloadLength = e - FrameHeaderOffset;

        // CheckFrame reads payloadOffset and payloadLength, so both are set first. It also fills
        // sequenceNumber, and on success mediaType and frameCode.
        this.isValid = this.CheckFrame(b0, f);

        if (isValid)
        {
            // Bytes 12–15 of the block form a little-endian count, which
            // TimeConverter.FromUnixTime reads as UTC.
            var iCounter = b0[payloadOffset + 12] + (b0[payloadOffset + 13] << 8) + (b0[payloadOffset + 14] << 16) + (b0[payloadOffset + 15] << 24);

            timestamp = TimeConverter.FromUnixTime(iCounter, System.DateTimeKind.Utc);

            // Byte 9 adds 5 ms steps: a value of 40 adds 200 ms.
            timestamp = timestamp.AddMilliseconds(5 * b0[payloadOffset + 9]);

            // A valid frame's payload starts after the 24-byte block, so 112 and 988 become 136
            // and 964. An invalid frame keeps the values from the 12-byte skip and a default
            // timestamp.
            payloadOffset += 24;

            payloadLength -= 24;
        }
    }

    private bool CheckFrame(byte[] b, int c)
    {
        var bTmp = false;

        // This rejects a block too short for the 24 bytes or running past the buffer. The long
        // cast stops offset plus length from wrapping past int.MaxValue.
        if (b == null || payloadOffset < 0 || payloadLength < ExtendedHeaderSize || (long)payloadOffset + payloadLength > b.Length)
        {
            return bTmp;
        }

        // These are little-endian bytes 4–7, and the value is kept even if the frame is rejected
        // later. A top byte of 0x80 or more makes it negative, which fails the check below.
        sequenceNumber = b[payloadOffset + 4] + (b[payloadOffset + 5] << 8) + (b[payloadOffset + 6] << 16) + (b[payloadOffset + 7] << 24);

        // Byte 0 must equal the low byte of the channel number, so channel 257 matches as 1.
        if ((((byte)c) == b[payloadOffset]) && (sequenceNumber > 0))
        {
            var frType = (MideDor.MimeNo.LTV.NVR.NVR_0840.Video.Ltv_0840_FrameType)b[payloadOffset + 8];

            var vencCode = b[payloadOffset + 1];

            var bIsVideoFrameUncompressed = (((byte)frType == 0) || (frType == MideDor.MimeNo.LTV.NVR.NVR_0840.Video.Ltv_0840_FrameType.H264_IFrame));

            var bIsAudioFrameUncompressed = (frType == MideDor.MimeNo.LTV.NVR.NVR_0840.Video.Ltv_0840_FrameType.AudioFrame);

            var bIsVideoEncodingOk = vencCode == 7 || vencCode == 6 || vencCode == 2 || vencCode == 1;

            var bIsAudioEncodingOk = vencCode == 1 || vencCode == 0;

            // Video needs frame type 0 or H264_IFrame with encoding code 1, 2, 6 or 7. Audio needs
            // AudioFrame with code 0 or 1. Any other pair leaves the frame invalid, with default
            // mediaType and frameCode.
            if (bIsVideoFrameUncompressed && bIsVideoEncodingOk)
            {
                bTmp = true;

                this.mediaType = MideDor.MimeNo.LTV.NVR.NVR_0840.Video.Ltv_0840_MediaType.Video;

                this.frameCode = vencCode;
            }
            else if (bIsAudioFrameUncompressed && bIsAudioEncodingOk)
            {
                bTmp = true;

                this.mediaType = MideDor.MimeNo.LTV.NVR.NVR_0840.Video.Ltv_0840_MediaType.Audio;

                this.frameCode = vencCode;
            }
        }

        return bTmp;
    }
}
