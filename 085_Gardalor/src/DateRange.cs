/*
 * An immutable pair of start and end times compared field by field; no order between Start and End
 * is enforced.
 */
using System;
internal struct DateRange
{
    public readonly DateTime Start;
    public readonly DateTime End;
    public DateRange(DateTime start, DateTime end)
    {
        this.Start = start;
        this.End = end;
    }
    public int SerializedSize
    {
        get
        {
            // Two DateTime values at 8 bytes each.
            return 16;
        }
    }
    public bool ValueEquals(object obj)
    {
        if (!(obj is DateRange))
        {
            return false;
        }
        return this.End.Equals(((DateRange)obj).End) && this.Start.Equals(((DateRange)obj).Start);
    }
}
