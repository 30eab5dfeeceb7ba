using System;
using System.Linq;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using System.Net.Sockets;
using Gardalor.Frames.Video;

public class SampleTablePacket2 : RtpHeader2
{
    public int BlockSize;
    public long TimeBase;
    public int Rate;
    public int Channels;
    public int Layout;
    public IndexSampleEntry[] Entries;

    public SampleTablePacket2(byte[] buf, int startIndex, int endIndex) : base(buf, startIndex, endIndex)
    {
        this.PayloadType = 200;
        this.BlockSize = buf[startIndex + 4] << 24 | buf[startIndex + 5] << 16 | buf[startIndex + 6] << 8 | buf[startIndex + 7];

        this.Entries = new IndexSampleEntry[this.Reserved];
    }
}

public class IndexPacket2 : RtpHeader2
{
    public int BlockSize;
    public IndexSampleEntry[] Entries;

    public IndexPacket2(byte[] buf, int startIndex, int endIndex) : base(buf, startIndex, endIndex)
    {
        this.PayloadType = IndexPayloadType;
        this.BlockSize = buf[startIndex + 4] << 24 | buf[startIndex + 5] << 16 | buf[startIndex + 6] << 8 | buf[startIndex + 7];

        int start = startIndex + 8;
        int available = Math.Max(0, (buf.Length - start) / 24);
        int count = Math.Min((int)this.Reserved, available);

        this.Entries = new IndexSampleEntry[count];

        for (int i = 0; i < count; ++i)
        {
            this.Entries[i] = new IndexSampleEntry(buf, start);
            start += 24;
        }
    }

    public static byte[] CreateIndexBytes(uint sSRC, uint lost, byte frsLost, int cbsL,
                                          uint highSeqRec, uint jitter, uint ulsr, uint dlsr)
    {
        byte version = 2;
        byte p = 0;
        byte count = 1;
        int length = 7;
        byte[] ret = new byte[length * 4 + 4];
        ret[0] = (byte)((version << 6) | (p << 5) | (count & 0x1F));
        ret[1] = IndexPayloadType;
        ret[2] = (byte)((length & 0xFF00) >> 8);
        ret[3] = (byte)(length & 0xFF);

        ret[4] = (byte)(sSRC >> 24);
        ret[5] = (byte)((sSRC & 0x00FF0000) >> 16);
        ret[6] = (byte)((sSRC & 0x0000FF00) >> 8);
        ret[7] = (byte)((sSRC & 0x000000FF));

        ret[8] = (byte)(lost >> 24);
        ret[9] = (byte)((lost & 0x00FF0000) >> 16);
        ret[10] = (byte)((lost & 0x0000FF00) >> 8);
        ret[11] = (byte)((lost & 0x000000FF));

        ret[12] = (byte)frsLost;
        ret[13] = (byte)((cbsL & 0x00FF0000) >> 16);
        ret[14] = (byte)((cbsL & 0x0000FF00) >> 8);
        ret[15] = (byte)((cbsL & 0x000000FF));

        ret[16] = (byte)(highSeqRec >> 24);
        ret[17] = (byte)((highSeqRec & 0x00FF0000) >> 16);
        ret[18] = (byte)((highSeqRec & 0x0000FF00) >> 8);
        ret[19] = (byte)((highSeqRec & 0x000000FF));

        ret[20] = (byte)(jitter >> 24);
        ret[21] = (byte)((jitter & 0x00FF0000) >> 16);
        ret[22] = (byte)((jitter & 0x0000FF00) >> 8);
        ret[23] = (byte)((jitter & 0x000000FF));

        ret[24] = (byte)(ulsr >> 24);
        ret[25] = (byte)((ulsr & 0x00FF0000) >> 16);
        ret[26] = (byte)((ulsr & 0x0000FF00) >> 8);
        ret[27] = (byte)((ulsr & 0x000000FF));

        ret[28] = (byte)(dlsr >> 24);
        ret[29] = (byte)((dlsr & 0x00FF0000) >> 16);
        ret[30] = (byte)((dlsr & 0x0000FF00) >> 8);
        ret[31] = (byte)((dlsr & 0x000000FF));

        return ret;
    }
    public static byte IndexPayloadType = 201;
}

public class TextPacket : RtpHeader2
{
    public TextRecord Text;
    public TextPacket(byte[] buf, int startIndex, int endIndex) : base(buf, startIndex, endIndex)
    {
        this.PayloadType = TextPayloadType;
    }
    public static byte[] CreateTextBytes(uint ssrc, byte info, byte octets, string name)
    {
        byte version = 2;
        byte p = 0;
        byte count = 1;
        int length = 4;
        byte[] ret = new byte[length * 4 + 4];

        ret[0] = (byte)((version << 6) | (p << 5) | (count & 31));
        ret[1] = TextPayloadType;
        ret[2] = (byte)((length & 65280) >> 8);
        ret[3] = (byte)(length & 255);

        ret[4] = (byte)(ssrc >> 24);
        ret[5] = (byte)((ssrc & 16711680u) >> 16);
        ret[6] = (byte)((ssrc & 65280u) >> 8);
        ret[7] = (byte)((ssrc & 255u));

        ret[8] = info;
        ret[9] = octets;

        byte[] nameBytes = UTF8Encoding.UTF8.GetBytes(name.ToCharArray(), 0, name.Length);
        int nameLength = Math.Min((int)octets, name.Length);
        int position = 10;
        for (int i = 0; i < nameLength; i++)
        {
            ret[position] = nameBytes[i];
            position++;
        }
        return ret;
    }

    public static byte TextPayloadType = 202;
}
