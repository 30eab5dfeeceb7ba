using System.Collections.Generic;
using Gardalor;
using Gardalor.ClientServer.Rtsp.Utils;

/// <summary>
/// Packs one JPEG picture into RTP packets as RFC 2435 lays them out (payload type 26, as JpegTrackDescription
/// announces): each packet starts with the 8-byte JPEG header (type-specific 0, fragment offset, type, Q, width/8,
/// height/8), followed by the restart marker header when the picture has restart intervals, and in the first packet
/// by the quantization tables when Q is 128 or more; then comes the next stretch of the picture's scan data. The last
/// packet carries the marker bit. A receiver rebuilds the JPEG headers with the standard Huffman tables, so a picture
/// that is not a baseline 4:2:2 or 4:2:0 YCbCr picture coded with those tables throws RtspHuffmanCoeffsException
/// (the frame receiver then re-encodes the stream's frames with MjpegTranscoder).
/// </summary>
internal static class MjpegPacketizer
{
    private const byte JpegPayloadType = 26;
    private const int JpegHeaderLength = 8;
    private const int RestartHeaderLength = 4;
    private const int QuantizationHeaderLength = 4;

    public static ReferencedEnumerable<RtpPacket> Packetize(IBytesMemoryManager memoryManager, IReferencedBytes jpeg,
        ref ushort sequenceNumber, uint timestamp, uint ssrc, int q, int mtu = 1440)
    {
        var picture = JpegPicture.Parse(jpeg);

        var type = picture.Type;
        if (picture.RestartInterval > 0)
            type |= 64;

        byte[] quantizationTables = null;
        if (q >= 128)
            quantizationTables = picture.QuantizationTables;

        using (var packets = new ReferencedList<RtpPacket>())
        {
            var offset = 0;
            do
            {
                var headerLength = JpegHeaderLength;
                if (picture.RestartInterval > 0)
                    headerLength += RestartHeaderLength;
                if (offset == 0 && quantizationTables != null)
                    headerLength += QuantizationHeaderLength + quantizationTables.Length - 1;

                var size = System.Math.Min(mtu - headerLength, picture.ScanLength - offset);
                using (var payload = memoryManager.CreateReferencedBytes(headerLength + size))
                {
                    var i = 0;
                    payload[i++] = 0;
                    payload[i++] = (byte)(offset >> 16);
                    payload[i++] = (byte)(offset >> 8);
                    payload[i++] = (byte)offset;
                    payload[i++] = (byte)type;
                    payload[i++] = (byte)q;
                    payload[i++] = (byte)(picture.Width / 8);
                    payload[i++] = (byte)(picture.Height / 8);

                    if (picture.RestartInterval > 0)
                    {
                        // F and L set, restart count 0x3FFF: the packet's data is not aligned on restart intervals.
                        payload[i++] = (byte)(picture.RestartInterval >> 8);
                        payload[i++] = (byte)picture.RestartInterval;
                        payload[i++] = 0xFF;
                        payload[i++] = 0xFF;
                    }

                    if (offset == 0 && quantizationTables != null)
                    {
                        // quantizationTables[0] holds the precision bits, the tables follow it.
                        payload[i++] = 0;
                        payload[i++] = quantizationTables[0];
                        payload[i++] = (byte)((quantizationTables.Length - 1) >> 8);
                        payload[i++] = (byte)(quantizationTables.Length - 1);
                        System.Buffer.BlockCopy(quantizationTables, 1, payload.Buffer, payload.Offset + i, quantizationTables.Length - 1);
                        i += quantizationTables.Length - 1;
                    }

                    System.Buffer.BlockCopy(jpeg.Buffer, jpeg.Offset + picture.ScanOffset + offset, payload.Buffer, payload.Offset + i, size);

                    var isLast = offset + size >= picture.ScanLength;
                    using (var packet = new RtpPacket(JpegPayloadType, isLast, sequenceNumber, timestamp, ssrc, payload))
                        packets.Add(packet);
                    ++sequenceNumber;
                    offset += size;
                }
            }
            while (offset < picture.ScanLength);

            return packets.CreateReferencedListCopy();
        }
    }

    private class JpegPicture
    {
        public int Type;
        public int Width;
        public int Height;
        public int RestartInterval;
        public int ScanOffset;
        public int ScanLength;
        public byte[] QuantizationTables;

