/// <summary>
/// Helpers return a changed copy of an int with bits set, cleared or flipped at a shift, or test
/// one bit.
/// </summary>
public static class BitOperations
{
    public static int SetBits(int a, int bitCount, int bit)
    {
        int r = a;

        r |= bit << bitCount;

        return r;
    }
    public static int SetBit(int a, int shift ) // new a
    {
        int r = a;
        r |= 1 << shift;
        return r;
    }
    public static int DropBit(int a, int shift) // new a
    {
        int r = a;
        r &= ~(1 << shift);
        return r;
    }
    public static int ToggleBit(int a, int shift)
    {
        int r = a;
        r ^= 1 << shift;
        return r;
    }
    /// <summary>
    /// Yields the masked bit itself, not 0 or 1: TestBit(8, 3) is 8.
    /// </summary>
    public static int TestBit(int a, int shift)
    {
        return (int)(a & 1 << shift );
    }
}
