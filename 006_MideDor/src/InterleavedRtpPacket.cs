/*
 * Reads the 4-byte interleaved prefix in front of an RTP packet on an RTSP connection. The two
 * length bytes are big-endian, and payloadEnd counts the prefix, so it marks where the packet ends
 * relative to its start.
 */
using System;

public class InterleavedRtpPacket {

    public readonly int headerWord;
    /// <summary>
    /// 36 is 0x24, the same value as the first byte of InterleavedPrefix.
    /// </summary>
    public readonly static int InterleavedMagic = 36;
    public readonly static byte[] InterleavedPrefix = new Byte[] { 0x24, 0x00 };

    public readonly byte[] dataChunk;

    public readonly static int shiftBegin = 4;

    public readonly static int DefaultChannel = 0;

    public readonly int payloadLength;

    public readonly int payloadEnd;

    public InterleavedRtpPacket(byte[] responceData, int beginIndex) {

        // Packs the first two prefix bytes little-endian, with byte 0 as the low byte.
        headerWord = responceData[beginIndex] | (responceData[beginIndex + 1] << 8);

        dataChunk = new Byte[InterleavedRtpPacket.InterleavedPrefix.Length];
        Buffer.BlockCopy(responceData, beginIndex, this.dataChunk, 0, InterleavedRtpPacket.InterleavedPrefix.Length);

        // For example, bytes 0x01 and 0x2C at offsets 2 and 3 give a length of 300 and a
        // payloadEnd of 304.
        payloadLength = responceData[beginIndex + 3] | (responceData[beginIndex + 2] << 8);
        payloadEnd = this.payloadLength + InterleavedRtpPacket.shiftBegin;
    }
}
