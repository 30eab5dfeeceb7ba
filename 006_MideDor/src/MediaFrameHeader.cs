/*
 * Parses one media frame block. It skips a 12-byte version/type area and checks that a 24-byte
 * frame header follows it. It then validates the channel, frame size and type codes against video
 * or audio rules. When valid, it decodes a UTC timestamp and moves the payload window past the
 * header. When invalid, PayloadOffset and PayloadLength skip only the first 12 bytes, and
 * MediaKind and CodecType keep their defaults.
 */
using System;

using MideDor.DevCon.CALLEVEL.NVR.NVR_0840.Video;

public class MediaFrameHeader {

    private const int HeaderSize = 24;
    private const int IVersionTypeSize = 12;

    private readonly bool fCorrect;
    private readonly int fPayloadDataStart;
    private readonly int fPayloadDataLength;

    private int frameSize;

    private readonly DateTime timestamp;

    private Ltv_0840_MediaType ltv_mediaType;

    private Byte cameraFrameType;

    public Boolean IsCorrect {
        get { return fCorrect; }
    }

    public int PayloadOffset {
        get { return fPayloadDataStart; }
    }

    public int PayloadLength {
        get { return fPayloadDataLength; }
    }

    public int FrameSize { get { return frameSize; } }

    public DateTime Timestamp {
        get { return timestamp; }
    }

    public Ltv_0840_MediaType MediaKind {
        get { return ltv_mediaType; }
    }

    public Byte CodecType {
        get { return cameraFrameType; }
    }

    public MediaFrameHeader(Byte[] buffer, int beginOfset, int length, int channel) {
        // These must be set before IsCorrectFrame runs, because it reads fields relative to
        // fPayloadDataStart.
        fPayloadDataStart = beginOfset + IVersionTypeSize;
        fPayloadDataLength = length - IVersionTypeSize;

        // The && order matters: the buffer is indexed only after the bounds check passes.
        fCorrect = HasFullHeader(buffer, beginOfset, length) && IsCorrectFrame(buffer, channel);
        if (fCorrect) {
            Byte frameType = buffer[fPayloadDataStart + 9];

            // Seconds since the Unix epoch, stored little-endian at bytes 12 to 15 of the frame
            // header.
            Int32 time = (Int32)(buffer[fPayloadDataStart + 12] | (buffer[fPayloadDataStart + 13] << 8) | (buffer[fPayloadDataStart + 14] << 16) | (buffer[fPayloadDataStart + 15] << 24));

            timestamp = TimeConverter.FromUnixTime((Int64)(time), DateTimeKind.Utc);
            // Byte 9 adds 5 ms per unit, so a value of 3 shifts the time by 15 ms.
            timestamp = timestamp.AddMilliseconds(5 * frameType);

            // For a 100-byte block at offset 0, the payload starts at 36 with a length of 64.
            fPayloadDataStart += HeaderSize;
            fPayloadDataLength -= HeaderSize;
        }

    }


    /// <summary>
    /// The block must hold at least 12 + 24 = 36 bytes and must end within the buffer.
    /// </summary>
    private static Boolean HasFullHeader(Byte[] buffer, int beginOfset, int length) {
        return buffer != null
            && beginOfset >= 0
            && length >= IVersionTypeSize + HeaderSize
            && beginOfset <= buffer.Length - length;
    }

    /// <summary>
    /// Byte 0 must equal the low byte of the channel, and bytes 4 to 7 (little-endian) must give a
    /// positive size. A frame is video when byte 8 is 0 or an H264 I-frame and byte 1 is 1, 2, 6 or
    /// 7. It is audio when byte 8 is the audio type and byte 1 is 0 or 1. frameSize is stored even
    /// when the check fails.
    /// </summary>
    private Boolean IsCorrectFrame(Byte[] buffer, int channel) {
        Boolean res = false;

        frameSize = (buffer[fPayloadDataStart + 4] | (buffer[fPayloadDataStart + 5] << 8) | (buffer[fPayloadDataStart + 6] << 16) | (buffer[fPayloadDataStart + 7] << 24));

        if (((Byte)channel == buffer[fPayloadDataStart]) && (frameSize > 0)) {
            Ltv_0840_FrameType frameType = (Ltv_0840_FrameType)buffer[fPayloadDataStart + 8];
            Byte frameTypeVideo = buffer[fPayloadDataStart + 1];

            bool frameTypeVideoRight = (((Byte)frameType == 0x00) || (frameType == Ltv_0840_FrameType.H264_IFrame));
            bool frameTypeAudioRight = (frameType == Ltv_0840_FrameType.AudioFrame);

            bool videoCorrectMediaType = ((frameTypeVideo == 0x07) || (frameTypeVideo == 0x06) || (frameTypeVideo == 0x02) || (frameTypeVideo == 0x01));
            bool audioCorrectMediaType = ((frameTypeVideo == 0x01) || (frameTypeVideo == 0x00));

            if (frameTypeVideoRight && videoCorrectMediaType) {
                res = true;
                ltv_mediaType = Ltv_0840_MediaType.Video;
                cameraFrameType = frameTypeVideo;
            }
            else if (frameTypeAudioRight && audioCorrectMediaType) {
                res = true;
                ltv_mediaType = Ltv_0840_MediaType.Audio;
                cameraFrameType = frameTypeVideo;
            }
        }
        
        return res;
    }
}
