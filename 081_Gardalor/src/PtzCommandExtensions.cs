using System;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Расширения для выполнения PTZ-команд на канале камеры.
/// </summary>
internal static class PtzCommandExtensions
{
    private const int EventQueueCapacity = 10;
    private const double ResponseTimeoutMs = 5000d;
    private const int DequeueTimeoutMs = 1000;

    /// <summary>
    /// Выполняет PTZ-команду и ждёт событие-ответ нужного типа.
    /// </summary>
    /// <returns>Событие-ответ или null, если оно не пришло за отведённое время.</returns>
    public static T ExecutePtzCommandAndGetResponseEventOrNull<T>(this RealTimeCameraChannel rtChannel, PtzCommand ptzCommand)
        where T : RawEvent
    {
        // The queue is attached before the command is sent, so a fast reply is not lost.
        var eventQueue = new ChannelEventQueue(EventQueueCapacity, false);
        Guid queueId = Guid.NewGuid();
        rtChannel.AttachEventQueue(queueId, eventQueue);
        rtChannel.ExecCommand(ptzCommand, false);

        int startTicks = Environment.TickCount;
        T response = null;
        // Waits about 5 s overall, polling at most 1 s at a time; events of other types are
        // discarded.
        while (!TimeoutHelper.IsTimeout(startTicks, ResponseTimeoutMs))
        {
            CoreEvent coreEvent = eventQueue.Dequeue(DequeueTimeoutMs);
            if (coreEvent == null)
                continue;

            var responseEvent = coreEvent.RawEvent as T;
            if (responseEvent != null)
            {
                response = responseEvent;
                break;
            }
        }

        // The queue is always detached, whether or not a reply came, so it does not keep
        // collecting events.
        rtChannel.DetachEventQueue(queueId);
        return response;
    }
}
