using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// The server's event telling the alarm monitors to show a channel with a message (ShowInAlarmMonitorRequestProcessor).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ShowInAlarmMonitorEvent : RawEvent
    {
        public ShowInAlarmMonitorEvent(Guid channelId, string message)
        {
            ChannelId = channelId;
            Message = message;
        }

        public Guid ChannelId { get; private set; }

        public string Message { get; private set; }
    }
}
