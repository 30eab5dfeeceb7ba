/*
 * Parses a 4-byte extension header, reading a content type from byte 2 and a length tag and 7-bit
 * data length from byte 3. It then decodes a BasicFrameHeader from the bytes that follow.
 */
using MideDor.DevCon.Vivotek.Models.VivotekCam.Detection;

public class VivotekExtensionPacket
{
    public readonly ExtensionContentType ContentType;
    public readonly ExtensionContentDataLenTag DataLengthTag;
    public readonly byte DataLength;
    public readonly BasicFrameHeader Header;

    public static readonly int HeaderLength = 4;

    public static readonly int FormatCodeA = 21122;
    public static readonly int FormatCodeB = 14487;
    public static readonly int FormatCodeC = 21810;

    public VivotekExtensionPacket(byte[] data, int offset, int length)
    {
        // With fewer than 4 bytes, the enum fields keep their zero value and DataLength stays 0,
        // while Header still gets built.
        if (!HasBytes(data, offset, HeaderLength))
        {
            Header = new BasicFrameHeader(data, offset + HeaderLength, 0);
            return;
        }

        ContentType = (ExtensionContentType)data[offset + 2];
        DataLengthTag = (ExtensionContentDataLenTag)((data[offset + 3] >> 7) & 0x01);
        // Example: byte 3 of 0x94 gives DataLengthTag 1 and DataLength 20.
        DataLength = (byte)(data[offset + 3] & 0x7F);
        Header = new BasicFrameHeader(data, offset + 4, DataLength);
    }

    private static bool HasBytes(byte[] data, int offset, int count)
    {
        return data != null && offset >= 0 && count >= 0 && offset <= data.Length - count;
    }
}
