/*
 * Queues outgoing mobile push messages and drains them in batches on a background worker thread,
 * while subscription calls are passed straight to the injected device manager. Enqueuing starts a
 * worker only when _isBusy is false. The worker clears _isBusy and exits when it finds the queue
 * empty. Dispose clears _isBusy so the poll loop ends, then shuts down and disposes device
 * storage.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.MobilePush;
using Gardalor.Util;
using CommonTools.DataQueue;

#endregion

internal class MobilePushService : IService, IDisposable, IMobilePushService2
{
    /// <summary>
    /// Static, so every instance shares the one lock guarding the queue and _isBusy.
    /// </summary>
    private static readonly object _sync = new object();
    private const int MaxMessagesPerTransition = 15;

    private readonly IMobilePushService _deviceManager;
    /// <summary>
    /// Set when a worker starts and cleared when that worker sees an empty queue; the poll loop
    /// also stops once it is false.
    /// </summary>
    private bool _isBusy;

    private readonly DataQueue<MobilePushRunnableMessage> _messageQueue =
        new DataQueue<MobilePushRunnableMessage>(500, false, false);

    private readonly IMobilePushSender _messageSender;
    private readonly MobilePushDeviceStorage _deviceStorage;

    public MobilePushService(IMobilePushSender sender,
        MobilePushDeviceStorage deviceStorage, IMobilePushService deviceManager)
    {
        _messageSender = sender;
        _deviceStorage = deviceStorage;
        _deviceManager = deviceManager;

        LoggerFactory.Initialize("MobilePush", "%date   %m%n");
    }

    private void StartPollMessages()
    {
        lock (_sync)
        {
            _isBusy = true;
            ThreadWrapper.Run(PollMessagesWorkFunc, "thread mobile push worker",
                ThreadUtils.ThreadMaxStackSize);
        }
    }

    public void Enqueue2(MobilePushRunnableMessage message)
    {
        lock (_sync)
        {
            _messageQueue.Enqueue(message);
            if (!_isBusy)
            {
                // Called while _sync is held; Monitor locks are re-entrant, so the nested lock in
                // StartPollMessages does not block.
                StartPollMessages();
            }
        }
    }

    public void Enqueue3(List<MobilePushRunnableMessage> runnableMessages)
    {
        lock (_sync)
        {
            foreach (var message in runnableMessages)
            {
                _messageQueue.Enqueue(message);
            }

            if (!_isBusy)
            {
                StartPollMessages();
            }
        }
    }

    public bool Subscribe(MobilePushDeviceInfo deviceInfo)
    {
        return _deviceManager.AddDevice(deviceInfo);
    }

    public bool Unsubscribe(MobilePushDeviceInfo deviceInfo)
    {
        return _deviceManager.RemoveDevice(deviceInfo);
    }

    public bool IsDeviceSubscribed(MobilePushDeviceInfo deviceInfo)
    {
        return _deviceManager.RegisterDevice(deviceInfo);
    }

    private void PollMessagesWorkFunc(ThreadArgs threadArgs)
    {
        while (threadArgs.IsNotCanceled && _isBusy)
        {
            try
            {
                IEnumerable<MobilePushRunnableMessage> messagesToSend;
                lock (_sync)
                {
                    // Testing for emptiness and clearing _isBusy under the same lock as Enqueue
                    // means a concurrently added message is either dequeued here or makes Enqueue
                    // start a new worker.
                    if (_messageQueue.Count == 0)
                    {
                        _isBusy = false;

                        return;
                    }

                    messagesToSend = DequeueMobilePushMessages();
                }

                // Sent outside the lock so enqueuers do not wait on the network; an exception is
                // logged and the loop goes on after the 100 ms pause.
                _messageSender.SendMobilePushMessages(messagesToSend);
            }
            catch (Exception ex)
            {
                LoggerFactory.FromString("MobilePush")
                    .LogException(ex, "exception while polling mobile push messages");
            }

            Thread.Sleep(100);
        }
    }

    private IEnumerable<MobilePushRunnableMessage> DequeueMobilePushMessages()
    {
        var result = new List<MobilePushRunnableMessage>();
        // Takes up to 15 messages and skips null results; 40 queued messages go out as 15, 15 and
        // 10, and the next pass finds the queue empty and stops.
        for (int i = 0; i < MaxMessagesPerTransition; i++)
        {
            var message = _messageQueue.Dequeue();
            if (message != null)
            {
                result.Add(message);
            }
        }

        return result;
    }

    public void Dispose()
    {
        lock (_sync)
        {
            _isBusy = false;
        }

        _deviceStorage.Shutdown();
        ((IDisposable) _deviceStorage).Dispose();
    }
}
