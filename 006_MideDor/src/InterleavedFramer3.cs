/*
 * Prefixes a payload with a four-byte frame header (two fixed bytes, then the payload length high
 * byte first) and copies the payload after it. An empty array is returned unchanged.
 */
using System;

public class InterleavedFramer3
{ 
    public static byte[] WrapInterleaved(byte[] bytes)
    {
        if(bytes.Length<1)
        {
            return bytes;
        }
        byte[] newBytes = new byte[bytes.Length + 4];
        newBytes[0] = 0x24;//has to be 36
        newBytes[1] = 0x01;//has to be 1
        newBytes[2] = (byte)(bytes.Length >> 8);
        newBytes[3] = (byte)(bytes.Length & 0xFF);
        Buffer.BlockCopy(bytes, 0, newBytes, 4, bytes.Length);
        return newBytes;
    }
}
