using System;
using System.IO;
using Gardalor;
using Gardalor.Frames.Video;

/// <summary>
/// JPEG decoder of an RTP/JPEG stream (RFC 2435): joins the fragments of each picture and puts back the JPEG
/// headers (quantization and Huffman tables, frame and scan headers) the payload leaves out. A picture is
/// complete when the next one begins (fragment offset 0).
/// </summary>
public class FrameKinds
{
    /// <summary>Start of image marker.</summary>
    public static readonly byte[] JpegStartMarker = { 0xFF, 0xD8 };

    /// <summary>
    /// The picture an alarm-only channel (ModbusAlarmInputSubStream) sends about once a second so its stream
    /// still carries video: an 8x8 mid-grey baseline JPEG (one table of ones, one-code Huffman tables, one block).
    /// </summary>
    public static readonly byte[] MockMjpegPayload =
    {
        0xFF, 0xD8, 0xFF, 0xDB, 0x00, 0x43, 0x00, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01,
        0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01,
        0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0xFF,
        0xC0, 0x00, 0x0B, 0x08, 0x00, 0x08, 0x00, 0x08, 0x01, 0x01, 0x11, 0x00, 0xFF, 0xC4, 0x00, 0x14, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xFF, 0xC4, 0x00, 0x14, 0x10, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xFF, 0xDA, 0x00, 0x08, 0x01, 0x01, 0x00, 0x00, 0x3F, 0x00, 0x3F, 0xFF, 0xD9,
    };

    public static readonly byte[] EndMarker = { 0xFF, 0xD9 };

    // Quantization tables of JPEG Annex K in zigzag order, as RFC 2435 appendix A gives them.
    private static readonly int[] LumaQuantizer =
    {
        16, 11, 12, 14, 12, 10, 16, 14, 13, 14, 18, 17, 16, 19, 24, 40, 26, 24, 22, 22, 24, 49, 35, 37, 29, 40, 58,
        51, 61, 60, 57, 51, 56, 55, 64, 72, 92, 78, 64, 68, 87, 69, 55, 56, 80, 109, 81, 87, 95, 98, 103, 104, 103,
        62, 77, 113, 121, 112, 100, 120, 92, 101, 103, 99
    };

    private static readonly int[] ChromaQuantizer =
    {
        17, 18, 18, 24, 21, 24, 47, 26, 26, 47, 99, 66, 56, 66, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99,
        99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99,
        99, 99, 99, 99, 99, 99, 99, 99, 99, 99
    };

    // Huffman tables of JPEG Annex K (RFC 2435 appendix B): code lengths, then symbols.
    private static readonly byte[] LumDcCodeLens = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
    private static readonly byte[] LumDcSymbols = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
    private static readonly byte[] LumAcCodeLens = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
    private static readonly byte[] LumAcSymbols =
    {
        0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71,
        0x14, 0x32, 0x81, 0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72,
        0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28, 0x29, 0x2a, 0x34, 0x35, 0x36, 0x37,
        0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59,
        0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83,
        0x84, 0x85, 0x86, 0x87, 0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3,
        0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3,
        0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
        0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa
    };
    private static readonly byte[] ChmDcCodeLens = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
    private static readonly byte[] ChmDcSymbols = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
    private static readonly byte[] ChmAcCodeLens = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
    private static readonly byte[] ChmAcSymbols =
    {
        0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71, 0x13, 0x22,
        0x32, 0x81, 0x08, 0x14, 0x42, 0x91, 0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0, 0x15, 0x62, 0x72, 0xd1,
        0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26, 0x27, 0x28, 0x29, 0x2a, 0x35, 0x36,
        0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58,
        0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a,
        0x82, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a,
        0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba,
        0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
        0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa
    };

    private readonly IBytesMemoryManager _memoryManager;
    private readonly MemoryStream _scan = new MemoryStream();
    private byte[] _headers;
    private bool _collecting;

    /// <summary>Picture width; 0 takes it from the RTP/JPEG header.</summary>
    public int Width;

    /// <summary>Picture height; 0 takes it from the RTP/JPEG header.</summary>
    public int Height;

    /// <summary>Raised with each whole JPEG picture.</summary>
    public event Action<Gardalor.Frames.Video.RawVideoFrame> FrameDecoded;

    public FrameKinds(IBytesMemoryManager memoryManager)
    {
        _memoryManager = memoryManager;
    }

