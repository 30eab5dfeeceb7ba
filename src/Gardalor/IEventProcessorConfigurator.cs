using System;

namespace Gardalor
{
    /// <summary>
    /// The client's settings editor of an event processor (registered by the processor's id with
    /// IPluginHost.RegisterEventProcessorConfigurator): it shows the settings and gives back those to store.
    /// </summary>
    public interface IEventProcessorConfigurator
    {
        PluginSettings SetSettings(PluginSettings settings);
    }

    /// <summary>The id (GUID text) of the event processor the configurator class edits.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EventProcessorConfiguratorAttribute : Attribute
    {
        public EventProcessorConfiguratorAttribute(string eventProcessorId)
        {
            EventProcessorId = new Guid(eventProcessorId);
        }

        public Guid EventProcessorId { get; }
    }
}
