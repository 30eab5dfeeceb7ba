using System;

internal class PatternSkipper : BitSource
{
    private const int EscapeLength = 2;
    private const byte EscapeMarker = 0x03;

    /// <summary>
    /// Returns the index advanced by one when the current byte must be skipped, otherwise returns
    /// it unchanged.
    /// </summary>
    public override int ReadBit(BitReader reader, int index)
    {
        // Последовательность 00 00 03: байт 03 пропускается
        if (reader.IsByteAligned() && reader.Buffer[reader.Offset + index] == EscapeMarker
            && ByteSearch.IsZeroed(reader.Buffer, reader.Offset + index - EscapeLength, EscapeLength))
        {
            // The skip is only done at a byte boundary, so a 03 value inside a bit field is never
            // removed.
            reader.AlignToByte();
            return index + 1;
        }
        return index;
    }
}
