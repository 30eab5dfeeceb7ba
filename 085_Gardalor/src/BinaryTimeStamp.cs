/*
 * Converts chunk time keys to and from a pair of longs, and converts whole arrays either way. The
 * key's DateTime is packed with ToBinary into BinaryValue, and its Ordinal is stored in Tag. Each
 * array overload builds a new array of the same length and converts the elements in order. A null
 * array throws when its Length is read, and an empty array gives an empty result.
 */
using System;
using Gardalor.NewArchive;

internal struct BinaryTimeStamp
{
    public long BinaryValue;
    public long Tag;

    public BinaryTimeStamp(long writeBegin, long writeEnd)
    {
        BinaryValue = writeBegin;
        Tag = writeEnd;
    }

    #region Converting functions

    //Конвертирование метки времени
    public static BinaryTimeStamp Convert(ChunkTimeKey span)
    {
        // ToBinary keeps the DateTimeKind as well as the ticks, so FromBinary in the reverse
        // conversion restores the same instant and kind.
        return new BinaryTimeStamp(
            span.Time.ToBinary(), span.Ordinal);
    }

    //Обратное конвертирование метки времени
    public static ChunkTimeKey Convert(BinaryTimeStamp span)
    {
        return new ChunkTimeKey(
            DateTime.FromBinary(span.BinaryValue), span.Tag);
    }

    //Конвертирование массива меток времени
    public static ChunkTimeKey[] Convert(BinaryTimeStamp[] spans)
    {
        // Both array overloads resolve the inner Convert call by element type, so each loop calls
        // the matching single-value conversion rather than recursing.
        var result = new ChunkTimeKey[spans.Length];
        for (int cycleCounter = 0; cycleCounter < spans.Length; cycleCounter++)
        {
            result[cycleCounter] = Convert(spans[cycleCounter]);
        }
        return result;
    }

    //Обратное конвертирование массива меток времени
    public static BinaryTimeStamp[] Convert(ChunkTimeKey[] spans)
    {
        var result = new BinaryTimeStamp[spans.Length];
        for (int cycleCounter = 0; cycleCounter < spans.Length; cycleCounter++)
        {
            result[cycleCounter] = Convert(spans[cycleCounter]);
        }
        return result;
    }
    #endregion
}