    /// <summary>Takes one RTP/JPEG payload.</summary>
    public void Parse(byte[] payload, int offset, int count)
    {
        if (count < 8)
        {
            return;
        }
        int end = offset + count;
        int fragmentOffset = (payload[offset + 1] << 16) | (payload[offset + 2] << 8) | payload[offset + 3];
        int type = payload[offset + 4];
        int q = payload[offset + 5];
        int width = Width > 0 ? Width : payload[offset + 6] * 8;
        int height = Height > 0 ? Height : payload[offset + 7] * 8;
        int pos = offset + 8;

        int restartInterval = 0;
        if (type >= 64 && type <= 127)
        {
            restartInterval = (payload[pos] << 8) | payload[pos + 1];
            pos += 4;
        }

        if (fragmentOffset == 0)
        {
            EmitFrame();
            byte[] tables;
            if (q >= 128)
            {
                int length = (payload[pos + 2] << 8) | payload[pos + 3];
                pos += 4;
                if (length < 128 || pos + length > end)
                {
                    return;
                }
                tables = new byte[128];
                Buffer.BlockCopy(payload, pos, tables, 0, 128);
                pos += length;
            }
            else
            {
                tables = MakeTables(q);
            }
            _headers = MakeHeaders(type & 0x3F, width, height, tables, restartInterval);
            _scan.SetLength(0);
            _collecting = true;
        }
        else if (!_collecting || fragmentOffset != _scan.Length)
        {
            // a lost fragment: the picture is dropped up to the next one
            _collecting = false;
            return;
        }

        _scan.Write(payload, pos, end - pos);
    }

    /// <summary>Drops the picture being joined.</summary>
    public void Reset()
    {
        _collecting = false;
        _scan.SetLength(0);
    }

    private void EmitFrame()
    {
        if (!_collecting || _scan.Length == 0)
        {
            return;
        }
        _collecting = false;
        byte[] scan = _scan.GetBuffer();
        int scanLength = (int)_scan.Length;
        bool hasEnd = scanLength >= 2 && scan[scanLength - 2] == 0xFF && scan[scanLength - 1] == 0xD9;
        IReferencedBytes bytes = _memoryManager.CreateReferencedBytes(_headers.Length + scanLength + (hasEnd ? 0 : 2));
        Buffer.BlockCopy(_headers, 0, bytes.Buffer, bytes.Offset, _headers.Length);
        Buffer.BlockCopy(scan, 0, bytes.Buffer, bytes.Offset + _headers.Length, scanLength);
        if (!hasEnd)
        {
            Buffer.BlockCopy(EndMarker, 0, bytes.Buffer, bytes.Offset + _headers.Length + scanLength, 2);
        }
        FrameDecoded?.Invoke(new RawMJPEGFrame(bytes));
    }

    // RFC 2435 appendix A: the tables for a Q factor of 1 to 99.
    private static byte[] MakeTables(int q)
    {
        int factor = Math.Max(1, Math.Min(q, 99));
        int scale = factor < 50 ? 5000 / factor : 200 - factor * 2;
        var tables = new byte[128];
        for (int i = 0; i < 64; i++)
        {
            tables[i] = (byte)Math.Max(1, Math.Min((LumaQuantizer[i] * scale + 50) / 100, 255));
            tables[i + 64] = (byte)Math.Max(1, Math.Min((ChromaQuantizer[i] * scale + 50) / 100, 255));
        }
        return tables;
    }

    // RFC 2435 appendix B: SOI, DQT, DRI, SOF0, DHT and SOS for the picture.
    private static byte[] MakeHeaders(int type, int width, int height, byte[] tables, int restartInterval)
    {
        var h = new MemoryStream();
        h.Write(JpegStartMarker, 0, 2);
        WriteQuantTable(h, tables, 0, 0);
        WriteQuantTable(h, tables, 64, 1);
        if (restartInterval != 0)
        {
            h.Write(new byte[] { 0xFF, 0xDD, 0, 4, (byte)(restartInterval >> 8), (byte)restartInterval }, 0, 6);
        }
        h.Write(new byte[]
        {
            0xFF, 0xC0, 0, 17, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3,
            0, (byte)(type == 0 ? 0x21 : 0x22), 0, 1, 0x11, 1, 2, 0x11, 1
        }, 0, 19);
        WriteHuffmanTable(h, LumDcCodeLens, LumDcSymbols, 0, 0);
        WriteHuffmanTable(h, LumAcCodeLens, LumAcSymbols, 0, 1);
        WriteHuffmanTable(h, ChmDcCodeLens, ChmDcSymbols, 1, 0);
        WriteHuffmanTable(h, ChmAcCodeLens, ChmAcSymbols, 1, 1);
        h.Write(new byte[] { 0xFF, 0xDA, 0, 12, 3, 0, 0, 1, 0x11, 2, 0x11, 0, 63, 0 }, 0, 14);
        return h.ToArray();
    }

    private static void WriteQuantTable(Stream s, byte[] tables, int offset, int tableNo)
    {
        s.Write(new byte[] { 0xFF, 0xDB, 0, 67, (byte)tableNo }, 0, 5);
        s.Write(tables, offset, 64);
    }

    private static void WriteHuffmanTable(Stream s, byte[] codeLens, byte[] symbols, int tableNo, int tableClass)
    {
        int length = 3 + codeLens.Length + symbols.Length;
        s.Write(new byte[] { 0xFF, 0xC4, (byte)(length >> 8), (byte)length, (byte)((tableClass << 4) | tableNo) }, 0, 5);
        s.Write(codeLens, 0, codeLens.Length);
        s.Write(symbols, 0, symbols.Length);
    }
}
