/*
 * Pairs an archive container with a drive id to identify a folder for index building, and gives
 * its serialized length and value equality over both parts.
 */
using System;



internal struct ArchiveIndexEntry
{
  public readonly ArchiveContainer container;

  public readonly Guid driveId;



  public ArchiveIndexEntry(ArchiveContainer drive, Guid driveId)
  {
    container = drive;
    this.driveId = driveId;
  }

  /// <summary>
  /// The length is two computed sizes plus 16 bytes, the size of a Guid.
  /// </summary>
  public int ByteLength => _P3DZMIhrpjx3mSqAMxZ86yIH5dH._eRSQLhiA5b8zAq6UsompHl6Kbxc() + ArchiveContainer._Z6lRzrPut2QdIfhUbjhfzmhAnTN + 16;

  /// <summary>
  /// True only when the other object is an entry whose container compares equal and whose drive id
  /// matches.
  /// </summary>
  public new bool Equals(object a)
  {
    if (!(a is ArchiveIndexEntry))
    {
      return false;
    }
    ArchiveIndexEntry right = (ArchiveIndexEntry)a;
    if (container._2IkeyNODrPYaCpJUwR9mf1CsEVL((object)right.container))
    {
      return driveId.Equals(right.driveId);
    }
    return false;
  }
}
