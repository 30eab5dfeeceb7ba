using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>An event raised by a part of the system rather than by a user.</summary>
    [Serializable]
    [GardalorSerializable]
    public sealed class SystemInitiator : EventInitiator
    {
        public SystemInitiator(SystemInitiatorTypes initiatorType)
        {
            InitiatorType = initiatorType;
        }

        public SystemInitiatorTypes InitiatorType { get; private set; }
    }

    /// <summary>An event raised by a plug-in (a video analyst or an event processor), known by its id.</summary>
    [Serializable]
    [GardalorSerializable]
    public sealed class ExternalEventInitiator : EventInitiator
    {
        public ExternalEventInitiator(Guid externalPluginId)
        {
            ExternalPluginId = externalPluginId;
        }

        public Guid ExternalPluginId { get; private set; }
    }

    /// <summary>Gives the initiator of events a part of the system raises.</summary>
    public static class InitiatorProvider
    {
        /// <summary>The initiator of a command that came over the HTTP API (an external system's).</summary>
        public static EventInitiator GetInitiator()
        {
            return GetInitiator(SystemInitiatorTypes.WebClient);
        }

        public static EventInitiator GetInitiator(SystemInitiatorTypes initiatorType)
        {
            return new SystemInitiator(initiatorType);
        }
    }
}
