using System;

/// <summary>
/// Вспомогательный класс для работы с RTSP
/// </summary>
public class InterleavedFramer7
{
    /// <summary>
    /// Формировать специфические RTSP - команды
    /// </summary>
    /// <param name="msg">Входящая команда</param>
    /// <returns>Сгенерированная RTSP-команда (исходный массив, если он пуст)</returns>
    public static byte[] WrapInterleaved(byte[] msg)
    {
        // An empty message is returned as the same array instance, not wrapped.
        if (msg.Length < 1) return msg;

        byte[] retBytes = new byte[msg.Length + 4];
        // Interleaved frame header: a '$' marker, a channel byte, then a 16-bit big-endian length.
        retBytes[0] = (byte)0x24;//0b00100100 - DOLLAR, 36
        // The channel is always 1 here.
        retBytes[1] = (byte)0x01;
        // Only the low 16 bits of the length are written, so a message longer than 65535 bytes
        // gets a truncated length field.
        retBytes[2] = (byte)(msg.Length >> 8);
        retBytes[3] = (byte)msg.Length;
        Buffer.BlockCopy(msg, 0, retBytes, 4, msg.Length);

        return retBytes;
    }
}
