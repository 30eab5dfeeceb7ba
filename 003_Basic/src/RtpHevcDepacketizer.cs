using System;
using System.Collections.Generic;
using Basic.Data;

internal class RtpHevcDepacketizer
{
    #region Public

    /// <summary>
    /// Splits an aggregation packet into data chunks, one per NAL unit
    /// </summary>
    /// <param name="bytes">Byte array with frame data</param>
    /// <param name="dataStart">Index of data start</param>
    /// <param name="dataLength">Frame data length</param>
    /// <param name="nal_size_length">Nalu size length</param>
    /// <returns>List of byte data chunks</returns>
    public List<ByteDataChunk> ParseAggregatedUnits(
        byte[] bytes, int dataStart, int dataLength, int nal_size_length)
    {
        _chunks.Clear();

        var dataLimit = dataStart + dataLength;
        dataStart += 2;

        while (dataStart < dataLimit) {
            if (dataLimit - dataStart < 2) {
                throw new PacketFormatException("Truncated NAL unit size in RTP/HEVC aggregation packet");
            }

            int nalSize = RtcpPacketType.BigEndian.GetUInt16FromBytes(bytes, dataStart);
            dataStart += 2; // nalu size is 16-bit value

            if (nalSize > dataLimit - dataStart) {
                throw new PacketFormatException("NAL unit size exceeds RTP/HEVC aggregation packet length");
            }

            _chunks.Add(new ByteDataChunk(bytes, dataStart, nalSize));

            dataStart += nalSize;
        }

        return _chunks;
    }

    /// <summary>
    /// Converts packages in fragmentation unit packet type to data chunks
    /// </summary>
    /// <param name="bytes">Byte array with frame data</param>
    /// <param name="dataStart">Index of data start</param>
    /// <param name="dataLength">Frame data length</param>
    /// <param name="nal_size_length">Nalu size length</param>
    /// <returns>List of byte data chunks</returns>
    public List<ByteDataChunk> ParseFragmentationUnit(
        byte[] bytes, int dataStart, int dataLength, int nal_size_length)
    {
        _chunks.Clear();

        // RFC 7798: 4.4. Fragmentation Units (FUs)
        // https://tools.ietf.org/html/rfc7798#section-4.4

        if (dataLength < 3) {
            throw new PacketFormatException("Truncated RTP/HEVC fragmentation unit");
        }

        byte fuBits = bytes[dataStart + 2];
        bool startBit = (fuBits >> 7) != 0;
        bool endBit = ((fuBits >> 6) & 0x01) != 0;
        byte fuType = (byte)(fuBits & 0x3F); // 6 bits in total

        if (dataLength <= 0) {
            throw new ArgumentOutOfRangeException();
        }

        if (startBit && endBit) {
            throw new PacketFormatException("Illegal combination of S and E bit in RTP/HEVC packet");
        }

        var index = dataStart + nal_size_length + 1;
        var length = dataLength - nal_size_length - 1;

        if (length < 2) {
            throw new PacketFormatException("Truncated RTP/HEVC fragmentation unit");
        }

        if (startBit) { // start of fragmented packet
            _waitingForStart = false;
            _assembler.Clear();

            // 2 bytes of NAULH
            var naulh = new byte[2];
            Buffer.BlockCopy(bytes, dataStart, naulh, 0, 2);

            // change to corresponding HEVC NALU
            bytes[index] = (byte)(fuType << 1);
            bytes[index + 1] = naulh[1];

            _assembler.Append(bytes, index, length);

            return _chunks;
        }
        else if (!_waitingForStart) {
            _assembler.Append(bytes, index + 2, length - 2);
            if (endBit) {
                _chunks.Add(_assembler.GetChunk());
                _waitingForStart = true;
            }
            return _chunks;
        }

        return _chunks;
    }

    /// <summary>
    /// Converts a PACI packet to the NAL unit it carries: its header takes the type from the PACI's cType field,
    /// the header extension (PHES) is skipped
    /// </summary>
    /// <param name="bytes">Byte array with frame data</param>
    /// <param name="dataStart">Index of data start</param>
    /// <param name="dataLength">Frame data length</param>
    /// <returns>List of byte data chunks</returns>
    public List<ByteDataChunk> ParseReservedPacket(byte[] bytes, int dataStart, int dataLength)
    {
        _chunks.Clear();

        // RFC 7798: 4.4.4. PACI Packets
        // PayloadHdr (2 bytes), A|cType (1 byte), PHSsize|F0|F1|F2|Y (1 byte), PHES (PHSsize bytes), payload
        if (dataLength < 4) {
            throw new PacketFormatException("Truncated RTP/HEVC PACI packet");
        }

        byte cType = (byte)(bytes[dataStart + 2] & 0x3F);
        int phsSize = bytes[dataStart + 3] >> 3;
        var index = dataStart + 4 + phsSize - 2;
        if (index + 2 > dataStart + dataLength) {
            throw new PacketFormatException("PACI header extension exceeds RTP/HEVC packet length");
        }

        byte layerAndTid = bytes[dataStart + 1];
        bytes[index] = (byte)((bytes[dataStart] & 0x81) | (cType << 1));
        bytes[index + 1] = layerAndTid;

        _chunks.Add(new ByteDataChunk(bytes, index, dataStart + dataLength - index));
        return _chunks;
    }

    /// <summary>
    /// Resets the fragmentation state and the assembling buffer
    /// </summary>
    public void ResetState()
    {
        _waitingForStart = true; // wait for the next start fragment
        _assembler.Clear(); // reset packet assembler
    }

    #endregion Public

    #region Internal vars

    private readonly List<ByteDataChunk> _chunks =
        new List<ByteDataChunk>();

    private readonly ByteStreamBuffer _assembler =
        new ByteStreamBuffer(10);

    private bool _waitingForStart = true;

    #endregion Internal vars
}
