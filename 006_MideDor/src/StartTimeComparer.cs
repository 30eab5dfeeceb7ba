/*
 * Orders archive entries by start time, earliest first, for sorting listings.
 */
using System.Collections.Generic;

internal class StartTimeComparer : IComparer<ArchiveEntry>
{
  public int Compare(ArchiveEntry x,
    ArchiveEntry y)
  {
    return x.GetStartTime()
                        .CompareTo(y.GetStartTime());
  }
}
