/*
 * Wraps a non-empty buffer in a four-byte RTSP interleaved header: '$', channel 1 and a big-endian
 * 16-bit length; empty buffers return unchanged.
 */
using System;

    public class RtspInterleaver2 {
    public static Byte[] Interleave(Byte[] buf) {
    if (buf.Length < 1) {
        return buf;
    }
    var rltpData = new Byte[buf.Length + 4];
    rltpData[0] = 0x24;
    rltpData[1] = 0x01;
    rltpData[2] = (Byte)((UInt32)buf.Length >> 0x08);
    rltpData[3] = (Byte)((UInt32)buf.Length & 0xFF);
    Buffer.BlockCopy(buf, 0, rltpData, 4, buf.Length);
    return rltpData;
    }
    }
