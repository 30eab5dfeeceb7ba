/*
 * Wraps a payload in a 4-byte prefix: marker byte 36, channel byte 1 and a 16-bit big-endian
 * length. Empty input is returned unchanged.
 */
using System;

/// <summary>
/// Вспомогательный класс для интерлиринга данных РТП.
/// </summary>
public class RtpInterleaveHelper
{
    public static byte[] AddLengthPrefix(byte[] data)
    {
        if (data.Length < 1) { return data; }
        byte[] packet = new byte[data.Length + 4];
        packet[0] = 36;
        packet[1] = 1;
        // Only the low 16 bits of the length are written, so a 70000-byte payload is labelled
        // 4464.
        packet[2] = (byte)(data.Length >> 8);
        packet[3] = (byte)(data.Length);
        Buffer.BlockCopy(data, 0, packet, 4, data.Length);
        return packet;
    }
}
