/*
 * Splits RTP H.264 aggregation and fragmentation payloads into NAL unit chunks. STAP and MTAP
 * payloads are cut in place using 16-bit big-endian size fields. For FU payloads the NAL header is
 * rebuilt from the FU indicator and FU header, and the fragments are joined in an accumulator
 * until the end bit. Each method clears and returns the same list, so its contents must be used
 * before the next call.
 */
using System.Collections.Generic;
using Basic.Data;
using ChecksumCalculator = ByteStreamBuffer;

internal class RtpPayloadUnpacker {
    /// <summary>
    /// Shared result list; its chunks point into the caller's buffer or into the accumulator.
    /// </summary>
    private readonly List<ByteDataChunk> _chunks = new List<ByteDataChunk>();
    private readonly ChecksumCalculator _fragmentAccumulator = new ChecksumCalculator(10);
    private readonly ByteDataChunk _singleChunk = new ByteDataChunk();
    /// <summary>
    /// True when no fragmented unit is open; middle and end fragments are ignored while it holds.
    /// </summary>
    private bool _skipFragments = true;

    public List<ByteDataChunk> UnpackStapPackets(byte[] b, int offset, int count, int donSize) {
        _chunks.Clear();
        int end = offset + count;
        // Skips the STAP header byte and, for STAP-B, the DON. Bytes 0x18, 0x00, 0x05 followed by
        // five bytes yield one chunk at offset+3 with length 5.
        offset += 1 + donSize;
        while (offset < end) {
            // A truncated size field or unit ends parsing; units already found are kept.
            if (end - offset < 2)
                break;
            int size = b[offset + 1] | b[offset] << 8;
            offset += 2;
            if (size > end - offset)
                break;
            _chunks.Add(new ByteDataChunk(b, offset, size));
            offset += size;
        }
        return _chunks;
    }

    public List<ByteDataChunk> UnpackMultiTimePackets(byte[] b, int offset, int count, int timestampOffsetSize) {
        _chunks.Clear();
        int end = offset + count;
        // Skips the header byte and the 16-bit base DON.
        offset += 3;
        while (offset < end) {
            if (end - offset < 3 + timestampOffsetSize)
                break;
            int size = b[offset + 1] | b[offset] << 8;
            // Jumps over the size, the one-byte DOND and the timestamp offset to reach the NAL
            // unit.
            offset += 3 + timestampOffsetSize;
            if (size > end - offset)
                break;
            _chunks.Add(new ByteDataChunk(b, offset, size));
            offset += size;
        }
        return _chunks;
    }

    public List<ByteDataChunk> UnpackFragmentationUnits(byte[] b, int offset, int count, int donSize, out bool isEnd) {
        _chunks.Clear();
        if (count < donSize + 2) {
            isEnd = false;
            return _chunks;
        }
        // Byte 0 is the FU indicator and byte 1 the FU header, with start (0x80) and end (0x40)
        // bits.
        byte fuHeader = b[offset + 1];
        bool isStart = (fuHeader & 0x80) != 0;
        isEnd = (fuHeader & 0x40) != 0;
        if (isStart) {
            _skipFragments = false;
            _fragmentAccumulator.Clear();
            // Rebuilds the NAL header from the indicator's F/NRI bits and the header's type,
            // writing it into the input buffer just before the payload so the unit starts there.
            b[offset + donSize + 1] = (byte)((b[offset] & 0xE0) + (b[offset + 1] & 0x1F));
            if (!isEnd) {
                _fragmentAccumulator.Append(b, offset + donSize + 1, count - donSize - 1);
            } else {
                _singleChunk.Buffer = b;
                _singleChunk.BeginOffset = offset + donSize + 1;
                _singleChunk.Length = count - donSize - 1;
                _chunks.Add(_singleChunk);
            }
            return _chunks;
        }
        if (_skipFragments) {
            return _chunks;
        }
        // Non-start fragments skip their 2-byte FU prefix and the DON before being appended.
        _fragmentAccumulator.Append(b, offset + donSize + 2, count - donSize - 2);
        if (isEnd) {
            _chunks.Add(_fragmentAccumulator.GetChunk());
            _skipFragments = true;
        }
        return _chunks;
    }

    public void Reset() {
        _skipFragments = true;
        _fragmentAccumulator.Clear();
    }
}
