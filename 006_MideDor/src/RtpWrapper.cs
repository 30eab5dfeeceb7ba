/*
 * Builds an RTSP interleaved frame: a '$' byte, channel 1, a big-endian 16-bit length, then the
 * packet. Empty input is returned as is.
 */
using System;

public class RtpWrapper
{
    public static byte[] WrapInterleaved(byte[] packet)
    {
        if(packet.Length < 1)
        {
            return packet;
        }

        byte[] frame = new byte[packet.Length + 4];

        frame[0] = 0x24;
        frame[1] = 0x01;
        frame[2] = (byte)(packet.Length >> 8);
        frame[3] = (byte)(packet.Length);

        System.Buffer.BlockCopy(packet, 0, frame, 4, packet.Length);

        return frame;
    }
}
