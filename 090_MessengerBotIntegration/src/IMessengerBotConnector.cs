/*
 * Declares a connector to a messenger bot that exposes connection state, raises an event when it
 * changes, connects and disconnects, pushes frames, server info, configuration, notifications and
 * monitoring events, and removes channels.
 */
using System;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.Config;

internal interface IMessengerBotConnector : IService
{
    bool IsConnected { get; }
    /// <summary>Raised when the connection is made or lost.</summary>
    event Action IsConnectedChanged;
    Task ConnectAsync();
    Task DisconnectAsync();
    Task SendFrameAsync(FrameWithSystemToken frame);
    Task SendServerInfoAsync(ServerInfoResponse serverSystemDesc);
    /// <summary>
    /// Unlike the other sends, this reports success or failure as a bool.
    /// </summary>
    Task<bool> TrySendConfigAsync(CommonConfig configWithSystemToken);
    Task SendNotificationAsync(Notification notification);
    Task SendMonitoringEventAsync(SystemMonitoringEvent systemMonitoringEvent);
    Task RemoveChannelAsync(Guid channelId);
}
