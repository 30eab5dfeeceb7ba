namespace Basic.Utils.Endianess
{
    /// <summary>Order in which the bytes of a multi-byte number are stored.</summary>
    public enum Endianness
    {
        BigEndian,
        LittleEndian,
    }
}
