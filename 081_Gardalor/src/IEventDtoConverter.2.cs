using Gardalor.Events.Dto;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Maps an internal event onto its transfer object.
/// </summary>
internal interface IEventDtoConverter
{
    EventDtoBase Convert(CoreEvent rawEvent);

    /// <summary>The raw event types Convert takes (ResponseConstructor checks an event's exact type against them).</summary>
    System.Collections.Generic.IEnumerable<System.Type> SupportedEventTypes { get; }
}
