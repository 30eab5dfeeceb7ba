/*
 * Splits HEVC RTP payloads into NAL unit chunks. Aggregation packets hold several length-prefixed
 * units, while fragments are gathered in a buffer kept between calls until an end fragment
 * completes a unit. Both parse methods clear and return one shared list, so callers must use it
 * before the next call.
 */
using System;
using System.Collections.Generic;
using Basic.Data;
using Basic.Parsing.ContentLevel.HEVC;

internal class HevcRtpDepacketizer  {
    /// <summary>
    /// Skips the 2-byte payload header and the DONL field, then reads 16-bit big-endian sizes. With
    /// no DONL, bytes 00 03 at offset+2 give a 3-byte chunk at offset+4.
    /// </summary>
    public List<ByteDataChunk> ParseAggregationPacket(byte[] data, int offset, int length, int donlSize)
    {
        _chunks.Clear();
        int end = offset + length;
        offset += 2 + donlSize;
        while (offset < end) {
            if (end - offset < 2) {
                throw new HevcPacketException("Truncated NAL unit size in RTP/HEVC aggregation packet");
            }
            int size = ReferencedBytesFactory.BigEndian.ToUInt16(data, offset);
            offset += 2;
            if (size > end - offset) {
                throw new HevcPacketException("NAL unit size exceeds RTP/HEVC aggregation packet");
            }
            _chunks.Add(new ByteDataChunk(data, offset, size));
            offset += size;
            // With DONL present, one byte between units is skipped, but only when more data
            // follows.
            if (donlSize > 0 && offset < end) {
                offset += 1;
            }
        }
        return _chunks;
    }
    public List<ByteDataChunk> ParseFragmentationPacket(byte[] data, int offset, int length, int donlSize)
    {
        _chunks.Clear();
        // The FU header follows the 2-byte payload header: S is 0x80, E is 0x40, and the type is
        // the low six bits.
        byte fuHeader = data[offset + 2];
        bool isStart = (fuHeader & 128) != 0;
        bool isEnd = (fuHeader & 64) != 0;
        byte naluType = (byte)(fuHeader & 63);
        if (length <= 0) {
            throw new ArgumentOutOfRangeException();
        }
        if (isStart & isEnd) {
            throw new HevcPacketException("Illegal combination of S and E bit in RTP/HEVC packet");
        }
        int naluOffset = offset + donlSize + 1;
        int naluLength = length - donlSize - 1;
        if (isStart) {
            _waitingForStart = false;
            _fragmentBuffer.Reset();
            byte[] payloadHeader = new byte[2];
            // The payload header is copied first because the rebuilt header can overwrite it in
            // data, for example at offset+1 when donlSize is 0.
            Buffer.BlockCopy(data, offset, payloadHeader, 0, 2);
            // Rebuilds the NAL header in place, inside the caller's buffer.
            data[naluOffset] = (byte)(naluType << 1);
            data[naluOffset + 1] = payloadHeader[1];
            _fragmentBuffer.Write(data, naluOffset, naluLength);
            return _chunks;
        }
        // Fragments that arrive before a start fragment are dropped.
        if (_waitingForStart) {
            return _chunks;
        }
        _fragmentBuffer.Write(data, naluOffset + 2, naluLength - 2);
        if (isEnd) {
            _chunks.Add(_fragmentBuffer.TakeChunk());
            _waitingForStart = true;
        }
        return _chunks;
    }
    public void Reset()
    {
        _waitingForStart = true;
        _fragmentBuffer.Reset();
    }
    private readonly List<ByteDataChunk> _chunks = new List<ByteDataChunk>();
    private readonly ByteBuffer _fragmentBuffer = new ByteBuffer(10);
    private bool _waitingForStart = true;
}
internal class HevcPacketException : Exception {
    public HevcPacketException()
    {
    }
    public HevcPacketException(string message) : base(message)
    {
    }
}
/// <summary>
/// MapByte turns a header byte into its NAL type, and IsSignificant marks key-frame types.
/// </summary>
internal class HevcNaluParser : BufferSplitterBase {
    public HevcNaluParser() : base(65536U, 3, ByteSearchHelper.IndexOfUInt24, false)
    {
    }
    protected override int MapByte(int value)
    {
        return (int)NaluHeaderDecoder.GetNaluType(value);
    }
    protected override bool IsSignificant(int type)
    {
        return HevcNaluTypeExtensions.IsKeyFrameType((HevcNaluType)type);
    }
}
