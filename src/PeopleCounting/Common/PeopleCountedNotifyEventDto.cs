/*
 * Maps a CountersUpdatedEvent to PeopleCountersUpdatedEventDto by copying its in and out counts.
 * Any other event type makes Convert throw UnsupportedEventException. The DTO passes
 * "CountersUpdatedEvent" to its base constructor.
 */
using System;

using Gardalor.Events.Dto;

using PeopleCounting.Common;

using Tracking.Common.Events;

internal class CountersUpdatedEventDtoConverter : IEventToDtoConverter
{
  public EventDtoBase Convert(Gardalor.RealTimeFrameProviding.RawEvent rawEvent)
  {
    var countersUpdatedEvent = rawEvent as CountersUpdatedEvent;
    if (countersUpdatedEvent == null) throw new UnsupportedEventException();
    var peopleCountersUpdatedEventDto = new PeopleCountersUpdatedEventDto
    {
      InCount = countersUpdatedEvent.InCount,
      OutCount = countersUpdatedEvent.OutCount,
    };
    return peopleCountersUpdatedEventDto;
  }
}

namespace PeopleCounting.Common
{
  [Serializable]
  [GardalorSerializable]
  public class PeopleCountersUpdatedEventDto : EventDtoBase
  {
    public PeopleCountersUpdatedEventDto()
      : base("CountersUpdatedEvent")
    {
    }

    public long InCount { get; set; }

    public long OutCount { get; set; }
  }
}
