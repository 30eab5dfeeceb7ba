/*
 * Packs plate text into an 8-byte packet. Symbols map to small codes that are folded into one
 * integer, either base 25 for the whole plate or base 25 for up to six head symbols plus base 12
 * for a digit tail. BuildPacket lays that integer out little-endian, then puts a direction flag in
 * byte 6 and an XOR checksum in byte 7.
 */
using System;
using System.Linq;

public static class LicensePlateEncoder
{
    /// <summary>
    /// Each Latin letter shares a code with its Cyrillic lookalike, and a character missing here
    /// makes the lookup throw KeyNotFoundException.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<char, int> FullPlateSymbolCodes
        = new System.Collections.Generic.Dictionary<char, int>
        {
            { '0', 1  },    { '1', 2  },    { '2', 3  },    { '3', 4  },
            { '4', 5  },    { '5', 6  },    { '6', 7  },    { '7', 8  },
            { '8', 9  },    { '9', 10 },    { 'A', 11 },    { 'А', 11 },
            { 'B', 12 },    { 'В', 12 },    { 'C', 13 },    { 'С', 13 },
            { 'D', 14 },    { 'E', 15 },    { 'Е', 15 },    { 'H', 16 },
            { 'Н', 16 },    { 'K', 17 },    { 'К', 17 },    { 'M', 18 },
            { 'М', 18 },    { 'O', 19 },    { 'О', 19 },    { 'P', 20 },
            { 'Р', 20 },    { 'T', 21 },    { 'Т', 21 },    { 'X', 22 },
            { 'Х', 22 },    { 'Y', 23 },    { 'У', 23 },    { '*', 24 }
        };

    private static readonly System.Collections.Generic.Dictionary<char, int> DigitSymbolCodes
        = new System.Collections.Generic.Dictionary<char, int>
        {
            { '0', 1 }, { '1', 2 }, { '2', 3 }, { '3', 4 },
            { '4', 5 }, { '5', 6 }, { '6', 7 }, { '7', 8 },
            { '8', 9 }, { '9', 10 }, { '*', 11 }
        };

    public static byte[] EncodeFullPlate(string plateText, int direction)
    {
        if (plateText.Length > 10)
        {
            throw new ArgumentException("Maximum length of a license plate text is 10 symbols.");
        }

        long code = 0;

        foreach (char symbol in plateText)
        {
            // Example: "A1" gives 0*25+11 = 11, then 11*25+2 = 277.
            code = code * 25 + FullPlateSymbolCodes[symbol];
        }
    
        // Ten symbols give at most 25^10 - 1, which is below 2^47, so even with this offset the
        // value fits in bytes 0 to 5.
        code += 140737488355328;

        return BuildPacket(code, direction);
    }

    public static byte[] EncodeSplitPlate(string plateText, int direction)
    {
        if (plateText.Length > 9)
        {
            throw new ArgumentException("Maximum length of a license plate text is 9 symbols.");
        }

        int headLength = Math.Min(6, plateText.Length);
        long headCode = 0;

        for (int index = 0; index < headLength; index++)
        {
            char symbol = plateText[index];
            headCode = headCode * 25 + FullPlateSymbolCodes[symbol];
        }

        long tailCode = 0;
        for (int index = headLength; index < plateText.Length; index++)
        {
            char symbol = plateText[index];
            tailCode = tailCode * 12 + DigitSymbolCodes[symbol];
        }

        // Shift binds looser than +, so this is (head * 4096 + tail) << 8; head < 25^6 < 2^28 and
        // tail < 12^3 < 4096, so bytes 1 to 5 hold the value and byte 0 is zero.
        return BuildPacket(headCode * 4096 + tailCode << 8, direction);
    }

    private static byte[] BuildPacket(long code, int direction)
    {
        byte[] packet = BitConverter.GetBytes(code);
        if (!BitConverter.IsLittleEndian)
        {
            packet = packet.Reverse().ToArray();
        }

        // Byte 6 is overwritten here: direction 1 gives 0, -1 gives 1 and anything else gives 2.
        switch (direction)
        {
            case 1:
                packet[6] = 0;
                break;
            case -1:
                packet[6] = 1;
                break;
            default:
                packet[6] = 2;
                break;
        }

        byte checksum = packet.Take(7).Aggregate((byte1, byte2) => (byte) (byte1 ^ byte2));
        packet[7] = checksum;

        return packet;
    }
}
