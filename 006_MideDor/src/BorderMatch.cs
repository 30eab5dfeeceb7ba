/// <summary>
/// Holds a data array reference, an offset, a count, a position and one delimiter byte, all fixed
/// by the constructor and exposed only through getters. The constructor does not check the values,
/// and assigning the array stores the caller's reference rather than a copy.
/// </summary>
public class BorderMatch
{
    private byte[] data;

    private int offset;

    private int count;

    private int position;

    private byte delimiter;

    public BorderMatch(byte[] data, int offset, int count, int position,
        byte delimiter)
    {
        this.data = data;
        this.offset = offset;
        this.count = count;
        this.position = position;
        this.delimiter = delimiter;
    }

    public byte[] Data
    {
        get
        {
            return data;
        }
    }

    public int Offset
    {
        get
        {
            return offset;
        }
    }

    public int Count
    {
        get
        {
            return count;
        }
    }

    public int Position
    {
        get
        {
            return position;
        }
    }

    public byte Delimiter
    {
        get
        {
            return delimiter;
        }
    }
}
