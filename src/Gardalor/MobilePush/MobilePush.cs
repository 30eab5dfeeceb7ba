/*
 * Queues push messages and delivers them on a worker thread. SendMessage enqueues under a static
 * lock and starts the worker if the running flag is off. The worker takes up to 15 messages at a
 * time, hands them to IMobilePushSender and sleeps 100 ms, stopping once the queue is empty.
 * Subscription calls go straight to the device registry. The inactive-device monitor starts in the
 * constructor and is disposed by StopSendingNotifications.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Service.Result;
using Gardalor.Util;
using CommonTools.DataQueue;

namespace Gardalor.MobilePush
{
  [Serializable]
  public class MobilePush : IService, IMobilePushService
  {
    private static readonly object LockObject = new object();

    private readonly IMobilePushSender _pushSender;
    private readonly IDisposableService _inactiveDeviceMonitor;
    private readonly IMobilePushDeviceRegistry _deviceProvider;

    /// <summary>
    /// Upper bound per batch; fewer are sent when the queue holds fewer.
    /// </summary>
    private const int SizeToPollMessages = 15;
    private bool _loopIsStarted;

    private readonly DataQueue<MobilePushRunnableMessage> _pushDataQueue =
      new DataQueue<MobilePushRunnableMessage>(500, false, false);

    public MobilePush(
      IMobilePushSender mobilePushSender,
      IDisposableService inactiveDeviceMonitor,
      IMobilePushDeviceRegistry deviceProvider)
    {
      _pushSender = mobilePushSender;
      _inactiveDeviceMonitor = inactiveDeviceMonitor;
      _deviceProvider = deviceProvider;

      // The monitor runs as soon as the service is built, before any device subscribes.
      _inactiveDeviceMonitor.Execute();

      LoggerFactory.GetLogger("MobilePush");
    }

    private void StartLoop()
    {
      lock (LockObject)
      {
        // The flag is set before the thread starts, so another SendMessage under the same lock
        // does not start a second worker.
        _loopIsStarted = true;
        ThreadUtils.CreateThread(PollMessagesWorkFunc, "thread mobile push worker").Start();
      }
    }

    public void SendMessage(MobilePushRunnableMessage message)
    {
      lock (LockObject)
      {
        _pushDataQueue.Enqueue(message);
        if (!_loopIsStarted)
        {
          StartLoop();
        }
      }
    }

    public void SendMessage(List<MobilePushRunnableMessage> messages)
    {
      lock (LockObject)
      {
        foreach (var message in messages)
        {
          _pushDataQueue.Enqueue(message);
        }

        if (!_loopIsStarted)
        {
          StartLoop();
        }
      }
    }

    public bool SubscribeDevice(MobilePushDeviceInfo device)
    {
      return _deviceProvider.AddDevice(device);
    }

    public bool UnsubscribeDevice(MobilePushDeviceInfo device)
    {
      return _deviceProvider.RemoveDevice(device);
    }

    public bool IsDeviceSubscribed(MobilePushDeviceInfo device)
    {
      return _deviceProvider.IsDeviceRegistered(device);
    }

    public void StopSendingNotifications()
    {
      lock (LockObject)
      {
        // Clearing the flag ends the worker loop at its next check; a later SendMessage starts a
        // new worker.
        _loopIsStarted = false;
      }

      ((IDisposable)_inactiveDeviceMonitor).Dispose();
    }

    private void PollMessagesWorkFunc()
    {
      lock (LockObject)
      {
        while (_loopIsStarted)
        {
          try
          {
            // An empty queue ends the worker and clears the flag, so the next SendMessage starts a
            // fresh thread.
            if (_pushDataQueue.Count == 0)
            {
              _loopIsStarted = false;
              return;
            }

            var messageList = PollFromQueue();
            _pushSender.SendMobilePushMessages(messageList);
          }
          catch (Exception ex)
          {
            // A failed batch is logged and its messages are not retried; the loop goes on to the
            // next batch after the pause.
            LoggerFactory.GetLogger("MobilePush").LogException(ex, "exception while polling mobile push messages");
          }

          Thread.Sleep(100);
        }
      }
    }

    private IEnumerable<MobilePushRunnableMessage> PollFromQueue()
    {
      var messageList = new List<MobilePushRunnableMessage>();
      for (int i = 0; i < SizeToPollMessages; i++)
      {
        var message = _pushDataQueue.Dequeue();
        // Null results are skipped, so the batch holds only real messages.
        if (message != null)
        {
          messageList.Add(message);
        }
      }

      return messageList;
    }
  }
}
