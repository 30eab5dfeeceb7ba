/*
 * Creates a WebSocket connection for a channel, and over such a connection subscribes to analytics
 * server events, with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Config;

public interface IVideoAnalyticsConnector : IService
{
  Task<WebSocketConnection> CreateConnectionAsync(SecChannel secChannel);

  Task SubscribeOnVideoAnalyticsServerEventsAsync(WebSocketConnection webSocketConnection, SecChannel secChannel, CancellationToken cancellationToken);
}
