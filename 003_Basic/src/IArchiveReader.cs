/*
 * Lists archive fragments for a time range given as start and end DateTime values named as UTC.
 */
using Gardalor.IpDevices.Storage.Archive;

using System;

using System.Collections.Generic;


public interface IArchiveReader
{
  System.Collections.Generic.List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> GetArchiveFragments(System.DateTime startTimeUtc, System.DateTime endTimeUtc);
}
