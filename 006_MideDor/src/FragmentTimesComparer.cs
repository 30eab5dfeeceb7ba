/*
 * Orders archive records by start time alone, so records with equal starts compare as equal.
 */
using System.Collections.Generic;
using ArchiveFileRecord = RemoteFileInfo;

class FragmentTimesComparer : IComparer<ArchiveFileRecord>
{
    public int Compare(ArchiveFileRecord x, ArchiveFileRecord y)
    {
        return x.StartTime.CompareTo(y.StartTime);
    }
}
