/*
 * Represents a metadata packet that uses OnvifRtpHeader's 4-byte layout, tagged with channel 202,
 * and can build such a packet.
 */
using System;
using System.Linq;
using System.Text;

public class MetadataChunk : OnvifRtpHeader
{
    public MetadataBlock Metadata;

    public MetadataChunk(byte[] copyFrom, int offset, int length)
        : base(copyFrom, offset, length)
    {
        // The parsed channel byte is overwritten with MetadataMarker, whatever the input held.
        Channel = MetadataMarker;
    }

    public static byte[] BuildMetadataPacket(uint keepAlive, byte appCode, byte len, string segment)
    {
        byte version = 2;
        byte padding = 0;
        byte pt = 1;

        int lenInt = 4;
        // Fixed 20-byte packet: the 4-byte header plus lenInt (4) 32-bit words, with lenInt also
        // written as the length field.
        byte[] ret = new byte[lenInt * 4 + 4];

        int offsetTemp = 0;
        // Version 2 in the top two bits, padding 0 and type 1 in the low five bits give 0x81.
        ret[offsetTemp] = (byte)(version << 6 | padding << 5 | pt & 0x1F); offsetTemp++;
        ret[offsetTemp] = MetadataMarker; offsetTemp++;
        ret[offsetTemp] = (byte)((lenInt & 0xff00) >> 8); offsetTemp++;
        ret[offsetTemp] = (byte)(lenInt & 0xff); offsetTemp++;

        ret[offsetTemp] = (byte)(keepAlive >> 24); offsetTemp++;
        ret[offsetTemp] = (byte)((keepAlive & 0xff0000) >> 16); offsetTemp++;
        ret[offsetTemp] = (byte)((keepAlive & 0xff00) >> 8); offsetTemp++;
        ret[offsetTemp] = (byte)(keepAlive & 0xff); offsetTemp++;

        ret[offsetTemp] = appCode; offsetTemp++;
        ret[offsetTemp] = len; offsetTemp++;

        byte[] segmentBytes = Encoding.UTF8.GetBytes(segment.ToCharArray(), 0, segment.Length);
        // Name bytes are capped by len, by the encoded length and by the 10 bytes left after the
        // header, keep-alive and two code bytes; unused trailing bytes stay zero.
        int lenTemp = Math.Min(Math.Min((int)len, segmentBytes.Length), ret.Length - offsetTemp);
        for (int i = 0; i < lenTemp; i++)
        {
            ret[offsetTemp] = segmentBytes[i]; offsetTemp++;
        }

        return ret;
    }

    public static byte MetadataMarker = 202;
}
