/*
 * Represents packets of type 202 and builds one carrying a single text item. The constructor only
 * decodes the common header and sets PacketType, leaving Descriptor unset. BuildDescriptorBytes
 * fills a zero-initialised array with the header, source identifier, item type, item length and
 * text.
 */
using System;
using System.Linq;

public class TextDescriptorPacket : RtpPacketBase
{
    public static byte TypeCode = 202;
    public NamedDataHeader Descriptor;

    public TextDescriptorPacket(byte[] buffer, int offset, int length) : base(buffer, offset, length)
    {
        PacketType = TypeCode;
    }

    public static byte[] BuildDescriptorBytes(
        uint ssrc,//SyncSource identifier
        byte itemType, //item type
        byte itemLength,//the length of "the CNAME item",
        string itemText//the content of item CNAME
    )
    {
        byte version = 2;
        byte padding = 0;
        byte sourceCount = 1;
        // With n = min(itemLength, text length), the length word is max(4, (13 + n) / 4 − 1). For
        // n = 10 this gives 4 and a 20-byte array; for n = 20 it gives 7 and a 32-byte array. The
        // array is always at least 10 + n bytes, so the text fits.
        int length = Math.Max(4, (13 + Math.Min(itemLength, itemText.Count())) / 4 - 1); //size of this packet
        byte[] packet = new byte[length * 4 + 4];
        packet[0] = (byte)((version << 6 | padding << 5 | (sourceCount & 31)));
        packet[1] = TextDescriptorPacket.TypeCode;
        packet[2] = (byte)((length & 0xff00) >> 8);
        packet[3] = (byte)(length & 0xff);
        packet[4] = (byte)(ssrc >> 24);
        packet[5] = (byte)((ssrc & 0xff0000) >> 16);
        packet[6] = (byte)((ssrc & 0xff00) >> 8);
        packet[7] = (byte)(ssrc & 0xff);
        packet[8] = itemType;
        packet[9] = itemLength;

        byte[] byteArrayCNAME = System.Text.Encoding.ASCII.GetBytes(
            itemText.ToCharArray(), 0, itemText.Count());

        // At most itemLength characters are copied, while byte 9 still holds itemLength as given.
        // Characters outside ASCII are encoded as '?'.
        byte lengthCNAME = (byte)Math.Min(itemLength, itemText.Count());

        int position = 10;
        for (int i = 0; i < lengthCNAME; i++)
        {
            packet[position] = byteArrayCNAME[i];
            position++;
        }
        return packet;
    }
}
