/*
 * Prefixes a payload with a four-byte header: two fixed bytes, then the payload length as two
 * bytes, high byte first. A 300-byte payload gets 1 and 44. Empty input is returned unchanged.
 */
using System;

namespace CameraStreaming
{
    public class FrameHeaderWriter
    {
        public static byte[] AddHeader(byte[] data)
        {
            if (data.Length < 1)
            {
                return data;
            }
            byte[] destinationArray = new byte[data.Length + 4];
            destinationArray[0] = 36;
            destinationArray[1] = 1;
            destinationArray[2] = (byte)(data.Length >> 8);
            destinationArray[3] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, destinationArray, 4, data.Length);
            return destinationArray;
        }
    }
}
