using System;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Events.Dto
{
    /// <summary>An event as the web clients get it (its transfer object), named by its event type.</summary>
    [Serializable]
    [GardalorSerializable]
    public class EventDtoBase
    {
        public EventDtoBase(string eventName)
        {
            EventName = eventName;
        }

        public string EventName { get; set; }
    }

    /// <summary>Turns the events of a type a plug-in raises into their transfer objects (IPluginHost.RegisterEventToDtoConverter).</summary>
    public interface IEventToDtoConverter
    {
        EventDtoBase Convert(RawEvent rawEvent);
    }
}
