using System.Collections.Generic;

class FragmentTimesComparer : IComparer<ArchiveRecord>
{
    /// <summary>
    /// Compares by start time only, so records that start at the same moment may end up in any
    /// order.
    /// </summary>
    public int Compare(ArchiveRecord x, ArchiveRecord y)
    {
        return x.GetStartTime().CompareTo(y.GetStartTime());
    }
}
