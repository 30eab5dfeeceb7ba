/*
 * Holds one entry's record as nine public fields: four Guid identifiers, Offset and Length,
 * Revision, Checksum, and two timestamps that default to DateTime.MinValue. It can be built from
 * positional values, copied from another entry, or created blank, and Update later changes only
 * the length, modification time and revision.
 */
using System;
using System.Linq;

public class ArchiveEntryInfo
{
  public Guid OwnerId;
  public Guid FileId;
  public Guid SessionId;
  public Int64 Offset;
  public Guid Revision;
  public Int64 Length;
  public Guid Checksum;

  static public ArchiveEntryInfo Empty
  {
    get
    {
      // Each access builds a new instance, so a caller that changes the returned object does not
      // affect later uses of Empty.
      return new ArchiveEntryInfo(Guid.Empty, Guid.Empty, Guid.Empty, 0, DateTime.MinValue,
        Guid.Empty, 0, DateTime.MinValue, Guid.Empty);
    }
  }
  public DateTime CreatedUtc = DateTime.MinValue;
  public DateTime ModifiedUtc = DateTime.MinValue;

  /// <summary>
  /// Arguments map by position, not by declaration order: the fifth goes to CreatedUtc, the sixth
  /// to Revision, the seventh to Length, the eighth to ModifiedUtc and the ninth to Checksum.
  /// </summary>
  public ArchiveEntryInfo(Guid seasonId, Guid partId, Guid eventTypeId, Int64 currentGroupInPartSeqNumber,
    DateTime lastShiftDate, Guid lastPlaceId, Int64 lastGroupInPartSeqNumber, DateTime lastCorrectionDate, 
    Guid extEventTypeId)
  {
    OwnerId = seasonId;
    FileId = partId;
    SessionId = eventTypeId;
    Offset = currentGroupInPartSeqNumber;
    CreatedUtc = lastShiftDate;
    Revision = lastPlaceId;
    Length = lastGroupInPartSeqNumber;
    ModifiedUtc = lastCorrectionDate;
    Checksum = extEventTypeId;
  }
  /// <summary>
  /// Every field is a value type (Guid, Int64, DateTime), so the copy shares no state with the
  /// source; a null argument throws NullReferenceException.
  /// </summary>
  public ArchiveEntryInfo(ArchiveEntryInfo from)
  {
    OwnerId = from.OwnerId;
    FileId = from.FileId;
    SessionId = from.SessionId;
    Offset = from.Offset;
    CreatedUtc = from.CreatedUtc;
    Revision = from.Revision;
    Length = from.Length;
    ModifiedUtc = from.ModifiedUtc;
    Checksum = from.Checksum;
  }

  public ArchiveEntryInfo()
  {
    CreatedUtc = DateTime.MinValue;
    ModifiedUtc = DateTime.MinValue;
  }

  /// <summary>
  /// OwnerId, FileId, SessionId, Offset, CreatedUtc and Checksum keep their values.
  /// </summary>
  public void Update(Int64 groupSeqNumber, DateTime shiftDate,
    Guid placeId)
  {
    Length = groupSeqNumber;
    ModifiedUtc = shiftDate;
    Revision = placeId;
  }
}
