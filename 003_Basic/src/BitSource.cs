/// <summary>
/// Maps a BitReader's byte index to the index actually read; IdentityBitSource keeps it unchanged.
/// </summary>
public abstract class BitSource
{
    public abstract int ReadBit(BitReader reader, int bytePosition);

    protected BitSource()
    {
    }
}

internal class IdentityBitSource : BitSource
{
    public override int ReadBit(BitReader reader, int bytePosition)
    {
        return bytePosition;
    }
}
