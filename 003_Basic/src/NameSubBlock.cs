/*
 * Reads and writes a name sub-block: a type byte of 1, a length byte, the UTF-8 name capped at 255
 * bytes, and zero padding up to a multiple of 4 bytes.
 */
using System;
using System.IO;
using System.Linq;
using Gardalor;
using System.Text;

public class
NameSubBlock
    : RtcpSubBlock
{
    public string Name;

    public NameSubBlock()
    {
    }

    public NameSubBlock(
        string cName
    )
    {
        Name = cName;
    }

    public override int
    SerializedLength
    {
        get
        {
            // Two header bytes, the capped name and one terminating zero, rounded up to 4: "abc"
            // gives (2+3+1+3)/4*4 = 8.
            return
            (
                2 + Math.Min(Encoding.UTF8.GetByteCount(Name), 255)
                + 1
                + 3
            ) / 4 * 4;
        }
    }

    protected override void
    ParseBody(
        PacketReader reader
    )
    {
        int itemLength = reader.ReadByte();
        byte[] data = reader.ReadBytes(itemLength);
        // Decoding stops at the first zero byte, and without one the whole item is used.
        int strEndIndex = Array.IndexOf(data, (byte)0);
        Name = Encoding.UTF8.GetString(
            data,
            0,
            strEndIndex != -1 ? strEndIndex : data.Length
        );
    }

    public override void
    WriteTo(
        Stream stream
    )
    {
        int itemLength = Math.Min(
            Encoding.UTF8.GetByteCount(Name), 255
        );
        byte[] data = Encoding.UTF8.GetBytes(Name);
        // Type byte 1 is the only value RtcpSubBlock.Create turns back into a NameSubBlock.
        stream.WriteByte(1);
        stream.WriteByte((byte)itemLength);
        stream.Write(data, 0, itemLength);
        // Padding uses the capped length, so names over 255 bytes
        // get as many pad bytes as SerializedLength counts.
        for (int i = 0, c = SerializedLength - 2 - itemLength; i < c; i++)
        {
            stream.WriteByte(0);
        }
    }
}
