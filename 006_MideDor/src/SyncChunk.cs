/*
 * Parses and builds packets tagged with channel 201. After the shared 4-byte header comes a
 * big-endian 32-bit Time, then a list of 24-byte SampleEntry2 records. The parser takes the
 * header's Flags as the entry count only as far as the array holds whole entries. The builder
 * emits a fixed 32-byte packet.
 */
using System;

public class SyncChunk : OnvifRtpHeader
{
    public int Time;
    public SampleEntry2[] TrackInfo;

    public SyncChunk(byte[] copyFrom, int offset, int length)
        : base(copyFrom, offset, length)
    {
        // The parsed channel byte is overwritten with SyncMarker.
        Channel = SyncMarker;
        Time = copyFrom[offset + 4] << 24 | copyFrom[offset + 5] << 16 | copyFrom[offset + 6] << 8 | copyFrom[offset + 7];
        // Example: Flags 3, offset 0 and a 60-byte array give (60-8)/24 = 2, so only two entries
        // are read. A too-short array yields 0 or less, and Max turns that into 0.
        int trackCount = Math.Max(0, Math.Min((int)Flags, (copyFrom.Length - offset - 8) / 24));
        TrackInfo = new SampleEntry2[trackCount];

        int offsetTemp = offset + 8;
        for (int i = 0; i < trackCount; i++)
        {
            TrackInfo[i] = new SampleEntry2(copyFrom, offsetTemp);
            offsetTemp += 24;
        }
    }

    public static byte[] BuildSyncHeader(uint time, uint err,
        byte trackCnt, int oneTrackLen, uint id, uint oper, uint x, uint y)
    {
        byte version = 2;
        byte padding = 0;
        byte pt = 1;

        int lenInt = 7;
        // The 4-byte header plus seven 32-bit words: time, err, track count with entry length, id,
        // oper, x and y.
        byte[] ret = new byte[lenInt * 4 + 4];

        int offsetTemp = 0;
        // Same first byte as the metadata packet: 0x81.
        ret[offsetTemp] = (byte)(version << 6 | padding << 5 | pt & 0x1F); offsetTemp++;
        ret[offsetTemp] = SyncMarker; offsetTemp++;
        ret[offsetTemp] = (byte)((lenInt & 0xff00) >> 8); offsetTemp++;
        ret[offsetTemp] = (byte)(lenInt & 0xff); offsetTemp++;

        ret[offsetTemp] = (byte)(time >> 24); offsetTemp++;
        ret[offsetTemp] = (byte)((time & 0xff0000) >> 16); offsetTemp++;
        ret[offsetTemp] = (byte)((time & 0xff00) >> 8); offsetTemp++;
        ret[offsetTemp] = (byte)(time & 0xff); offsetTemp++;

        ret[offsetTemp] = (byte)(err >> 24); offsetTemp++;
        ret[offsetTemp] = (byte)((err & 0xff0000) >> 16); offsetTemp++;
        ret[offsetTemp] = (byte)((err & 0xff00) >> 8); offsetTemp++;
        ret[offsetTemp] = (byte)(err & 0xff); offsetTemp++;

        // One byte of track count, then only the low 24 bits of oneTrackLen, so 24 becomes 00 00
        // 18.
        ret[offsetTemp] = trackCnt; offsetTemp++;
        ret[offsetTemp] = (byte)((oneTrackLen & 0xff0000) >> 16); offsetTemp++;
        ret[offsetTemp] = (byte)((oneTrackLen & 0xff00) >> 8); offsetTemp++;
        ret[offsetTemp] = (byte)(oneTrackLen & 0xff); offsetTemp++;

        ret[offsetTemp] = (byte)(id >> 24); offsetTemp++;
        ret[offsetTemp] = (byte)((id & 0xff0000) >> 16); offsetTemp++;
        ret[offsetTemp] = (byte)((id & 0xff00) >> 8); offsetTemp++;
        ret[offsetTemp] = (byte)(id & 0xff); offsetTemp++;

        ret[offsetTemp] = (byte)(oper >> 24); offsetTemp++;
        ret[offsetTemp] = (byte)((oper & 0xff0000) >> 16); offsetTemp++;
        ret[offsetTemp] = (byte)((oper & 0xff00) >> 8); offsetTemp++;
        ret[offsetTemp] = (byte)(oper & 0xff); offsetTemp++;

        ret[offsetTemp] = (byte)(x >> 24); offsetTemp++;
        ret[offsetTemp] = (byte)((x & 0xff0000) >> 16); offsetTemp++;
        ret[offsetTemp] = (byte)((x & 0xff00) >> 8); offsetTemp++;
        ret[offsetTemp] = (byte)(x & 0xff); offsetTemp++;

        ret[offsetTemp] = (byte)(y >> 24); offsetTemp++;
        ret[offsetTemp] = (byte)((y & 0xff0000) >> 16); offsetTemp++;
        ret[offsetTemp] = (byte)((y & 0xff00) >> 8); offsetTemp++;
        ret[offsetTemp] = (byte)(y & 0xff); offsetTemp++;

        return ret;
    }

    public static byte SyncMarker = 201;
}
