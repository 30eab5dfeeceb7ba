/*
 * Stores a key array and mask byte beside the base stream.
 */
using System.IO;

public class KeyedCipherStream : SharedStreamEntry
{
    public byte[] Key;
    public byte Mask;

    public KeyedCipherStream(Stream s, byte[] p, byte t)
        : base(s)
    {
        Key = p;
        Mask = t;
    }
}
