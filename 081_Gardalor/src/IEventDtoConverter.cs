/*
 * Contract for turning a raw CoreEvent into an EventDtoBase data transfer object.
 */
using Gardalor.Events.Dto;
using Gardalor.RealTimeFrameProviding;

internal interface IEventDtoConverter
{
    EventDtoBase Convert(CoreEvent rawEvent);
}
