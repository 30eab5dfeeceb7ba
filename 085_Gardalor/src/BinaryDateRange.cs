/*
 * Converts DateTimeRange values to and from pairs of longs produced by DateTime.ToBinary, one at a
 * time or element by element over arrays. FileLinkStore keeps fragment ranges in this form and
 * converts them back when they are read.
 */
using System;

internal struct BinaryDateRange
{
    public long StartBinary;
    public long EndBinary;

    public BinaryDateRange(long startBinary, long endBinary)
    {
        this.StartBinary = startBinary;
        this.EndBinary = endBinary;
    }

    public static DateTimeRange ToDateRange(BinaryDateRange range)
    {
        return new DateTimeRange(DateTime.FromBinary(range.StartBinary),
            DateTime.FromBinary(range.EndBinary));
    }

    /// <summary>
    /// The DateTimeRange member read first becomes StartBinary and the second becomes EndBinary.
    /// ToDateRange rebuilds the range in the same order, and ToBinary/FromBinary keep DateTimeKind
    /// across the round trip.
    /// </summary>
    public static BinaryDateRange ToBinaryRange(DateTimeRange range)
    {
        return new BinaryDateRange(range._RhW2VwZxmClahmOMmrj2nT6pLOw.ToBinary(),
            range._whnBZdLNLpeYqsCC285YBqEMQax.ToBinary());
    }

    /// <summary>
    /// The output array matches the input one to one, and an empty input gives an empty result.
    /// </summary>
    public static DateTimeRange[] ToDateRanges(BinaryDateRange[] ranges)
    {
        DateTimeRange[] result =
            new DateTimeRange[ranges.Length];

        for (int i = 0; i < ranges.Length;
            i++)
        {
            result[i] =
                ToDateRange(ranges[i]);
        }

        return result;
    }

    public static BinaryDateRange[] ToBinaryRanges(DateTimeRange[] ranges)
    {
        BinaryDateRange[] result =
            new BinaryDateRange[ranges.Length];

        for (int i = 0; i < ranges.Length;
            i++)
        {
            result[i] =
                ToBinaryRange(ranges[i]);
        }

        return result;
    }
}
