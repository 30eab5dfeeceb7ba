/*
 * Declares creating a WebSocket channel for a security channel, and subscribing a given connection
 * to video analytics server events with cancellation.
 */
using Gardalor;
using Gardalor.Config;
using System.Threading;
using System.Threading.Tasks;

public interface IVideoAnalyticsConnector : IService
{
    Task<IWebSocketChannel> CreateConnectionAsync(SecChannel secChannel);

    Task SubscribeOnVideoAnalyticsServerEventsAsync(IWebSocketChannel webSocketConnection, SecChannel secChannel, CancellationToken cancellationToken);
}
