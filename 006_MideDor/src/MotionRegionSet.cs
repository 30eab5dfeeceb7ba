/*
 * Unpacks up to three motion regions that are bit-packed back to back, 49 bits each, from a buffer
 * starting at offset. Each record opens with a marker bit. Decoding stops at the first clear
 * marker, or when the buffer lacks the byte that record ends in. Regions therefore holds 0 to 3
 * entries in index order, with X, Y, Width and Height ranging from 0 to 1023.
 */
using System.Collections.Generic;

public class MotionRegionSet
{
    public readonly byte HeaderFlagA;
    public readonly byte HeaderFlagB;
    public readonly byte HeaderFlagC;
    public readonly List<MotionRegion5> Regions;
    public static readonly byte[] ChunkTag = { 0x11 };

    /// <summary>
    /// Рабочий варинт получения метаданных
    /// </summary>
    public MotionRegionSet(byte[] data, int offset, int length)
    {
        Regions = new List<MotionRegion5>();

        if (!HasBytes(data, offset, 1))
        {
            return;
        }

        var markerBit = data[offset] >> 7;
        // Record 0 fills bytes 0 to 5 and the top bit of byte 6, hence the 7-byte check.
        if (markerBit > 0 && HasBytes(data, offset, 7))
        {
            var kind = (data[offset] >> 6) & 0x1;
            var reserved = ((data[offset] & 0x3F) << 1) | (data[offset + 1] >> 7);
            // Example: byte 1 of 0x01 and byte 2 of 0x20 give x = (1 << 3) | 1 = 9.
            var x = ((data[offset + 1] & 0x7F) << 3) | (data[offset + 2] >> 5);
            var y = ((data[offset + 2] & 0x1F) << 5) | (data[offset + 3] >> 3);
            var width = ((data[offset + 3] & 0x7) << 7) | (data[offset + 4] >> 1);
            var height = ((data[offset + 4] & 0x1) << 9) | (data[offset + 5] << 1) | (data[offset + 6] >> 7);

            Regions.Add(new MotionRegion5(0, kind, reserved, x, y, width, height));
            // Record 1 starts at bit 6 of byte 6, right after record 0's last height bit, and ends
            // at bit 6 of byte 12.
            var markBit_2 = (data[offset + 6] >> 6) & 0x01;
            if (markBit_2 > 0 && HasBytes(data, offset, 13))
            {
                kind = (data[offset + 6] >> 5) & 0x01;
                reserved = ((data[offset + 6] & 0x1F) << 2) | (data[offset + 7] >> 6);
                x = ((data[offset + 7] & 0x3F) << 4) | (data[offset + 8] >> 4);
                y = ((data[offset + 8] & 0xF) << 6) | (data[offset + 9] >> 2);
                width = ((data[offset + 9] & 0x3) << 8) | data[offset + 10];
                height = (data[offset + 11] << 2) | (data[offset + 12] >> 6);
                Regions.Add(new MotionRegion5(1, kind, reserved, x, y, width, height));

                // Record 2's marker is bit 5 of byte 12. Its fields end in the top three bits of
                // byte 18, so it needs 19 bytes.
                var markBit_3 = (data[offset + 12] >> 5) & 0x01;

                if (markBit_3 > 0 && HasBytes(data, offset, 19))
                {
                    kind = (data[offset + 12] >> 4) & 0x01;
                    reserved = ((data[offset + 12] & 0xF) << 3) | (data[offset + 13] >> 5);
                    x = ((data[offset + 13] & 0x1F) << 5) | (data[offset + 14] >> 3);
                    y = ((data[offset + 14] & 0x7) << 7) | (data[offset + 15] >> 1);
                    width = ((data[offset + 15] & 0x1) << 9) | (data[offset + 16] << 1) | (data[offset + 17] >> 7);
                    height = ((data[offset + 17] & 0x7F) << 3) | (data[offset + 18] >> 5);
                    Regions.Add(new MotionRegion5(2, kind, reserved, x, y, width, height));
                }
            }
        }
    }

    private static bool HasBytes(byte[] data, int offset, int count)
    {
        return data != null && offset >= 0 && count >= 0 && offset <= data.Length - count;
    }
}
