// The packet header SingleParserV12 cuts a stream by, which 006's headered-packet drivers (DevEverFocus.cs,
// EvFocusEpnProvider.cs) name ParsedChunk.
using System;

/// <summary>
/// Holds a byte array together with offset, count, stride, row count and fill value, with no checks
/// on their ranges.
/// </summary>
[Obsolete("Следует пользоваться SingleParserV3 и IBaseHeader")]
public class SegmentHeader
{
    private byte[] data;
    private int offset;
    private int count;
    private int stride;
    private int rowCount;
    private byte fillValue;

    public SegmentHeader(byte[] data, int offset, int count, int stride, int rowCount, byte fillValue)
    {
        // The array is stored as given, so later changes to it by the caller show through Data.
        this.data = data;
        this.offset = offset;
        this.count = count;
        this.stride = stride;
        this.rowCount = rowCount;
        this.fillValue = fillValue;
    }

    public byte[] Data
    {
        get { return data; }
    }

    public int Offset
    {
        get { return offset; }
    }

    public int Count
    {
        get { return count; }
    }

    public int Stride
    {
        get { return stride; }
    }

    public int RowCount
    {
        get { return rowCount; }
    }

    public byte FillValue
    {
        get { return fillValue; }
    }
}