        public static JpegPicture Parse(IReferencedBytes jpeg)
        {
            var data = jpeg.Buffer;
            var start = jpeg.Offset;
            var end = jpeg.Offset + jpeg.Length;
            if (jpeg.Length < 4 || data[start] != 0xFF || data[start + 1] != 0xD8)
                throw new RtspHuffmanCoeffsException("Not a JPEG picture.");

            var picture = new JpegPicture();
            var tables = new Dictionary<int, byte[]>();
            var precisions = new Dictionary<int, bool>();
            int[] componentTables = null;
            var position = start + 2;
            while (position + 4 <= end)
            {
                if (data[position] != 0xFF)
                    throw new RtspHuffmanCoeffsException("Broken JPEG marker.");
                var marker = data[position + 1];
                if (marker == 0xFF)
                {
                    position++;
                    continue;
                }

                var length = (data[position + 2] << 8) | data[position + 3];
                var segment = position + 4;
                var segmentEnd = position + 2 + length;
                if (length < 2 || segmentEnd > end)
                    throw new RtspHuffmanCoeffsException("Broken JPEG segment.");

                switch (marker)
                {
                    case 0xDB:
                        for (var p = segment; p < segmentEnd;)
                        {
                            var is16Bit = (data[p] >> 4) != 0;
                            var size = is16Bit ? 128 : 64;
                            var table = new byte[size];
                            System.Buffer.BlockCopy(data, p + 1, table, 0, size);
                            tables[data[p] & 0x0F] = table;
                            precisions[data[p] & 0x0F] = is16Bit;
                            p += 1 + size;
                        }
                        break;
                    case 0xC4:
                        for (var p = segment; p < segmentEnd;)
                            p = CheckStandardHuffmanTable(data, p);
                        break;
                    case 0xC0:
                    case 0xC1:
                        componentTables = ReadFrame(data, segment, picture);
                        break;
                    case 0xDD:
                        picture.RestartInterval = (data[segment] << 8) | data[segment + 1];
                        break;
                    case 0xDA:
                        if (componentTables == null)
                            throw new RtspHuffmanCoeffsException("JPEG scan before the frame header.");
                        picture.ScanOffset = segmentEnd - start;
                        var scanEnd = end;
                        if (data[end - 2] == 0xFF && data[end - 1] == 0xD9)
                            scanEnd -= 2;
                        picture.ScanLength = scanEnd - segmentEnd;
                        picture.QuantizationTables = JoinTables(tables, precisions, componentTables);
                        return picture;
                    default:
                        if (marker >= 0xC2 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                            throw new RtspHuffmanCoeffsException("Not a baseline JPEG picture.");
                        break;
                }

                position = segmentEnd;
            }

            throw new RtspHuffmanCoeffsException("JPEG picture without scan.");
        }

        /// <summary>
        /// Reads width, height and components; gives the quantization table ids of luma and chroma.
        /// </summary>
        private static int[] ReadFrame(byte[] data, int segment, JpegPicture picture)
        {
            picture.Height = (data[segment + 1] << 8) | data[segment + 2];
            picture.Width = (data[segment + 3] << 8) | data[segment + 4];
            var components = data[segment + 5];
            if (components != 3 || picture.Width > 2040 || picture.Height > 2040)
                throw new RtspHuffmanCoeffsException("JPEG picture layout not supported by RFC 2435.");

            var luma = data[segment + 7];
            if (luma == 0x21)
                picture.Type = 0;
            else if (luma == 0x22)
                picture.Type = 1;
            else
                throw new RtspHuffmanCoeffsException("JPEG sampling not supported by RFC 2435.");

            if (data[segment + 10] != 0x11 || data[segment + 13] != 0x11 || data[segment + 11] != data[segment + 14])
                throw new RtspHuffmanCoeffsException("JPEG sampling not supported by RFC 2435.");

            return new int[] { data[segment + 8], data[segment + 11] };
        }

        private static byte[] JoinTables(Dictionary<int, byte[]> tables, Dictionary<int, bool> precisions, int[] componentTables)
        {
            byte[] luma, chroma;
            if (!tables.TryGetValue(componentTables[0], out luma) || !tables.TryGetValue(componentTables[1], out chroma))
                throw new RtspHuffmanCoeffsException("JPEG quantization table missing.");

            var result = new byte[1 + luma.Length + chroma.Length];
            result[0] = (byte)((precisions[componentTables[0]] ? 1 : 0) | (precisions[componentTables[1]] ? 2 : 0));
            System.Buffer.BlockCopy(luma, 0, result, 1, luma.Length);
            System.Buffer.BlockCopy(chroma, 0, result, 1 + luma.Length, chroma.Length);
            return result;
        }

        private static int CheckStandardHuffmanTable(byte[] data, int position)
        {
            var tableClass = data[position] >> 4;
            var tableId = data[position] & 0x0F;
            if (tableId > 1)
                throw new RtspHuffmanCoeffsException("Not a standard JPEG Huffman table.");

            var bits = tableClass == 0
                ? (tableId == 0 ? DcLuminanceBits : DcChrominanceBits)
                : (tableId == 0 ? AcLuminanceBits : AcChrominanceBits);
            var values = tableClass == 0
                ? (tableId == 0 ? DcLuminanceValues : DcChrominanceValues)
                : (tableId == 0 ? AcLuminanceValues : AcChrominanceValues);

            var count = 0;
            for (var i = 0; i < 16; i++)
            {
                if (data[position + 1 + i] != bits[i])
                    throw new RtspHuffmanCoeffsException("Not a standard JPEG Huffman table.");
                count += bits[i];
            }

            for (var i = 0; i < count; i++)
            {
                if (data[position + 17 + i] != values[i])
                    throw new RtspHuffmanCoeffsException("Not a standard JPEG Huffman table.");
            }

            return position + 17 + count;
        }
    }

    // The Huffman tables of the JPEG standard (ITU T.81, Annex K.3), which RFC 2435 receivers use.
    private static readonly byte[] DcLuminanceBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
    private static readonly byte[] DcLuminanceValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
    private static readonly byte[] DcChrominanceBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
    private static readonly byte[] DcChrominanceValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
    private static readonly byte[] AcLuminanceBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
    private static readonly byte[] AcLuminanceValues =
    {
        0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07,
        0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0,
        0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
        0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49,
        0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69,
        0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
        0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7,
        0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5,
        0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
        0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
        0xf9, 0xfa
    };
    private static readonly byte[] AcChrominanceBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
    private static readonly byte[] AcChrominanceValues =
    {
        0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71,
        0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91, 0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0,
        0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
        0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48,
        0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68,
        0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
        0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5,
        0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3,
        0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
        0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
        0xf9, 0xfa
    };
}
