/*
 * Declares conversion of a raw core event into an event DTO.
 */
using Gardalor.Events.Dto;
using Gardalor.RealTimeFrameProviding;

internal interface IEventDtoConverter
{
    EventDtoBase Convert(CoreEvent rawEvent);
}
