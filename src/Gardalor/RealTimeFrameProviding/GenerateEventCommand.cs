using System;
using Gardalor.IpDevices.Commands;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// Has a channel raise an event (CoreEvent) as its own: sent to the event's channel, one by one or in batches
    /// (MultipleCommandsRequest).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class GenerateEventCommand : ChannelCommand
    {
        public GenerateEventCommand(CoreEvent coreEvent)
            : base(coreEvent.ChannelId)
        {
            CoreEvent = coreEvent;
        }

        public CoreEvent CoreEvent { get; private set; }
    }
}
