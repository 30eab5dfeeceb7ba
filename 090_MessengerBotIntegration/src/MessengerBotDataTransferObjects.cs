using System;
using Gardalor.Config;

namespace Gardalor.MessengerBotIntegration.DataTransferObject
{
    /// <summary>A request of the messenger bot's hub ("ProcessRequest"): its type (<see cref="RequestTypes"/>) and parameters.</summary>
    public class MessengerRequest
    {
        public string Type { get; set; }
        public Guid RequestId { get; set; }
        public MessengerRequestParameters Parameters { get; set; }
    }

    /// <summary>The channel and the time of the frame a messenger request asks for.</summary>
    public class MessengerRequestParameters
    {
        public Guid ChannelId { get; set; }
        public DateTime FrameTime { get; set; }
    }

    /// <summary>A frame (JPEG) answering a messenger request, sent to the hub ("PostFrame") with the system's token.</summary>
    public class FrameWithSystemToken
    {
        public Guid SystemToken { get; set; }
        public Guid RequestId { get; set; }
        public DateTime FrameTime { get; set; }
        public byte[] Frame { get; set; }
    }

    /// <summary>A notification the bot's hub passes on to the system's users ("SendMessage").</summary>
    public class Notification
    {
    }

    public enum SystemMonitoringEventTypes
    {
        Outage
    }

    /// <summary>An outage of a part of the system, posted to the bot's hub ("PostSystemEvent") with the system's token.</summary>
    public class SystemMonitoringEvent
    {
        public Guid EventSourceId { get; set; }
        public string EventSourceName { get; set; }
        public SystemMonitoringEventTypes EventType { get; set; }
        public DateTime LocalTime { get; set; }
        public Guid SystemToken { get; set; }
    }
}

namespace Gardalor.MessengerBotIntegrationDTO
{
    /// <summary>The company's account at the bot service (its REST login).</summary>
    [Serializable]
    [GardalorSerializable]
    public class AccountCredential
    {
        public string UserName { get; set; }
        public string PasswordHash { get; set; }
    }

    /// <summary>The system's settings for the messenger bot service, kept in the common configuration.</summary>
    [Serializable]
    [GardalorSerializable]
    public class BotServiceSettings
    {
        public Guid SystemToken { get; set; }
        public AccountCredential CompanyAccount { get; set; }
        public bool IsBotServiceIntegrationDisabled { get; set; }
        public Gardalor.Client.WebProxySettings ProxySettings { get; set; }
    }
}
