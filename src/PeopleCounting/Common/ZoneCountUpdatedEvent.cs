/*
 * Defines a serializable command pairing a zone Guid with a count, both fixed at construction, and
 * an event holding zones with their counts. The event keeps the list reference it is given, and
 * ZoneData returns that same list, so later changes to it show through the event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Gardalor.Analysis.TrackerNS;
using Gardalor.RealTimeFrameProviding;

namespace PeopleCounting.Common
{
  [Serializable]
  [GardalorSerializable]
  public class SetZoneCountCommand
  {
    private Guid _zoneId;

    private long _count;

    public SetZoneCountCommand(Guid zoneId, long count)
    {
      _zoneId = zoneId;
      _count = count;
    }

    public Guid ZoneId => _zoneId;

    public long Count => _count;
  }

  [Serializable]
  [GardalorSerializable]
  [Guid("36A63B8E-3E9D-403B-88BF-49270B6328EF")]
  public class ZoneCountUpdatedEvent : RawEvent
  {
    private List<Tuple<PeopleCountingZone, long>> _zoneData;

    public ZoneCountUpdatedEvent(List<Tuple<PeopleCountingZone, long>> zoneData)
    {
      _zoneData = zoneData;
    }

    public List<Tuple<PeopleCountingZone, long>> ZoneData => _zoneData;
  }
}
