/*
 * Base for services that open a WebSocketConnection to a video analytics server for a camera and
 * subscribe to its events. Subclasses supply the connection and subscription steps. The shared
 * SubscribeToServerEventsAsync resends one subscribe command until the server answers Success or
 * cancellation is requested.
 */
using Gardalor.Config;
using Gardalor.Network.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using System;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.WebSockets;
using IService = Gardalor.IService;

public abstract class VideoAnalyticsServerSubscriberBase : IService, IConnectionProvider
{
    public abstract Task<WebSocketConnection> CreateConnectionAsync(SecChannel secChannel);
    public abstract Task SubscribeOnVideoAnalyticsServerEventsAsync(WebSocketConnection webSocketConnection, SecChannel secChannel, CancellationToken cancellationToken);

    /// <summary>
    /// Throws before anything is sent if the connection is null or not connected. When cancelled,
    /// it returns normally instead of throwing.
    /// </summary>
    protected static async Task SubscribeToServerEventsAsync(WebSocketConnection serverWebSocketConnection, Guid cameraId, CancellationToken cancellationToken)
    {
        if (serverWebSocketConnection == null)
            throw new ArgumentNullException(nameof(serverWebSocketConnection));
        if (!serverWebSocketConnection.IsConnected)
            throw new ArgumentException("WebSocketConnection should have IsConnected = true", nameof(serverWebSocketConnection));

        var subscribeCommand = ClientCommandFactory.CreateSubscribeEventsCommand(cameraId);
        // The loop ends on a Success reply, on a cancellation seen at the top of an iteration, or
        // on a TaskCanceledException.
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                var serverResponse = await serverWebSocketConnection.SendCommandAsync(subscribeCommand);
                // A null response counts as a failure, the same as any non-Success code, and leads
                // to the 2-second pause below.
                if (serverResponse?.MessageCode == MessageCode.Success)
                {
                    AnalyticsLoggers.ArchiveServerLogger.LogDebug($"[{cameraId}] Подписались на получение событий от сервера аналитики.");
                    break;
                }
                AnalyticsLoggers.ArchiveServerLogger.LogError($"[{cameraId}] Не удалось подписаться на события от сервера аналитики, " + $"MessageCode={serverResponse?.MessageCode}. Пробуем снова");

                // A cancellation during this delay raises TaskCanceledException, which the handler
                // below turns into a break.
                await Task.Delay(2000, cancellationToken);
            }
            catch (WebSocketRequestTimedOutException e)
            {
                // No delay follows a timeout, so the next attempt is sent at once.
                AnalyticsLoggers.ArchiveServerLogger.LogError($"[{cameraId}] Не удалось подписаться на события от сервера аналитики, " + $"Истёк таймаут ответа для запроса " + $"(RequestId = {e.RequestId}, CommandType = {e.CommandType}.");
            }
            catch (TaskCanceledException)
            {
                break;
            }
            catch (Exception e)
            {
                AnalyticsLoggers.ArchiveServerLogger.LogException(e,
                    $"[{cameraId}] Не удалось подписаться на события от сервера аналитики, Неизвестная ошибка.");
                // The wait has its own try, because an exception thrown inside a catch block is
                // not handled by the sibling catch clauses of the same try.
                try
                {
                    await Task.Delay(2000, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }
        }
    }
}
