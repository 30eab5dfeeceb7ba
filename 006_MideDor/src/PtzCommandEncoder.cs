/*
 * Builds seven-byte PTZ control packets and returns them as strings. EncodeCommand fills a pooled
 * buffer with a sync byte, the address, two command bytes looked up from s_dictActionToByteValues,
 * two argument bytes and a checksum. It then converts the buffer with ByteBufferWriter.
 */
using Gardalor;
using Basic.Device.Ptz.Enums;
using System;
using System.Collections.Generic;

public static class PtzCommandEncoder
{
    public const byte DefaultDeviceAddress = 63;
    const int ExpectedPacketSize = 7;
    /// <summary>
    /// Packet layout by index. Index 3 has no name because it holds the second of the two command
    /// bytes written from CMD1.
    /// </summary>
    const int SYNC = 0;
    const int ADDRESS = 1;
    const int CMD1 = 2;
    const int DATA1 = 4;
    const int DATA2 = 5;
    const int CHECKSUM = 6;

    public static string EncodeCommand(IBytesMemoryManager mm, int address,
        Enum action, byte arg1 = 0x00, byte arg2 = 0x00)
    {
        using (var pc = mm.CreateReferencedBytes(ExpectedPacketSize))
        {
            pc[SYNC] = 0xFF;
            pc[ADDRESS] = (byte)address;

            // An action missing from the table is logged and yields an empty string. The using
            // block still disposes the buffer on that return.
            if (!s_dictActionToByteValues.TryGetValue(action, out byte[] cmdBytes))
            {
                Logger.LogError(string.Format("There's no pelco command associated with action {0}", action));
                return string.Empty;
            }

            ByteBufferWriter.InsertDataAt(pc, cmdBytes, CMD1);

            pc[DATA1] = arg1;
            pc[DATA2] = arg2;

            byte checkSum = GetChecksum(pc);
            // For example, address 1, command bytes 0x00 0x02 and arg1 0x20 sum to 1+0+2+32+0 =
            // 35, so byte 6 becomes 0x23.
            pc[6] = checkSum;

            string result = ByteBufferWriter.ConvertToString(pc);
            return result;
        }
    }


    private static byte GetChecksum(IReferencedBytes pc)
    {
        var chSum = 0;

        // The sync byte at index 0 is left out. The sum of bytes 1 through 5 is reduced modulo
        // 256, so 0xFF + 0x02 = 257 becomes 0x01.
        for (int i = 1; i < CHECKSUM; i++)
        {
            chSum += pc[i];
        }

        chSum %= 256;

        return (byte)chSum;
    }

    /// <summary>
    /// Keys are boxed values of four different enum types. A lookup matches only a key of the same
    /// enum type and value.
    /// </summary>
    static readonly Dictionary<Enum, byte[]> s_dictActionToByteValues = new Dictionary<Enum, byte[]>
    {
        { PtzAction.StopAllCommands, new byte[] {0x00, 0x00} },
        { PtzAction.MoveRight, new byte[] {0x00, 0x02} },
        { PtzAction.MoveLeft, new byte[] {0x00, 0x04} },
        { PtzAction.MoveUp, new byte[] {0x00, 0x08} },
        { PtzAction.MoveDown, new byte[] {0x00, 0x10} },
        { PtzAction.MoveLeftUp, new byte[] {0x00, 0x0C} },
        { PtzAction.MoveLeftDown, new byte[] {0x00, 0x14} },
        { PtzAction.MoveRightUp, new byte[] {0x00, 0x0A} },
        { PtzAction.MoveRightDown, new byte[] {0x00, 0x12} },
        { PtzAction.CallPreset, new byte[] {0x00, 0x07} },

        { ZoomAction.Tele, new byte[] { 0x00, 0x20 } },
        { ZoomAction.Wide, new byte[] { 0x00, 0x40 } },

        { FocusAction.Far, new byte[] { 0x00, 0x80 } },
        { FocusAction.Near, new byte[] { 0x01, 0x00 } },
        { FocusAction.Auto, new byte[] {0x00, 0x2B } },

        { IrisAction.Open, new byte[] { 0x02, 0x00 } },
        { IrisAction.Close, new byte[] { 0x04, 0x00 } },
    };
}
