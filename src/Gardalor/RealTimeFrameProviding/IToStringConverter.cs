using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>Turns the ids an event holds into the names shown to the user.</summary>
    public interface IToStringConverter
    {
        bool TryConvertToEventName(Guid eventId, out string eventName);

        bool TryConvertToChannelName(Guid channelId, out string channelName);

        bool TryConvertToVideoAnalystZoneNameWithPredifiendChannelId(Guid zoneId, out string zoneName);
    }
}
