#nullable disable

using System;

/// <summary>
/// Хелпер для упаковки данных в кадры RTSP interleaved.
/// </summary>
public class RtspInterleaver
{
    /// <summary>
    /// Оборачивает пакет в кадр RTSP interleaved.
    /// </summary>
    /// <param name="packet">Исходный пакет.</param>
    /// <returns>Кадр с заголовком.</returns>
    public static byte[] WrapInterleavedFrame(byte[] packet)
    {
        // An empty packet is returned as is, with no frame header.
        if (packet.Length < 0x1)
        {
            return packet;
        }

        byte[] frame = new byte[packet.Length + 0x4];

        // 0x24 ('$') marks an interleaved frame, and the channel byte is fixed at 1.
        frame[0x0] = 0x24;
        frame[0x1] = 0x01;
        // The length takes two bytes, so packets longer than 65535 bytes get a truncated length.
        frame[0x2] = (byte)(packet.Length >> 0x8);
        frame[0x3] = (byte)(packet.Length);

        Buffer.BlockCopy(packet, 0x0, frame, 0x4, packet.Length);

        return frame;
    }
}
