/*
 * Parses a binary extension packet in two nested layers. ExtensionPacket reads a 4-byte header
 * holding a big-endian 16-bit type and a 16-bit length. It then builds an ExtensionContent from
 * the bytes after that header. ExtensionContent reads a 12-byte header and passes its data bytes
 * on to VivotekFrameHeader. Each constructor throws before reading if data is null or the
 * requested range exceeds the buffer.
 */
using System;
using System.Text;
using MideDor.DevCon.Vivotek.Models.VivotekCam.Detection;

public class ExtensionPacket {
  public readonly int PacketType;
  public readonly int PacketLength;
  public readonly ExtensionContent Content;

  public ExtensionPacket (byte[] data, int offset, int length) {
    if (data == null) throw new ArgumentNullException ("data");
    if (offset < 0 || length < HeaderLength || length > data.Length - offset)
      throw new ArgumentOutOfRangeException ("length");

    // Big-endian read: bytes 0x01 and 0x02 give 0x0102, which is 258.
    PacketType = (0xFF00 & (data[offset + 0] << 8)) | ((data[offset + 1]) & 0x00FF);

    PacketLength = (0xFF00 & (data[offset + 2] << 8)) | ((data[offset + 3]) & 0x00FF);

    // PacketLength counts its own two length bytes, so the content is PacketLength - 2 bytes long.
    // For example, a PacketLength of 30 gives 28 content bytes, which must fit within length - 4.
    if (PacketLength < 2 || PacketLength - 2 > length - HeaderLength)
      throw new ArgumentException ("Extension packet length exceeds the available data.", "data");

    Content = new ExtensionContent (data, offset + HeaderLength, PacketLength - 2);
  }

  public static readonly int HeaderLength = 4;
  public static readonly int MaxPacketLength = 0xFFE2;
  public static readonly byte[] Marker = new byte[] {(byte) 0xFF, (byte) 0xE2};
}

public class ExtensionContent {
  public readonly string Identifier;
  public readonly ExtensionContentType ContentType;
  public readonly ExtensionContentDataLenTag LengthTag;
  public readonly byte DataLength;
  public readonly VivotekFrameHeader Data;

  public ExtensionContent (byte[] data, int offset, int length) {
    if (data == null) throw new ArgumentNullException ("data");
    if (offset < 0 || length < HeaderLength || length > data.Length - offset)
      throw new ArgumentOutOfRangeException ("length");

    // The earlier check that length is at least 12 guarantees these 10 identifier bytes are in
    // range.
    Identifier = Encoding.ASCII.GetString (data, offset, 10);

    ContentType = (ExtensionContentType) data[offset + 10];
    // The top bit of byte 11 is the length tag and its low seven bits are the data length. For
    // example, 0x85 gives tag 1 and DataLength 5, so DataLength never exceeds 127.
    LengthTag = (ExtensionContentDataLenTag) (byte) (data[offset + 11] >> 7);
    DataLength = (byte) (data[offset + 11] & 0x7f);

    if (DataLength > length - HeaderLength)
      throw new ArgumentException ("Extension content data length exceeds the available data.", "data");

    Data = new VivotekFrameHeader (data, offset + HeaderLength, DataLength);
  }

  public static readonly int HeaderLength = 12;
}
