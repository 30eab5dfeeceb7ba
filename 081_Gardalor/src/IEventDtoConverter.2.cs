using Gardalor.Events.Dto;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Maps an internal event onto its transfer object.
/// </summary>
internal interface IEventDtoConverter
{
    EventDtoBase Convert(CoreEvent rawEvent);
}
